using System;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Persistence
{

/// <summary>
/// The Exception that is thrown when baseline functionality is used
/// without being enabled.
/// </summary>
[SerializableAttribute]
public class BaselineNotEnabledException : ProgrammerException
{
    
    #region constructors

    /// <summary>
    /// Initializes a new instance of the BaselineNotEnabledException class.
    /// </summary>
    public BaselineNotEnabledException()
    { }

    /// <summary>
    /// Initializes a new instance of the BaselineNotEnabledException class
    /// with a specified error message.
    /// </summary>
    /// <param name="message">A message that describes the error.</param>
    public BaselineNotEnabledException(string message)
        : base(message)
    { }

    /// <summary>
    /// Initializes a new instance of the BaselineNotEnabledException class
    /// with a specified error message and a reference to the inner
    /// exception that is the cause of this exception.
    /// </summary>
    /// <param name="message">A message that describes the error.</param>
    /// <param name="innerException">The exception that is the
    /// cause of the current exception.</param>
    public BaselineNotEnabledException(string message, Exception innerException)
        : base(message, innerException)
    { }

    /// <summary>
    /// Initializes a new instance of the BaselineNotEnabledException class
    /// with serialized data.
    /// </summary>
    /// <param name="serializationInfo">The object that holds the
    /// serialized object data.</param>
    /// <param name="streamingContext">The contextual information about
    /// the source or destination.</param>
    protected BaselineNotEnabledException(SerializationInfo serializationInfo,
           StreamingContext streamingContext)
        : base(serializationInfo, streamingContext)
    { }
    #endregion
}
}
