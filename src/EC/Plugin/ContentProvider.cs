using System;
using System.Collections.Generic;

using RENRALIO.Collections;
using RENRALIO.EC.AbstractUI;
using RENRALIO.EC.Persistence;
using RENRALIO.EC.Presentation.Content;
using RENRALIO.EC.Presentation.View;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Repository;
using RENRALIO.CCLObj.Instance;
using RENRALIO.Exceptions;

namespace RENRALIO.EC.Plugin
{
    /// <summary>
    /// Partial implementation of <see cref="IProvider"/> that allows to create
    /// service providers that deal with how classified content information can
    /// be presented.
    /// <para>
    /// Helps the client to deal with respective page by page information.
    /// </para>
    /// </summary>
    /// <remarks>
    /// Developers can use this class methods and aspects that deal with
    /// Content Acquisition and presentation.
    /// </remarks>
    /// <seealso cref="ContentServicePolicy" />
    public abstract class ContentProvider : ECProvider<ContentServicePolicy>
    {
        /// <summary>
        /// Gets the contents of the specific <see cref="ECGroup"/> as 
        /// specified by the criteria within contentGroup according to the 
        /// <see cref="ECView"/> defined in the <see cref="ECGroup"/>.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="contentProviderPageableContainers">
        /// List of <see cref="ContentProviderPageableContainer"/>s into which 
        /// the content shall be loaded. This parameter can be populated with
        /// the <see cref="ContentProviderPageableContainer"/>s that result from
        /// the last execution of this method.
        /// </param>
        /// <param name="contentGroup">
        /// <see cref="ECGroup"/> to be displayed. This <see cref="ECGroup"/> 
        /// also determines what <see cref="ECView"/> shall be used to 
        /// compose the content. <see cref="ECView"/> and thus <paramref
        /// name="contentGroup"/> contain information from which a
        /// <see cref="ECOperation"/> can be composed to fetch <see
        /// cref="ECElement"/>s from the repository.  For more information
        /// see Content Acquisition and Presentation chapter in the Plugin
        /// Developer Guide.
        /// </param>
        /// <param name="selectionControl">
        /// Selection Control that can be used to query for currently
        /// selected item.
        /// </param>
        /// <param name="pageSize">
        /// The number of related classified persistent objects fetched with
        /// each persistence retrieval, also referred to as Page Size.
        /// </param>
        /// <param name="extendedParameters">
        /// Provider specific parameters.
        /// </param>
        /// <returns>
        /// Size of the total enclosing <see cref="ContentProviderPageableContainer"/>. 
        /// The page size is ignored just the true value of the underlying 
        /// <see cref="ECInstance"/> collection size is returned. Also note that 
        /// when the size is unknown as in the case of database queries content 
        /// sources based on a database query where the database supports 
        /// returning the result-set size then the subsequent 
        /// content sources should return the result-set size if the provider
        /// supports it. If this parameter or the underlying
        /// <see cref="ECInstance"/> collection returns zero then the
        /// total size is unknown and the caller should defer to the
        /// backingElements to determine when it has reached the end of the
        /// data set.
        /// </returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitContentProvider"/>
        public abstract int GetContents(RepositoryConnection connection,
            IList<ContentProviderPageableContainer> contentProviderPageableContainers, ContentGroup contentGroup,
            IAUISelectionControl selectionControl, int pageSize, IExtendedParameters extendedParameters);

