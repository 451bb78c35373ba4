using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Globalization;
using System.Linq;

using RENRALIO.Collections;
using RENRALIO.Exceptions;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.Session;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Plugin;
using RENRALIO.EC.Presentation.View;
using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.CCLObj.Schema;
using RENRALIO.CCLObj.UI;
using CCLObjSchema = RENRALIO.CCLObj.Schema;
using CCLObjInstance = RENRALIO.CCLObj.Instance;

namespace RENRALIO.EC.Presentation.Content
{
    #region FlyweightAdapterPropertyValueHolder class

    /// <summary>
    /// A flyweight adapter for <see cref="IECPropertyValue"/>. This class helps the
    /// minimize the object footprint and the number of objects that is created by
    /// <see cref="LightweightApdapter"/> when coveting to <see cref="IECPropertyValue"/>.
    /// </summary>
    public class FlyweightAdapterPropertyValueHolder
    {
        #region Constructors

        /// <summary>
        /// Creates a new <see cref="FlyweightAdapterPropertyValueHolder"/> instance.
        /// </summary>
        /// <param name="container">The content container.</param>
        /// <param name="fieldName">The field name of the property value.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the <paramref name="container"/> is <c>null</c> or
        /// the <paramref name="fieldName"/> is <c>null</c>.
        /// </exception>
        public FlyweightAdapterPropertyValueHolder(ContentServicePageableContainer container,
            string fieldName)
        {
            if (container == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("container"));
            }
            if (fieldName == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("fieldName"));
            }

