using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using RENRALIO.EC.Persistence.Operations;
using RENRALIO.ECSystem.Operations;
using Xunit;

namespace RENRALIO.Tests.ECSystem
{
    /// <summary>
    /// S8: an ECOperation sequence run over a batch under a BatchExecutionController, driven as the
    /// persistence service and its providers drive it: the service asks CanContinue before each
    /// step and ends the batch with BatchExecutionTerminatedException when refused; the provider
    /// hands the result of each element to RaiseExecutionResultAvailable.
    /// </summary>
    public class BatchExecutionTests
    {
        private static readonly IList<ECOperation> s_sequence =
            OperationSequenceHelper.CreateSequence(new UpdateOperation(), new RefreshInstanceOperation());

        private readonly List<ExecutionResult<string>> m_results = new List<ExecutionResult<string>>();

        [Fact]
        public void ResultsOfASequenceArriveElementByElement()
        {
            BatchExecutionController<string> controller = new BatchExecutionController<string>(false);
            controller.ExecutionResultAvailable += (sender, e) => m_results.Add(e.Result);

            Run(controller, "a", "b", "c");

            Assert.Equal(new[] { "a", "b", "c" }, m_results.Select(r => r.Item));
            Assert.All(m_results, r => Assert.True(r.IsSuccess));
            Assert.All(m_results, r => Assert.Same(s_sequence, r.OperationSequence));
            Assert.IsType<UpdateOperation>(s_sequence[0]);
            Assert.Equal("StandInRepository", m_results[0].ECPluginID);
        }

        [Fact]
        public void AFailureEndsTheBatchUnlessItContinuesOnErrors()
        {
            BatchExecutionController<string> stopping = new BatchExecutionController<string>(false);
            stopping.ExecutionResultAvailable += (sender, e) => m_results.Add(e.Result);

            BatchExecutionTerminatedException terminated = Assert.Throws<BatchExecutionTerminatedException>(() => Run(stopping, "a", "fail", "c"));

            Assert.Equal("element fail failed", terminated.Message);
            Assert.Equal(new[] { "a", "fail" }, m_results.Select(r => r.Item));
            ExecutionError error = m_results[1].Error;
            Assert.False(m_results[1].IsSuccess);
            Assert.Equal(1, error.ErrorIndex);
            Assert.Equal("element fail failed", error.ErrorMessage);
            Assert.IsType<InvalidOperationException>(error.InnerException);

            m_results.Clear();
            BatchExecutionController<string> continuing = new BatchExecutionController<string>(true);
            continuing.ExecutionResultAvailable += (sender, e) => m_results.Add(e.Result);
            Run(continuing, "a", "fail", "c");
            Assert.Equal(new[] { true, false, true }, m_results.Select(r => r.IsSuccess));
        }

        [Fact]
        public void AContinuingBatchHandlerCancelsTheBatch()
        {
            BatchExecutionController<string> controller = new BatchExecutionController<string>(true);
            controller.ExecutionResultAvailable += (sender, e) => m_results.Add(e.Result);
            controller.ContinuingBatch += (sender, e) =>
            {
                if (m_results.Count == 2)
                {
                    e.Cancel = true;
                    e.ReasonForCancel = "cancelled by the user";
                }
            };

            BatchExecutionTerminatedException terminated = Assert.Throws<BatchExecutionTerminatedException>(() => Run(controller, "a", "b", "c"));

            Assert.Equal("cancelled by the user", terminated.Message);
            Assert.Equal(new[] { "a", "b" }, m_results.Select(r => r.Item));
        }

        [Fact]
        public void TheHandledEventsTravelWithTheController()
        {
            BatchExecutionController<string> handled = new BatchExecutionController<string>(true);
            handled.ExecutionResultAvailable += (sender, e) => { };
            handled.ContinuingBatch += (sender, e) => { };

            BatchExecutionController<string> received = RoundTrip(handled);
            BatchExecutionController<string> receivedPassive = RoundTrip(new BatchExecutionController<string>(true));

            Assert.Equal(handled.Key, received.Key);
            Assert.True(received.ExecutionResultHandlerAvailable);
            Assert.True(received.ContinuingBatchHandlerAvailable);
            Assert.False(receivedPassive.ExecutionResultHandlerAvailable);
            Assert.False(receivedPassive.ContinuingBatchHandlerAvailable);
            Assert.NotEqual(handled.Key, new BatchExecutionController<string>(true).Key);
        }

        /// <summary>
        /// Runs the sequence on each element: an element named "fail" fails.
        /// </summary>
        private static void Run(BatchExecutionController<string> controller, params string[] items)
        {
            for (int i = 0; i < items.Length; ++i)
            {
                string reason;
                if (!controller.CanContinue(out reason))
                {
                    throw new BatchExecutionTerminatedException(reason);
                }

                ExecutionError error = items[i] == "fail"
                    ? new ExecutionError(i, new InvalidOperationException("element " + items[i] + " failed"))
                    : null;
                controller.RaiseExecutionResultAvailable(new ExecutionResult<string>(s_sequence, items[i], error, "StandInRepository"));
            }
        }

        private static BatchExecutionController<string> RoundTrip(BatchExecutionController<string> controller)
        {
            DataContractSerializer serializer = new DataContractSerializer(typeof(BatchExecutionController<string>));
            using (MemoryStream stream = new MemoryStream())
            {
                serializer.WriteObject(stream, controller);
                stream.Position = 0;
                return (BatchExecutionController<string>)serializer.ReadObject(stream);
            }
        }
    }
}