        /// <summary>
        /// Part of the Update Contents Paradigm.
        /// Gets the updated contents of the specific <see cref="ECGroup"/> as 
        /// specified by the criteria within contentGroup according to the 
        /// <see cref="ECView"/> defined in the <see cref="ECGroup"/>.
        /// </summary>
        /// <param name="connection">Repository connection to persistent object
        /// repository.</param>
        /// <param name="updatedContentProviderPageableContainers">
        /// List of <see cref="ContentProviderPageableContainer"/>s into which
        /// the updated content shall be loaded.  This parameter can be
        /// populated with the <see cref="ContentProviderPageableContainer"/>s
        /// that result from the last execution of this method.
        /// </param>
        /// <param name="totalNumberOfElementsInUpdatedContainer">
        ///<para>The out parameter is null in case ContentProvider does not need
        /// the count of total number of elements else the ContentProvider
        /// calculates this numer and passes to Content Service and Content
        /// Service caches this value in order to pass as a paramter to
        /// IContentProvider.GetPartialContents() method.</para>
        /// For example: In postgres implementation the count is of total number
        /// of elements is calculated as:
        /// <code>
        /// SELECT COUNT(*) FROM 
        ///       (SELECT propT0.uuid_? 
        ///        FROM {databaseName}.{databaseProperties} AS propT0 
        ///        WHERE propT0.unqualified_name = ? AND propt0.value = ? 
        ///	 )
        /// </code>
        /// </param>
        /// <param name="contentGroup"><see cref="ECGroup"/> to be displayed.
        /// This <see cref="ECGroup"/> also determines what <see
        /// cref="ECView"/> shall be used to compose the content. <see
        /// cref="ECView"/> and thus <paramref name="contentGroup"/>
        /// contain information from which a <see cref="ECOperation"/> can
        /// be composed to fetch <see cref="ECElement"/>s from the
        /// repository.  For more information see Content Acquisition and
        /// Presentation chapter in the Plugin Developer Guide. The value
        /// of ContentGroup.PageSize must be larger than zero.  If the
        /// function invoking this method is to retrieve all elements in
        /// one call, the ContentGroup.PageSize property should be large
        /// enough to ensure that all elements are retrieved. This method
        /// can then be called repeatedly to retrieve all elements in
        /// pages.</param>
        /// <param name="selectionControl">Selection Control that can be used
        /// to query for currently selected item.</param>
        /// <param name="pageSize">The number of related classified
        /// persistent objects fetched with each persistence retrieval,
        /// also referred to as Page Size.</param>
        /// <param name="instanceChangeRecords">The set of ECInstance
        /// change records that indicate particular actions taken upon an
        /// ECInstance and the old and new properties of that instance as
        /// a result. For example, if a property changes then this map
        /// will have an entry for that ECInstance that will include an
        /// entry for the long name of the property indicating the updated
        /// value.</param>
        /// <param name="relationshipChangeRecords">The set of ECInstance
        /// relationship change records that indicate particular actions
        /// taken upon an ECInstance in relationship to other ECInstances
        /// and what qualifiers and properties have changed as a result.
        /// For example, if a new category assignment is added to a
        /// classified ECInstance, then this map would have an entry for
        /// the ECInstance indicating what category the ECInstance was
        /// classified into.</param>
        /// <param name="extendedParameters">Provider specific parameters.
        /// </param>
        /// <returns>More than one value can be set using a bitwise or operator
        /// to indicate all of the things that have been updated.  For more
        /// information see the ContentUpdatedStatus enumeration.</returns>
        /// <seealso cref="IECPresentationProviderVisitor.VisitContentProvider"/>
        public virtual ContentUpdateStatus UpdateContents(RepositoryConnection connection,
            IList<ContentProviderPageableContainer> updatedContentProviderPageableContainers,
            out int totalNumberOfElementsInUpdatedContainer, ContentGroup contentGroup,
            IAUISelectionControl selectionControl, int pageSize,
            IDictionary<IECKey, InstanceChangeRecord> instanceChangeRecords,
            IDictionary<IECKey, RelationshipChangeRecord> relationshipChangeRecords, IExtendedParameters extendedParameters)
        {
            // The out parameter must be assigned before the throw to satisfy the compiler; callers
            // receive no usable count because the method never returns normally here.
            totalNumberOfElementsInUpdatedContainer = 0;

            // Providers that support incremental content updates must override this method; the
            // base version always throws.
            throw ThrowingPolicy.Apply(new NotSupportedException("ContentProvider does not support content update."));
        }

        /// <summary>
        /// Extension point for the visitor pattern.
        /// </summary>
        /// <param name="visitor">The <see cref="IECProviderVisitor"/> we are
        /// accepting.</param>
        public override void AcceptVisitor(IECProviderVisitor visitor)
        {
            // A null visitor is rejected before the type test, because the test alone would send
            // null to the base implementation.
            ArgumentChecker.ThrowIfNull(visitor, "visitor");
            // Presentation visitors get the content callback; any other visitor falls through to
            // the base class.
            if (visitor is IECPresentationProviderVisitor)
            {
                (visitor as IECPresentationProviderVisitor).VisitContentProvider(this);
            }
            else
            {
                base.AcceptVisitor(visitor);
            }
        }
    }
}