            m_container = container;
            m_fieldName = fieldName;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Gets the <see  cref="IECPropertyValue"/> represented by this holder for
        /// the container based on the index specified.
        /// </summary>
        /// <param name="index">The element index.</param>
        /// <returns>The adapted <see cref="IECPropertyValue"/>, or <c>null</c> there is no
        /// ECInstance for the specified index.</returns>
        /// <exception cref="ArgumentException">Thrown if the element at the specified
        /// index is not a content service element that represents an instance.</exception>
        public IECPropertyValue GetPropertyValue(int index)
        {
            // A null here means the element at this index has no flyweight instance, so there is
            // no value to adapt; the null is returned as is and nothing is cached.
            ICCLInstance ecInstance = m_container.GetElementAsFlyweightAdapterInstance(index);
            if (ecInstance == null)
            {
                return null;
            }

            // Values are cached per instance, so repeated reads of the same row and field return
            // the same property value object instead of indexing the instance again.
            IECPropertyValue propertyValue = null;
            if (m_adapterPropertyValueMap.TryGetValue(ecInstance, out propertyValue))
            {
                return propertyValue;
            }
            else
            {
                // The first read for an instance indexes it by field name, and that result, null
                // included, is stored so later calls for the same instance skip the lookup.
                propertyValue = ecInstance[m_fieldName];
                m_adapterPropertyValueMap[ecInstance] = propertyValue;
                return propertyValue;
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// One holder serves a single field across every row of one container, so the field name
        /// stays fixed and the cache key is the row's instance alone.
        /// </summary>
        private ContentServicePageableContainer m_container;
        private string m_fieldName;
        /// <summary>
        /// This cache is never cleared or trimmed, so it grows by one entry for each distinct
        /// instance read through this holder and keeps those instances alive.
        /// </summary>
        private Dictionary<ICCLInstance, IECPropertyValue> m_adapterPropertyValueMap =
            new Dictionary<ICCLInstance, IECPropertyValue>();

        #endregion

    }

    #endregion

    /// <summary>
    /// A <see cref="ECService{T}"/> supporting retrieval of lists of element instances
    /// targeted for view presentation.
    /// </summary>
    /// <remarks>
    /// <para>
    /// For the purposes of presentation, the element instances (contents) are
    /// distributed in an arbitrary hierarchy which is described in the 
    /// <see cref="ContentGroup"/>.  Although the instances could potentially represent
    /// any element instance in a repository, the instances described in a content group
    /// normally represent some highly filtered subset that is suitable for viewing in
    /// a set of controls.  Probably, a relatively small subset.
    /// </para>
    /// <para>
    /// A filtered result is the immutable product of a  <see cref="ContentGroup"/> and
    /// a connection to a repository..  A <see cref="ContentService"/> can return many 
    /// such result sets, as specified by the <see cref="ContentGroup"/>.
    /// But users will typically be interested in visiting just one of the resulting
    /// element instance lists.  When the user wished to revisit a different element
    /// instance list, the <see cref="ContentService.GetRootContents(RENRALIO.ECSystem.Session.ECSession, ContentGroup, int, RENRALIO.Collections.IExtendedParameters)"/>
    /// method will probably be called again for a different record in
    /// <see cref="ContentGroup"/>, with different filtering conditions and a different
    /// connection.
    /// </para>
    /// <para>
    /// <see cref="ContentService"/> provides the single method
    /// <see cref="ContentService.GetRootContents(RENRALIO.ECSystem.Session.ECSession, ContentGroup, int, RENRALIO.Collections.IExtendedParameters)"/>
    /// for retrieving all lists of element instances.
    /// </para>
    /// </remarks>
    public abstract class ContentService : ECService<ContentServicePolicy, ContentProvider>
    {
        #region Constructors

        /// <summary>
        /// Creates a new ContentService using default policy.
        /// </summary>
        public ContentService() : base()
        {
        }

        /// <summary>
        /// Creates a new ContentService using default policy.
        /// </summary>
        /// <param name="providers">
        /// The list of <see cref="ContentProvider"/> instances to use.  The instance
        /// composition will contain a copy of this list, but no reference back to the
        /// specific list instance passed.  Changes to the list instance after 
        /// construction will not be reflected in any behavior that might be implemented
        /// by the composition.  However changes to individual instances in the
        /// specified list will be honored in any behavior that might be implemented
        /// by the composition, since list items are reference values and the behavior
        /// will reflect the current state of the singleton.
        /// </param>
        [SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods", MessageId = "1",
            Justification = "base validate argument")]
        public ContentService(IList<ContentProvider> providers)
            : base(providers)
        {
        }
        #endregion

        #region Public methods

        /// <summary>
        /// Retrieves the root-level content items as a result of the
        /// execution of the <see cref="ContentGroup"/> for the specified repository
        /// session.
        /// </summary>
        /// <param name="session">The <see cref="ECSession"/> in which the 
        /// search is to be performed. Where there is a mix of sessions in the
        /// ContentGroup and the given session, the given session is used. </param>
        /// <param name="contentGroup">The content group.</param>
        /// <returns>
        /// A <see cref="ContentServicePageableContainer"/> containing the list of element
        /// instances for the specified content group criteria and repository.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the <paramref name="session"/> is <c>null</c> or
        /// the <paramref name="contentGroup"/> is <c>null</c>.
        /// </exception>
        public abstract ContentServicePageableContainer GetRootContents(
            ECSession session,
            ContentGroup contentGroup,
            int pageSize,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// Retrieves the contents as a result of the
        /// execution of the <see cref="ContentGroup"/> for the specified repository
        /// connection.
        /// </summary>
        /// <param name="connection">Identifies the repository connection in which the 
        /// search is to be performed.</param>
        /// <param name="contentGroup">The content group.</param>
        /// <param name="selectionControl">Used for setting the initial current page index, 
        /// supplied by UI, otherwise null resulting in deafult value being used</param>
        /// <param name="pageSize">used to set the <see cref="PageableContainer"/>
        /// instance's page size.</param>
        /// <returns>
        /// A <see cref="ContentServicePageableContainer"/> containing the list of element
        /// instances for the specified content group criteria and repository.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the <paramref name="connection"/> is <c>null</c> or
        /// the <paramref name="contentGroup"/> is <c>null</c>.
        /// </exception>
        public abstract ContentServicePageableContainer GetContents(
            RepositoryConnection connection,
            ContentGroup contentGroup,
            IAUISelectionControl selectionControl,
            [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int",
                Justification = "Not talking about the system type")]
            int pageSize);

        /// <summary>
        /// Retrieves the contents as a result of the
        /// execution of the <see cref="ContentGroup"/> for the specified repository
        /// connection.
        /// </summary>
        /// <param name="connection">Identifies the repository connection in which the 
        /// search is to be performed.</param>
        /// <param name="contentGroup">The content group.</param>
        /// <param name="selectionControl">Used for setting the initial current page index, 
        /// supplied by UI, otherwise null resulting in deafult value being used. Specified
        /// <see cref="IAUIPageableControl.PreserveSelection"/> is honored.</param>
        /// <param name="pageSize">used to set the <see cref="ContentServicePageableContainer"/>
        /// instance's page size.</param>
        /// <param name="extendedParameters"><see cref="IExtendedParameters"/> for this call.</param>
        /// <returns>
        /// A <see cref="ContentServicePageableContainer"/> containing the list of element
        /// instances for the specified content group criteria and repository.
        /// </returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="connection"/> is <c>null</c> or
        /// <paramref name="contentGroup"/> is <c>null</c>.
        /// </exception>
        /// <seealso cref="IAUIPageableControl.PreserveSelection"/>
        public abstract ContentServicePageableContainer GetContents(
            RepositoryConnection connection,
            ContentGroup contentGroup,
            IAUISelectionControl selectionControl,
            [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int",
                Justification = "Not talking about the system type")]
            int pageSize,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// Commits the changes made to the specified container.
        /// </summary>
        /// <param name="container">The container holding the changes.</param>
        /// <param name="comments">The comments for the commit.</param>
        /// <param name="writeModifiers">The write modifiers.</param>
        /// <param name="preCommitSequence">Operations to run before the commit.</param>
        /// <param name="postCommitSequence">Operations to run after the commit.</param>
        /// <param name="batchExecutionsController">The batch execution controller.</param>
        /// <param name="extendedParameters">Extended parameters for this call.</param>
        public abstract void CommitChanges(
            ContentServicePageableContainer container,
            string comments,
            WriteModifiers writeModifiers,
            IList<ECOperation> preCommitSequence,
            IList<ECOperation> postCommitSequence,
            BatchExecutionController<ICCLInstance> batchExecutionsController,
            IExtendedParameters extendedParameters);

        /// <summary>
        /// Updates the ContentGroup with the changes. 
        /// </summary>
        /// <param name="connection">Identifies the repository connection in which the 
        /// search is to be performed.</param>
        /// <param name="updatedContentServicePageableContainer">This parameter is set to <c>null</c> if the
        /// call to this method results in <see cref="ContentUpdateStatus.PageLoadRequired"/>.</param>
        /// <param name="contentGroup">The content group.</param>
        /// <param name="selectionControl">Used for setting the initial current page index, 
        /// supplied by UI, otherwise null resulting in default value being used. Specified
        /// <see cref="IAUIPageableControl.PreserveSelection"/> is honored.</param>
        /// <param name="pageSize">used to set the <see cref="ContentServicePageableContainer"/>
        /// instance's page size.</param>
        /// <param name="instanceChangeRecords">Contains a mapping from ECKey to 
        /// <see cref="InstanceChangeRecord"/> containing the additions and removals of 
        /// adhoc values to be processed.</param>
        /// <param name="relationshipChangeRecords">Contains a mapping from ECKey to
        /// <see cref="RelationshipChangeRecord"/> containing the additions and
        /// removals of relationships to root-level content elements 
        /// to be processed. The ECKey is of the child element.</param>
        /// <param name="extendedParameters">Extended parameters for this call.</param>
        /// <returns><see cref="ContentUpdateStatus"/> representing the status of this update.</returns>
        /// <exception cref="ArgumentNullException">
        /// Thrown if <paramref name="connection"/> is <c>null</c> or
        /// <paramref name="contentGroup"/> is <c>null</c>.
        /// </exception>
        /// <seealso cref="IAUIPageableControl.PreserveSelection"/>
        public virtual ContentUpdateStatus UpdateContents(
            RepositoryConnection connection,
            out ContentServicePageableContainer updatedContentServicePageableContainer,
            ContentGroup contentGroup,
            IAUISelectionControl selectionControl,
            [SuppressMessage("Microsoft.Design", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "int",
                Justification = "Not talking about the system type")]
            int pageSize,
            IDictionary<IECKey, InstanceChangeRecord> instanceChangeRecords,
            IDictionary<IECKey, RelationshipChangeRecord> relationshipChangeRecords,
            IExtendedParameters extendedParameters)
        {
            // The default reports that nothing needs updating and hands back no container; a
            // derived service must override this to apply change records.
            updatedContentServicePageableContainer = null;
            return ContentUpdateStatus.NothingToUpdate;
        }

        /// <summary>
        /// Commits the persistence change set to the specified container.
        /// </summary>
        /// <remarks>
        /// Uses the <see cref="PersistenceService"/> to commit the persistence change
        /// set for the specified <see cref="ContentServicePageableContainer"/>.
        /// </remarks>
        /// <param name="container">The container.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if the container is <c>null</c>.
        /// </exception>
        /// <exception ref="ArgumentException">
        /// Thrown if the container was not based on a CCLObj.
        /// </exception>
        protected static void CommitPersistenceChangeSet(
            ContentServicePageableContainer container,
            string comments,
            WriteModifiers writeModifiers,
            IList<ECOperation> preCommitSequence,
            IList<ECOperation> postCommitSequence,
            BatchExecutionController<ICCLInstance> batchExecutionController,
            IExtendedParameters extendedParameters)
        {
            if (container == null)
            {
                throw ThrowingPolicy.Apply(new ArgumentNullException("container"));
            }

            // A null change set marks a container that is not based on CCLObj, and such a
            // container has nothing the persistence service can commit.
            ChangeSet changeSet = container.GetPersistenceChangeSet();
            if (changeSet == null)
            {
                throw new ArgumentException("You can not commit changes on a "
                    + "pageable container that is not based on CCLObj.",
                    "container");
            }
            // The commit runs on the container's own connection, and the pre- and post-commit
            // sequences and batch controller pass through unchanged.
            PersistenceServiceFactory.GetService().CommitChangeSet(container.Connection, changeSet,
                comments, writeModifiers, preCommitSequence, postCommitSequence, 
                batchExecutionController, extendedParameters);
        }

        #endregion

    }



