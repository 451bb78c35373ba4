using System;
using System.IO;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

using RENRALIO.Exceptions;
using RENRALIO.Serialization;
using System.Globalization;

namespace RENRALIO.ECSystem.ServiceModel
{
#region Exception Serialization Classes
  /// <summary>
  /// This class packages the Serialization of an exception into a simple input/output class for 
  /// transmission of exceptions over a wire boundary like WCF where Serializatoins can fly as data.
  /// </summary>
  [DataContract]
  public class ExceptionSerializationInfo
  {
    /// <summary>
    /// The serialization string
    /// </summary>
    [DataMember(Name="SerializationString")]
    private String m_serializationString;

    /// <summary>
    /// The exception category
    /// </summary>
    [DataMember(Name = "ExceptionCategory")]
    private ExceptionCategory m_exceptionCategory;

    /// <summary>
    /// Gets the serialization string.
    /// </summary>
    /// <value>The serialization string.</value>
    public String SerializationString
    {
      get { return m_serializationString; }
    }

    /// <summary>
    /// Gets the exception category.
    /// </summary>
    /// <value>The exception category.</value>
    public ExceptionCategory Category
    {
      get { return m_exceptionCategory; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="ExceptionSerializationInfo"/> class.
    /// </summary>
    /// <param name="exception">The exception.</param>
    public ExceptionSerializationInfo( System.Exception exception )
    {
      // Serialize exception into XML and store
      StringBuilder sb = new StringBuilder();
      // The invariant culture makes numbers in the XML render the same whatever the thread culture
      // is.
      using (StringWriter sw = new StringWriter(sb, CultureInfo.InvariantCulture) )
      using ( XmlTextWriter xw = new XmlTextWriter( sw ) )
      {
        DynamicXmlSerializer.Serialize(xw, exception);
      }
      // Read only after both writers are disposed, which flushes any buffered XML into the builder
      // first.
      m_serializationString = sb.ToString();

      // Get the category
      BaseException pex = exception as BaseException;
      if ( pex != null )
        m_exceptionCategory = pex.Category;
      else
      {
        // Exceptions outside the BaseException hierarchy are recorded as environmental. On the
        // receiving side they are rebuilt as EnvironmentalException when the XML cannot be read.
        m_exceptionCategory = ExceptionCategory.ENVIRONMENT_EXCEPTION;
      }
    }

    /// <summary>
    /// Deserializes this instance.
    /// </summary>
    /// <returns></returns>
    public System.Exception Deserialize()
    {
      return Deserialize(null);
    }

    /// <summary>
    /// Deserializes the specified exception message.
    /// </summary>
    /// <param name="exceptionMessage">The exception message.</param>
    /// <returns></returns>
    public System.Exception Deserialize( string exceptionMessage )
    {
      // A null string, for example when the member was absent from the received message, yields
      // null rather than an exception.
      if (SerializationString == null)
      {
        return null;
      }

      System.Exception exception = null;

      try
      {
        using (StringReader sr = new StringReader(SerializationString))
        using (XmlTextReader xr = new XmlTextReader(sr))
        {
          // Without a resolver the reader never fetches external DTDs or entities referenced in
          // the received text.
          xr.XmlResolver = null;
          exception = (System.Exception)DynamicXmlSerializer.Deserialize(xr);
        }
      }
      catch (XmlFormatError)
      { }

      // A format error leaves exception null. If a message was given, an exception of the recorded
      // category is built from it. Without a message, null is returned.
      if (exception == null && exceptionMessage != null)
      {
        switch ( Category )
        {
          case ExceptionCategory.ENVIRONMENT_EXCEPTION:
            exception = new EnvironmentalException(exceptionMessage);
            break;
          case ExceptionCategory.PROGRAMMER_EXCEPTION:
            exception = new ProgrammerException(exceptionMessage);
            break;
          case ExceptionCategory.USERFRIENDLY_EXCEPTION:
            exception = new UserFriendlyException(exceptionMessage);
            break;
          default:
            // Category values not listed above fall back to a plain System.Exception.
            exception = new System.Exception(exceptionMessage);
            break;
        }
      }
      return exception;
    }
  }

#endregion
}
