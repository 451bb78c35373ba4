using System.Drawing;

namespace RENRALIO.EC.AbstractUI
{
    /// <summary>
    /// Helper class to establish the font color of the AUI Getlabel
    /// results
    /// </summary>
    public static class AUIFontColor
    {
        #region Fields

        private const string AUIFONT_FORECOLOR = "AUIFont_ForeColor";
        private const string AUIFONT_BACKCOLOR = "AUIFont_BackColor";
        private const string AUIFONT_FONTSTYLE = "AUIFont_FontStyle";

        #endregion Fields

        #region Public Methods

        /// <summary>
        /// Obtains the foreground color of a given AUI Display Item. If not programatically
        /// specified, the <see cref="Color.Empty"/> non initialized Color will
        /// be returned
        /// </summary>
        /// <param name="item">Item to obtain color from.</param>
        /// <returns></returns>
        public static Color GetForegroundColor(AUIDisplayItem item)
        {
            if (item == null) { throw new System.ArgumentNullException("item"); }

            Color foreground;
            // When the key is missing, the out value is left at default(Color), which is
            // Color.Empty, and the lookup result is ignored.
            item.ExtendedData.TryGetValueAs<Color>(AUIFONT_FORECOLOR, out foreground);
            return foreground;
        }

        /// <summary>
        /// Obtains the background clolor of a given AUI Display Item. If not previously set,
        /// a <see cref="Color.Empty"/> color will be returned
        /// </summary>
        /// <param name="item">Item to obtain color from.</param>
        /// <returns></returns>
        public static Color GetBackgroundColor(AUIDisplayItem item)
        {
            if (item == null) { throw new System.ArgumentNullException("item"); }

            Color background;
            item.ExtendedData.TryGetValueAs<Color>(AUIFONT_BACKCOLOR, out background);
            return background;
        }

        /// <summary>
        /// Sets the foreground color of a given AUI Display Item,
        /// the foreground color will be rendered only if set
        /// </summary>
        /// <param name="item">Item to set color to.</param>
        /// <param name="foregroundColor"></param>
        public static void SetForegroundColor(AUIDisplayItem item, Color foregroundColor)
        {
            if (item == null) { throw new System.ArgumentNullException("item"); }

            // The existing entry is removed first, because the setter's Add is given the key
            // directly and the value may already be present.
            if (item.ExtendedData.ContainsKey(AUIFONT_FORECOLOR))
            {
                item.ExtendedData.Remove(AUIFONT_FORECOLOR);
            }

            item.ExtendedDataValueSetter.Add(AUIFONT_FORECOLOR, foregroundColor);
        }

        /// <summary>
        /// Sets the background color of a given AUI Display Item,
        /// the background color will be rendered only if set
        /// </summary>
        /// <param name="item">Item to set color to.</param>
        /// <param name="backgroundColor"></param>
        public static void SetBackgroundColor(AUIDisplayItem item, Color backgroundColor)
        {
            if (item == null) { throw new System.ArgumentNullException("item"); }

            if (item.ExtendedData.ContainsKey(AUIFONT_BACKCOLOR))
            {
                item.ExtendedData.Remove(AUIFONT_BACKCOLOR);
            }

            item.ExtendedDataValueSetter.Add(AUIFONT_BACKCOLOR, backgroundColor);
        }

        /// <summary>
        /// Gets the <see cref="FontStyle" /> of the <see cref="AUIDisplayItem" />,
        /// if not previously set, the default will be returned
        /// </summary>
        /// <param name="item">Item to obtain style from.</param>
        /// <returns></returns>
        public static FontStyle GetFontStyle(AUIDisplayItem item)
        {
            if (item == null) { throw new System.ArgumentNullException("item"); }
            
            FontStyle fontStyle;
            // When the style has not been set, the default FontStyle value is returned, which is
            // Regular.
            item.ExtendedData.TryGetValueAs<FontStyle>(AUIFONT_FONTSTYLE, out fontStyle);
            return fontStyle;
        }

        /// <summary>
        /// Sets the FontStyle of the <see cref="AUIDisplayItem" />, the style
        /// will be read only if previously set
        /// </summary>
        /// <param name="item">Item to set style to</param>
        /// <param name="fontStyle">Style of font</param>
        public static void SetFontStyle(AUIDisplayItem item, FontStyle fontStyle)
        {
            if (item == null) { throw new System.ArgumentNullException("item"); }

            if (item.ExtendedData.ContainsKey(AUIFONT_FONTSTYLE))
            {
                item.ExtendedData.Remove(AUIFONT_FONTSTYLE);
            }

            item.ExtendedDataValueSetter.Add(AUIFONT_FONTSTYLE, fontStyle);
        }

        /// <summary>
        /// Removes the font style of a previously set AUIDisplayItem
        /// </summary>
        /// <param name="item">Item to remove the style of</param>
        public static void RemoveFontStyle(AUIDisplayItem item)
        {
            if (item == null) { throw new System.ArgumentNullException("item"); }

            // Removing a style that was never set does nothing.
            if (item.ExtendedData.ContainsKey(AUIFONT_FONTSTYLE))
            {
                item.ExtendedData.Remove(AUIFONT_FONTSTYLE);
            }
        }

        #endregion Methods
    }
}