    #region PresentationUnitsFrameworkTypeConverter class

    /// <summary>
    /// A custom type converter for converting IECPropertyValue with a doubleType native
    /// value and that has unit of measures. Converts values using defaults and the unit system and
    /// current user display preferences.
    /// </summary>
    public class PresentationUnitsFrameworkTypeConverter : UnitsFrameworkTypeConverter
    {
        #region Constants

        // Do not rename or make more restrictive
		/// <summary>
		/// The extended type name.
		/// </summary>
        public static string ExtendedTypeName { get { return s_presentationExtendedTypeName; } }
        /// <summary>
        /// This string is the extended type name by which the converter is found, so renaming it
        /// breaks any lookup that uses the current value.
        /// </summary>
        private const string s_presentationExtendedTypeName = "PresentationUnitsFrameworkTypeConverter";
        #endregion

        #region Constructors

        /// <summary>
        /// Create a new PresentationUnitsFrameworkTypeConverter instance.
        /// </summary>
        public PresentationUnitsFrameworkTypeConverter()
            : base()
        {
        }

        #endregion



        /// <summary>
        /// Converts the <see cref="IECPropertyValue"/>'s native double value to the units of measure and culture format specified.
        /// </summary>
        /// <param name="propValue">The property value.</param>
        /// <param name="propertyDescriptor">The property descriptor, if any; <c>null</c> otherwise.</param>
        /// <param name="coordinateIndex">The element index of the property.</param> 
        /// <param name="culture">The culture.</param>
        /// <param name="value">The value.</param>
        /// <returns>The value of the IECPropertyValue converted from the base CCL set to the target units and format.</returns>
        public override string ConvertToString(IECPropertyValue propValue, ECEnumerablePropertyDescriptor propertyDescriptor, 
            int coordinateIndex, CultureInfo culture, object value)
        {
            // Lightweight adapter values carry no unit data of their own, so the value is resolved
            // to the heavyweight one before its unit specification is read.
            IECPropertyValue endPropValue = LightweightHelper.GetHeavyweightPropertyValue(propValue);
            var unitSpecification = GetUnitSpecificationForPropertyValue(endPropValue);
            // The display unit comes from the current user's preferences for this value, its
            // stored units and the culture, and may differ from the stored unit.
            var displayUnitSpec =
                RENRALIO.CCLObj.Units.UnitDisplayPreferences.Current.GetDisplayUnitSpecification(endPropValue,
                    unitSpecification, culture);
            
            return BuildUnitDisplayString(endPropValue, value, displayUnitSpec, 
                unitSpecification, propertyDescriptor, coordinateIndex, culture);
        }

