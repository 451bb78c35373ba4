using System.Runtime.Serialization;
using System.ServiceModel;
using System.Drawing;

namespace RENRALIO.EC.Presentation.Image
{
    /// <summary>
    /// ECImage represents an image used by EC applications
    /// </summary>
    [DataContract]
    [KnownType(typeof(Bitmap))]
    public class ECImage
    {
        #region Private Members
        /// <summary>
        /// Every field is serialised for WCF, including the Image, which must be serialisable
        /// through the data contract serializer.
        /// </summary>
        [DataMember]
        private ImageKey m_key;

        [DataMember]
        private System.Drawing.Image m_image;

        /// <summary>
        /// False unless a provider marks the result as a built-in fallback.
        /// </summary>
        [DataMember]
        private bool m_isDefault = false;

        [DataMember]
        private string m_suggestedFileName;

        [DataMember]
        private string m_label;
        #endregion

        #region Public Members
        public ECImage(){}

        /// <summary>
        /// Constructor initializing with key
        /// </summary>
        /// <param name="key"></param>
        public ECImage(ImageKey key)
        {
            m_key = key;
        }

        /// <summary>
        /// Constructor initializing type & id
        /// </summary>
        /// <param name="type"></param>
        /// <param name="id"></param>
        public ECImage(string type, string id)
        {
            // Uses the 16x16 default size and throws if type or id is null.
            m_key = new ImageKey(type, id);
        }

        /// <summary>
        /// Constructor initialzing key & image
        /// </summary>
        /// <param name="key"></param>
        /// <param name="image"></param>
        public ECImage(ImageKey key, System.Drawing.Image image)
        {
            // Goes through the property setters, which only assign.
            this.Key = key;
            this.Image = image;
        }

        /// <summary>
        /// Gets or sets the Image Key
        /// </summary>
        public ImageKey Key
        {
            get { return m_key; }
            set { m_key = value; }
        }

        /// <summary>
        /// Gets or sets the bitmap
        /// </summary>
        public System.Drawing.Image Image
        {
            get { return m_image; }
            set { m_image = value; }
        }

        /// <summary>
        /// Default file name used when saving the image.
        /// </summary>
        public string SuggestedFileName
        {
            get { return m_suggestedFileName; }
            set { m_suggestedFileName = value; }
        }

        /// <summary>
        /// Label for the image - may be presented to user or used by someone when referring to image.
        /// </summary>
        public string Label
        {
            get { return m_label; }
            set { m_label = value; }
        }

        /// <summary>
        /// Gets or sets whether this image is default image returned by the plugin
        /// </summary>
        public bool IsDefault
        {
            get { return m_isDefault; }
            set { m_isDefault = value; }
        }
        #endregion

    }
}
