// Replacement of fo-dicom (not served by NuGet): the DICOM client (SCU). Send opens an association with a context
// for each requested SOP class plus the additional ones, sends the queued requests one after another, hands every
// response to its request and releases the association.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dicom.IO;
using Dicom.Log;

namespace Dicom.Network
{
    public class DicomClient
    {
        private readonly List<DicomRequest> _requests = new List<DicomRequest>();
        private readonly ManualResetEventSlim _associated = new ManualResetEventSlim(false);
        private readonly ManualResetEventSlim _idle = new ManualResetEventSlim(true);
        private readonly object _lock = new object();
        private DicomAssociation _association;
        private int[] _asyncOps;
        private ushort _messageId;

        public DicomClient()
        {
            Logger = LogManager.GetLogger("Dicom.Network");
            AdditionalPresentationContexts = new List<DicomPresentationContext>();
        }

        public Logger Logger { get; set; }

        /// <summary>Proposed besides the contexts of the requests; their Result is set when the peer answers.</summary>
        public List<DicomPresentationContext> AdditionalPresentationContexts { get; set; }

        /// <summary>Proposes the Asynchronous Operations Window (PS3.7 D.3.3.3); 0 means unlimited.</summary>
        public void NegotiateAsyncOps(int invoked = 0, int performed = 0)
        {
            _asyncOps = new[] { invoked, performed };
        }

        public void AddRequest(DicomRequest request)
        {
            lock (_lock)
                _requests.Add(request);
        }

        /// <summary>Sends the queued requests over a new association and returns when it is released.</summary>
        /// <param name="millisecondsTimeout">Limit for the connection and for each wait on the peer.</param>
        public void Send(string host, int port, bool useTls, string callingAe, string calledAe, int millisecondsTimeout = 5000)
        {
            if (useTls)
                throw new NotSupportedException("TLS is not supported by this DICOM client");
            List<DicomRequest> requests;
            DicomAssociation association = new DicomAssociation();
            lock (_lock)
            {
                requests = new List<DicomRequest>(_requests);
                _requests.Clear();
                _association = association;
                _associated.Reset();
                _idle.Reset();
            }
            try
            {
                List<DicomPresentationContext> contexts = requests.Select(r => r.SOPClassUID).Distinct().Select(uid => new DicomPresentationContext(0, uid)).ToList();
                contexts.AddRange(AdditionalPresentationContexts ?? new List<DicomPresentationContext>());
                for (int i = 0; i < contexts.Count; i++)
                {
                    contexts[i].ID = (byte)(2 * i + 1);
                    contexts[i].Result = DicomPresentationContextResult.Proposed;
                    if (contexts[i].TransferSyntaxes.Count == 0)
                    {
                        contexts[i].AddTransferSyntax(DicomTransferSyntax.ExplicitVRLittleEndian);
                        contexts[i].AddTransferSyntax(DicomTransferSyntax.ImplicitVRLittleEndian);
                    }
                }

                Logger.Log(LogLevel.Info, "{callingAe} -> {calledAe} at {host}:{port}: requesting association with {count} presentation contexts", callingAe, calledAe, host, port, contexts.Count);
                association.Connect(host, port, millisecondsTimeout);
                association.Request(callingAe, calledAe, contexts, _asyncOps);
                Logger.Log(LogLevel.Info, "Association accepted, {accepted} of {count} presentation contexts accepted", contexts.Count(c => c.Result == DicomPresentationContextResult.Accept), contexts.Count);
                _associated.Set();

                foreach (DicomRequest request in requests)
                    Exchange(association, contexts, request);

                association.Release();
                Logger.Log(LogLevel.Info, "Association released");
            }
            catch (Exception e)
            {
                if (!association.IsAborted)
                    Logger.Log(LogLevel.Error, "Association with {host}:{port} failed: {error}", host, port, e.Message);
                association.Abort();
                throw;
            }
            finally
            {
                lock (_lock)
                {
                    _association = null;
                    _idle.Set();
                }
            }
        }

        /// <summary>Sends one request and hands its responses to it until one is no longer pending.</summary>
        private void Exchange(DicomAssociation association, List<DicomPresentationContext> contexts, DicomRequest request)
        {
            DicomPresentationContext pc = contexts.FirstOrDefault(c => c.AbstractSyntax.Equals(request.SOPClassUID) && c.Result == DicomPresentationContextResult.Accept);
            if (pc == null || pc.AcceptedTransferSyntax == null)
                throw new DicomNetworkException("No presentation context accepted for " + request.SOPClassUID.Name);
            bool explicitVR = pc.AcceptedTransferSyntax.IsExplicitVR;
            request.MessageID = ++_messageId;
            byte[] command = DicomDatasetCodec.Encode(request.CreateCommand(), false);
            byte[] commandWithLength = DicomDatasetCodec.Encode(new DicomDataset().Add(DicomTag.CommandGroupLength, (uint)command.Length), false).Concat(command).ToArray();
            Logger.Log(LogLevel.Info, "Sending {sopClass} request {messageId}", request.SOPClassUID.Name, request.MessageID);
            association.Send(pc.ID, commandWithLength, request.Dataset == null ? null : DicomDatasetCodec.Encode(request.Dataset, explicitVR));

            DicomResponse response;
            do
            {
                DicomDataset responseCommand = association.Receive(out byte pcid, out byte[] data);
                DicomTransferSyntax syntax = contexts.FirstOrDefault(c => c.ID == pcid)?.AcceptedTransferSyntax ?? pc.AcceptedTransferSyntax;
                response = request.CreateResponse(responseCommand, data == null ? null : DicomDatasetCodec.Decode(data, syntax.IsExplicitVR));
                Logger.Log(LogLevel.Info, "Received response to {messageId}: {status}{comment}", request.MessageID, response.Status, response.ErrorComment == null ? "" : " " + response.ErrorComment);
                request.PostResponse(response);
            } while (response.Status.State == DicomState.Pending);
        }

        public Task SendAsync(string host, int port, bool useTls, string callingAe, string calledAe, int millisecondsTimeout = 5000)
        {
            return Task.Run(() => Send(host, port, useTls, callingAe, calledAe, millisecondsTimeout));
        }

        /// <summary>True once the peer accepted this client's latest association, false when that takes longer.</summary>
        public bool WaitForAssociation(int millisecondsTimeout = 5000)
        {
            return _associated.Wait(millisecondsTimeout);
        }

        /// <summary>Waits for an open association to finish and release; aborts it when that takes longer.</summary>
        public void Release(int millisecondsTimeout = 10000)
        {
            if (!_idle.Wait(millisecondsTimeout))
                Abort();
        }

        /// <summary>Aborts the open association (A-ABORT); the send in progress fails.</summary>
        public void Abort()
        {
            lock (_lock)
                _association?.Abort();
        }
    }
}