        /// <summary>
        /// Converts the string value to the native double value of the IECPropertyValue.
        /// </summary>
        /// <param name="propValue">The property value.</param>
        /// <param name="propertyDescriptor">The property descriptor, if any; <c>null</c> otherwise.</param>
        /// <param name="coordinateIndex">The element index of the property.</param> 
        /// <param name="culture">The culture.</param>
        /// <param name="value">The value.</param>
        /// <returns>The value of the IECPropertyValue converted from the target format and target units to the base CCL set.</returns>
        public override object ConvertFromString(IECPropertyValue propValue, ECEnumerablePropertyDescriptor propertyDescriptor, 
            int coordinateIndex, CultureInfo culture, string value)
        {
            IECPropertyValue endPropValue = LightweightHelper.GetHeavyweightPropertyValue(propValue);
            var unitSpecification = GetUnitSpecificationForPropertyValue(endPropValue);
            // The display unit lookup here receives the resolved value, as the formatting side
            // does.
            var displayUnitSpec = CCLObj.Units.UnitDisplayPreferences.Current.GetDisplayUnitSpecification(endPropValue,
                unitSpecification, culture);
            // Both values are passed so the parsed text can be turned back from display units into
            // stored units against the resolved value, with the original value also available.
            return ParseUnitDisplayString(endPropValue, propValue, displayUnitSpec, unitSpecification,
                propertyDescriptor, coordinateIndex, culture, value);
        }

        
    }

    #endregion

}
