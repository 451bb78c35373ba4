/*
 * Relays server-side batch progress to a WCF duplex client around each persistence operation call.
 * BeforeCall finds the batch controller, repository connection and pageable container among the
 * call's arguments, hooks controller events that buffer execution results and ask the client
 * whether to continue, and swaps any container for one backed by a
 * ForwardCursorClientDataSupplier. What BeforeCall sets up is returned as a correlation object,
 * which WCF hands back to AfterCall once the operation returns. AfterCall then disposes the
 * replacement container and sends any results still buffered, so a final short batch still reaches
 * the client.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Dispatcher;

using RENRALIO.CCLObj;
using RENRALIO.CCLObj.Instance;
using RENRALIO.ECSystem;
using RENRALIO.ECSystem.Configuration;
using RENRALIO.ECSystem.Operations;
using RENRALIO.ECSystem.Repository;
using RENRALIO.ECSystem.ServiceModel;
using RENRALIO.Exceptions;
using RENRALIO.EC.Persistence.ServiceModel;

namespace RENRALIO.EC.Persistence.ServiceModel
{
    /// <summary>
    /// Keeps no fields; per-call state lives in BeforeCall's locals, in the handlers that capture
    /// them, and in the returned correlation object.
    /// </summary>
    internal class PersistenceCallbackParameterInspector : IParameterInspector
    {
        /// <summary>
        /// Carries state from BeforeCall to AfterCall; the result members and the container are set
        /// independently, so any of them can be null.
        /// </summary>
        private class ParameterInspectorContextData
        {
            private RepositoryConnection m_connection;
            private BatchExecutionController<ICCLInstance> m_controller;
            /// <summary>
            /// Same list instance the ExecutionResultAvailable handler appends to, so AfterCall
            /// sees the results not yet flushed.
            /// </summary>
            private List<ExecutionResult<ICCLInstance>> m_results;
            private PageableContainer<ICCLInstance> m_container;

            public RepositoryConnection Connection
            {
                get { return m_connection; }
                set { m_connection = value; }
            }

            public BatchExecutionController<ICCLInstance> Controller
            {
                get { return m_controller; }
                set { m_controller = value; }
            }

            public List<ExecutionResult<ICCLInstance>> Results
            {
                get { return m_results; }
                set { m_results = value; }
            }

            public PageableContainer<ICCLInstance> Container
            {
                get { return m_container; }
                set { m_container = value; }
            }

        }

        public void AfterCall(string operationName, object[] outputs, object returnValue, object correlationState)
        {
            // Null when BeforeCall registered no result handler and found no container, and then
            // there is nothing to clean up.
            ParameterInspectorContextData contextData = correlationState as ParameterInspectorContextData;

            if (contextData == null)
            {
                return;
            }

            // Disposed here because BeforeCall created it; the caller's original container was
            // already disposed there.
            if (contextData.Container != null)
            {
                contextData.Container.Dispose();
            }

            // Flushes the remainder only when something is left. With a batch size of 5 and 13
            // results, the handler sent 6 and 6, so one result goes out here.
            if (contextData.Connection != null && contextData.Results != null && contextData.Controller != null &&
                contextData.Results.Count != 0)
            {
                IPersistenceServiceContractCallback callback =
                    OperationContext.Current.GetCallbackChannel<IPersistenceServiceContractCallback>();

                if (callback != null)
                {
                    try
                    {
                        callback.BatchExecutionResultsCallback(contextData.Connection, contextData.Controller,
                                                               contextData.Results);
                    }
                    catch (FaultException<ExceptionSerializationInfo> exception)
                    {
                        // The client's fault carries a serialized exception; it is rebuilt and
                        // rethrown, and if rebuilding yields null the fault is dropped.
                        Exception ex = exception.Detail.Deserialize();

                        if (ex != null)
                        {
                            throw ex;
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Scans every argument by runtime type; if two arguments share a type the later one wins,
        /// and a null argument matches none of the branches.
        /// </summary>
        public object BeforeCall(string operationName, object[] inputs)
        {
            BatchExecutionController<ICCLInstance> controller = null;
            RepositoryConnection connection = null;
            PageableContainer<ICCLInstance> container = null;
            int indexCounter = 0;
            int indextOfCursor = -1;

            foreach (object input in inputs)
            {
                if (input is BatchExecutionController<ICCLInstance> == true)
                {
                    controller = input as BatchExecutionController<ICCLInstance>;

                    // we would have a null argument if CCLObj was used, which does not have
                    // operation continuation handling; since the 
                    // handling cannot be transmitted, create a new, passive handling; not that
                    // this is harmless, since the passive handling will also exist at the other
                    // end of the channel
                    if (controller == null)
                    {
                        controller = new BatchExecutionController<ICCLInstance>(true);
                    }
                }
                else if (input is RepositoryConnection == true)
                {
                    connection = input as RepositoryConnection;
                }
                else if (input is PageableContainer<ICCLInstance> == true)
                {
                    indextOfCursor = indexCounter;
                    container = input as PageableContainer<ICCLInstance>;
                }
                ++indexCounter;
            }

            object contextData = null;
            List<ExecutionResult<ICCLInstance>> results = new List<ExecutionResult<ICCLInstance>>();

            // At this point, the callback should be useable because it should be called from within an operation
            // contract.
            IPersistenceServiceContractCallback callback =
                OperationContext.Current.GetCallbackChannel<IPersistenceServiceContractCallback>();
            // only register if we a proper callback interface AND a handling mehod was provided; otherwise
            // don't do it (as this would just result in an exception)
            if (controller != null && connection != null && callback != null)
            {
                // Batch size defaults to 5 and can be overridden by the NumberOfResultsInBatch app
                // setting. Int32.TryParse writes 0 when the text does not parse, which makes every
                // result flush on its own and every ContinuingBatch event consult the client.
                int numberInBatch = 5;
                string intString = ConfigurationRoot.GetAppSetting("NumberOfResultsInBatch");
                if (intString != null)
                {
                    Int32.TryParse(intString, out numberInBatch);
                }

                // Result relaying and its context data exist only when the controller reports a
                // result handler; the continuation hook below is registered independently.
                if (controller.ExecutionResultHandlerAvailable == true)
                {
                    // Register a handler that will perform a callback to the callback channel. The handler will
                    // be called once for each ExecutionResult on the server side and will relay the results to
                    // the client.
                    controller.ExecutionResultAvailable +=
                        (sender, e) =>
                        {
                            try
                            {
                                // preprocess the result object to map extended CCLObj exceptions to
                                // exceptions serializable between WCF nodes
                                if (e.Result.Error != null && e.Result.Error.InnerException != null)
                                {
                                    // Rebuilds an error with an inner exception so it can cross
                                    // the channel: only the message is kept, and the type follows
                                    // the original's category. An inner BaseException with
                                    // category User becomes a UserFriendlyException with the same
                                    // message; a non-BaseException inner or an unlisted category
                                    // leaves a plain BaseException.
                                    BaseException copiedEx = new BaseException(e.Result.Error.ErrorMessage);
                                    BaseException origEx = e.Result.Error.InnerException as BaseException;

                                    if (origEx != null)
                                    {
                                        switch (origEx.Category)
                                        {
                                            case ExceptionCategory.Environmental:
                                                copiedEx = new EnvironmentalException(copiedEx.Message);
                                                break;

                                            case ExceptionCategory.Programmer:
                                                copiedEx = new ProgrammerException(copiedEx.Message);
                                                break;

                                            case ExceptionCategory.User:
                                                copiedEx = new UserFriendlyException(copiedEx.Message);
                                                break;

                                            default:
                                                break;
                                                
                                        }
                                    }

                                    // create a new execution error object with a transmittable exception
                                    ExecutionError execError = new ExecutionError(e.Result.Error.ErrorIndex, copiedEx);

                                    // The rebuilt result keeps the original sequence, item, error
                                    // index and plugin ID; only the exception object differs.
                                    results.Add(new ExecutionResult<ICCLInstance>(e.Result.OperationSequence,
                                                                                  e.Result.Item, execError,
                                                                                  e.Result.ECPluginID));
                                }
                                else
                                {
                                    // Results without an error or inner exception are relayed
                                    // unchanged.
                                    results.Add(e.Result);
                                }

                                // Flushes when the buffer passes the batch size, so each callback
                                // carries numberInBatch + 1 results: 6 with the default of 5.
                                if (results.Count > numberInBatch)
                                {
                                    callback.BatchExecutionResultsCallback(connection, controller, results);
                                    results.Clear();
                                }
                            }
                            catch (FaultException<ExceptionSerializationInfo> exception)
                            {
                                // A fault from the client is rebuilt and thrown out of the handler
                                // into the code raising the event; a null rebuild silently drops
                                // it.
                                Exception ex = exception.Detail.Deserialize();

                                if (ex != null)
                                {
                                    throw ex;
                                }
                            }
                        };

                    // Holds the same results list, which lets AfterCall send the final partial
                    // batch.
                    contextData = new ParameterInspectorContextData()
                                      {
                                          Connection = connection,
                                          Results = results,
                                          Controller = controller
                                      };
                }
                if (controller.ContinuingBatchHandlerAvailable == true)
                {
                    // Register a handler that will perform a callback to the callback channel. The handler will
                    // be called after numberOfresultsInBatch, on the server side and will relay the results to
                    // the client.
                    int counter = 0;
                    // counter is captured per call. The client is asked only when counter equals
                    // numberInBatch, after which it resets; otherwise it just counts up. With 5,
                    // events 1 to 5 only count, event 6 asks the client, and then every sixth
                    // event asks again.
                    controller.ContinuingBatch +=
                        (sender, args) =>
                        {
                            try
                            {
                                if (counter == numberInBatch)
                                {
                                    string reasonForCancel;
                                    // The client returns whether to continue, so its answer is
                                    // negated into Cancel, and its reason is passed through.
                                    args.Cancel = !callback.ContinuingBatchCallback(connection, controller,
                                                                                    out reasonForCancel);
                                    args.ReasonForCancel = reasonForCancel;
                                    counter = 0;
                                }
                                else
                                {
                                    counter++;
                                }
                            }
                            catch (FaultException<ExceptionSerializationInfo> exception)
                            {
                                Exception ex = exception.Detail.Deserialize();

                                if (ex != null)
                                {
                                    throw ex;
                                }
                            }
                        };
                }
            }

            if (container != null)
            {
                // The replacement keeps the session, count and page size, and hands the original's
                // ID and page count to a ForwardCursorClientDataSupplier along with the connection
                // and callback found above.
                container = new PageableContainer<ICCLInstance>(container.Session, container.Count,
                                                                container.PageSize,
                                                                new ForwardCursorClientDataSupplier<ICCLInstance>(connection,
                                                                                                                  container.ID,
                                                                                                                  callback,
                                                                                                                  container.PageCount));

                ParameterInspectorContextData pcContextData = null;

                // Reuses the result context when one was made so AfterCall gets both the results
                // and the container from a single correlation object.
                if (contextData != null)
                {
                    pcContextData = contextData as ParameterInspectorContextData;
                }
                else
                {
                    pcContextData = new ParameterInspectorContextData();
                }

                pcContextData.Container = container;

                contextData = pcContextData;

                // dispose the container from the function call because it is replaced by a new one
                // that does not have a local cursor
                ((PageableContainer<ICCLInstance>) inputs[indextOfCursor]).Dispose();
                // Writes the replacement back at the recorded position so the operation itself
                // receives it.
                inputs[indextOfCursor] = container;
            }

            // WCF passes this value to AfterCall as correlationState; it is null when neither
            // results nor a container need handling afterwards.
            return contextData;
        }

    }

}
