using System;
using System.IO;
using System.Collections.Generic;
using System.Runtime.Serialization;
using RENRALIO.Exceptions;


namespace RENRALIO.EC.Persistence.Operations
{
    /// <summary>
    /// Exception DomainModel encapsulating details about resource conflict(s) occuring
    /// as part of execution of a <see cref="RetrieveBackingFileOperation"/>.
    /// </summary>
    [Serializable]
    public class FileRetrievalConflictException : UserFriendlyException
    {
        /// <summary>
        /// These fields are not readonly. They are set either by the validating constructor or by
        /// the deserialization constructor, never by both.
        /// </summary>
        private string m_filePath;
        private IList<string> m_displayStrings;
        private IList<ResourceConflictHandling> m_choices;


        /// <summary>
        /// Not supported. Use one of the other overloads.
        /// </summary>
        /// <exception cref="ProgrammerException">Always.</exception>
        public FileRetrievalConflictException()
        {
            // The parameterless and message-only constructors always throw. This keeps every
            // instance carrying a file path plus a non-empty, equal-length pair of option lists.
            throw ThrowingPolicy.Apply(new ProgrammerException("The invoked constructor is not supported."));
        }

        /// <summary>
        /// Not supported. Use one of the other overloads.
        /// </summary>
        /// <exception cref="ProgrammerException">Always.</exception>
        public FileRetrievalConflictException(string message)
        {
            throw ThrowingPolicy.Apply(new ProgrammerException("The invoked constructor is not supported."));
        }

        /// <summary>
        /// Not supported. Use one of the other overloads.
        /// </summary>
        /// <exception cref="ProgrammerException">Always.</exception>
        public FileRetrievalConflictException(string message, Exception innerException)
        {
            throw ThrowingPolicy.Apply(new ProgrammerException("The invoked constructor is not supported."));
        }

        /// <summary>
        /// Constructs an instance of DomainModel.
        /// </summary>
        /// <param name="filePath">Path of the file that encountered resource conflict(s) during retrieval.</param>
        /// <param name="displayStrings">Display string(s) of conflict handling option(s).</param>
        /// <param name="choices">Conflict handling option(s).</param>
        /// <exception cref="ArgumentNullException">
        /// Either <paramref name="filePath"/>, <paramref name="displayStrings"/>, or <paramref name="choices"/>
        /// is a null reference.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// Specified <paramref name="filePath"/> does not exist in the file system.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Specified <paramref name="displayStrings"/> has a count of 0, or <paramref name="displayStrings"/> has a
        /// different count than <paramref name="choices"/>.
        /// </exception>
        public FileRetrievalConflictException(string message,
                                              string filePath,
                                              IList<string> displayStrings,
                                              IList<ResourceConflictHandling> choices)
            : this(message, filePath, displayStrings, choices, null)
        {

        }

        /// <summary>
        /// Constructs an instance of DomainModel.
        /// </summary>
        /// <param name="filePath">Path of the file that encountered resource conflict(s) during retrieval.</param>
        /// <param name="displayStrings">Display string(s) of conflict handling option(s).</param>
        /// <param name="choices">Conflict handling option(s).</param>
        /// <param name="innerException">Details of exception that caused this conflict exception to be raised, if any.</param>
        /// <exception cref="ArgumentNullException">
        /// Either <paramref name="filePath"/>, <paramref name="displayStrings"/>, or <paramref name="choices"/>
        /// is a null reference.
        /// </exception>
        /// <exception cref="FileNotFoundException">
        /// Specified <paramref name="filePath"/> does not exist in the file system.
        /// </exception>
        /// <exception cref="ArgumentException">
        /// Specified <paramref name="displayStrings"/> has a count of 0, or <paramref name="displayStrings"/> has a
        /// different count than <paramref name="choices"/>.
        /// </exception>
        public FileRetrievalConflictException(string message,
                                              string filePath,
                                              IList<string> displayStrings,
                                              IList<ResourceConflictHandling> choices,
                                              Exception innerException)
            : base(message, innerException)
        {
            // The null check runs before File.Exists. File.Exists returns false for null, so
            // without this check a null path would surface as FileNotFoundException instead of
            // ArgumentNullException.
            if (filePath == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("filePath"));

            // The file must exist when the exception is constructed. Unlike the other checks, this
            // exception is thrown directly rather than through ThrowingPolicy.Apply.
            if (!File.Exists(filePath))
                throw new FileNotFoundException(filePath);

            if (displayStrings == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("displayStrings"));

            if (choices == null)
                throw ThrowingPolicy.Apply(new ArgumentNullException("choices"));

            // A conflict with no handling options cannot be answered by the user, so an empty list
            // is rejected. Because of the next check, an empty choices list is rejected too.
            if (displayStrings.Count == 0)
                throw ThrowingPolicy.Apply(new ArgumentException("At least one conflict handling option must be available."));

            // Index i of displayStrings labels index i of choices. For example, 2 display strings
            // with 3 choices is rejected.
            if (displayStrings.Count != choices.Count)
                throw ThrowingPolicy.Apply(new ArgumentException("Display strings list and choices list must have same count and be ordered respectively."));

            // The lists are stored by reference, not copied, so later changes the caller makes to
            // them show through DisplayStrings and ResolutionChoices.
            m_filePath = filePath;
            m_displayStrings = displayStrings;
            m_choices = choices;
        }


        #region SerializationSupportRegion

        /// <summary>
        /// Used during de-serialization to initialize this instance.
        /// </summary>
        /// <param name="serializationInfo"></param>
        /// <param name="streamingContext"></param>
        protected FileRetrievalConflictException(SerializationInfo serializationInfo, StreamingContext streamingContext)
            : base(serializationInfo, streamingContext)
        {
            // These key names must match those written in GetObjectData, or deserialization fails
            // to find the values.
            m_filePath = (string)serializationInfo.GetValue("filePath", typeof(string));
            m_displayStrings = (IList<string>)serializationInfo.GetValue("displayStrings", typeof(IList<string>));
            m_choices = (IList<ResourceConflictHandling>)serializationInfo.GetValue("choices",
                                                                                    typeof(IList<ResourceConflictHandling>));
        }

        #endregion


        /// <summary>
        /// Display strings, one for each conflict handling choice.
        /// <para />
        /// Mutally ordered with <see cref="ResolutionChoices"/>.
        /// </summary>
        public IList<string> DisplayStrings
        {
            get { return m_displayStrings; }
        }

        /// <summary>
        /// Available conflict handling options, one for each display string.
        /// <para />
        /// Mutually ordered with <see cref="DisplayStrings"/>.
        /// </summary>
        public IList<ResourceConflictHandling> ResolutionChoices
        {
            get { return m_choices; }
        }

        /// <summary>
        /// File path of file that encountered the conflict(s).
        /// </summary>
        public string FilePath
        {
            get { return m_filePath; }
        }

        #region UserFriendlyException Members

        /// <summary>
        /// Populates the provided SerializationInfo object with data needed to serialize this instance.
        /// </summary>
        /// <param name="info">Object to be populated with data.</param>
        /// <param name="context">Destination of the serialization stream.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Keys written here are read back by the protected deserialization constructor. The
            // derived values are added before the base data is added.
            info.AddValue("filePath", FilePath);
            info.AddValue("displayStrings", DisplayStrings);
            info.AddValue("choices", ResolutionChoices);

            base.GetObjectData(info, context);
        }

        #endregion
    }
}
