using System;
using System.Runtime.Serialization;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Exceptions;

namespace RENRALIO.CCLObj
{
    /// <summary>
    /// Base of the errors raised by the schema and instance model. The concrete errors are the
    /// nested classes, for example <see cref="ClassNotFound"/>.
    /// </summary>
    [Serializable]
    public abstract class CCLObjException : ProgrammerException
    {
        /// <summary>
        /// Creates the exception with its message.
        /// </summary>
        protected CCLObjException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// Restores a serialized exception.
        /// </summary>
        protected CCLObjException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// A class was asked for by name and does not exist.
        /// </summary>
        [Serializable]
        public class ClassNotFound : CCLObjException
        {
            /// <summary>
            /// Creates the exception for the class name that was not found.
            /// </summary>
            public ClassNotFound(string className)
                : base("Class not found: " + className)
            {
            }

            /// <summary>
            /// Restores a serialized exception.
            /// </summary>
            protected ClassNotFound(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// A schema was asked for and could not be located.
        /// </summary>
        [Serializable]
        public class SchemaNotFound : CCLObjException
        {
            /// <summary>
            /// Creates the exception for the schema (or the description of the schema) not found.
            /// </summary>
            public SchemaNotFound(string schemaName)
                : base("Schema not found: " + schemaName)
            {
            }

            /// <summary>
            /// Restores a serialized exception.
            /// </summary>
            protected SchemaNotFound(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// A property was asked for by name or access string and does not exist.
        /// </summary>
        [Serializable]
        public class PropertyNotFound : CCLObjException
        {
            /// <summary>
            /// Creates the exception for the property name or access string that was not found.
            /// </summary>
            public PropertyNotFound(string propertyName)
                : base("Property not found: " + propertyName)
            {
            }

            /// <summary>
            /// Restores a serialized exception.
            /// </summary>
            protected PropertyNotFound(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// A class that must belong to a schema has none.
        /// </summary>
        [Serializable]
        public class ClassHasNoSchema : CCLObjException
        {
            /// <summary>
            /// Creates the exception for the class without a schema.
            /// </summary>
            public ClassHasNoSchema(string className)
                : base("Class has no schema: " + className)
            {
            }

            /// <summary>
            /// Restores a serialized exception.
            /// </summary>
            protected ClassHasNoSchema(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// A value that cannot be written was about to be changed.
        /// </summary>
        [Serializable]
        public class ReadOnly : CCLObjException
        {
            /// <summary>
            /// Creates the exception for the read-only property value.
            /// </summary>
            public ReadOnly(IECPropertyValue propertyValue)
                : base("Property value is read-only: " + (propertyValue == null ? null : propertyValue.AccessString))
            {
            }

            /// <summary>
            /// Restores a serialized exception.
            /// </summary>
            protected ReadOnly(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// A name given to a schema, class or property is not a valid EC name.
        /// </summary>
        [Serializable]
        public class InvalidECNameException : CCLObjException
        {
            /// <summary>
            /// Creates the exception for the invalid name.
            /// </summary>
            public InvalidECNameException(string name)
                : base("Invalid EC name: '" + name + "'")
            {
            }

            /// <summary>
            /// Restores a serialized exception.
            /// </summary>
            protected InvalidECNameException(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }

        /// <summary>
        /// An argument passed to the model is not acceptable.
        /// </summary>
        [Serializable]
        public class ArgumentError : CCLObjException
        {
            /// <summary>
            /// Creates the exception from the identifier of the message and the name (or value) of
            /// the argument.
            /// </summary>
            /// <param name="messageId">Identifies the kind of error, for example "CantBeNullExceptionMessage".</param>
            /// <param name="argumentName">The argument that was rejected.</param>
            public ArgumentError(string messageId, string argumentName)
                : base(messageId + ": " + argumentName)
            {
            }

            /// <summary>
            /// Restores a serialized exception.
            /// </summary>
            protected ArgumentError(SerializationInfo info, StreamingContext context)
                : base(info, context)
            {
            }
        }
    }
}
