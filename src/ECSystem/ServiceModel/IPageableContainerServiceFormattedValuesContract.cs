/*
 * Adds to a paging session two operations that return the whole container or the current page as a
 * DataSet of formatted values, sharing the service name, namespace and required session mode of
 * the pageable container contract.
 */
using System;
using System.Data;
using System.ServiceModel;
using RENRALIO.ECSystem.Session;
using RENRALIO.Serialization;

namespace RENRALIO.ECSystem.ServiceModel
{
    [ServiceContract(Namespace = "http://RENRALIO.ECSystem.ServiceModel", Name = "PageableContainerService",
        SessionMode = SessionMode.Required)]
    [ServiceKnownType(typeof(DynamicType))]
    public interface IPageableContainerServiceFormattedValuesContract : IDisposable
    {
        #region Pageable container to DataSet conversion methods
        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        DataSet GetAllAsFormattedValuesDataSet();

        [OperationContract(IsInitiating = false)]
        [FaultContract(typeof(ExceptionSerializationInfo))]
        DataSet GetPageAsFormattedValuesDataSet();
        #endregion
    }
}
