/*
 * Declares a session-based WCF contract for paging through a server-held container: a client
 * attaches once with its ECSession and a container ID, then moves between pages, reads elements or
 * counts, and can fetch the current page or all pages as objects or as a DataSet. The page-moving
 * operations return nothing, so their effect shows only through later calls on the same session,
 * such as ElementsInCurrentPage or GetPageAsDataSet.
 */
using System;
using System.Collections;
using System.Data;
using System.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Serialization;

namespace RENRALIO.ECSystem.ServiceModel
{
    /// <summary>
    /// SessionMode.Required ties each client channel to one service session, so a binding without
    /// session support cannot host this contract.
    /// </summary>
    [ServiceContract(Namespace = "http://RENRALIO.ECSystem.ServiceModel", Name = "PageableContainerService",
        SessionMode = SessionMode.Required)]
    [ServiceKnownType(typeof(DynamicType))]
    public interface IPageableContainerServiceContract : IDisposable
    {
        /// <summary>
        /// Attach is the only operation left initiating; all the others set IsInitiating = false,
        /// so WCF rejects them on a channel until Attach has started the session.
        /// </summary>
        [OperationContract]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        void Attach(ECSession session, string containerID);

        /// <summary>
        /// Returns object, so element types not otherwise known to the serializer must be covered
        /// by known types such as DynamicType.
        /// </summary>
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        object GetElement(int elementIndex);

        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        IEnumerable ElementsInCurrentPage();
		
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        IEnumerable ElementsInAllPages();

        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        void FirstPage();
		
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        void LastPage();

        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        void NextPage();
		
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        void PreviousPage();
		
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        void GotoPage(int index);
		
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        int Count();

        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        int CurrentPage();
		
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        int PageCount();

        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof (ExceptionSerializationInfo))]
        int PageSize();

        #region Pageable container to DataSet conversion methods
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        DataSet GetAllAsDataSet();

        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        DataSet GetPageAsDataSet();
        #endregion
    }
}
