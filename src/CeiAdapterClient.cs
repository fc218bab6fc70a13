/*
 * Connects the printer error state to a CEI adapter main node and carries errors and actions both
 * ways. The constructor opens the main node, takes its "Controller" protocols server and gets an
 * error protocol server that calls back into this object. Start and Stop bind to and unbind from
 * "MainNode". Each incoming callback (bind state, action result, error, error locations) is queued
 * on the active object before it touches State. Outgoing action requests must already be running
 * on that active object.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Ixvera.IFace.AO;
using Ixvera.IFace.Ceiadapterimainnode;
using Ixvera.Proglibs.Dus;
using DmmiKeyValuePair = Ixvera.IFace.Dmmi.KeyValuePair;
using CeiadapterimainnodeKeyValuePair = Ixvera.IFace.Ceiadapterimainnode.KeyValuePair;

namespace Ixvera.Dvcprx.Dmms.PrinterError
{
    public class CeiAdapterClient : IIErrorProtocolClient, IDisposable
    {
        private IActiveObject mActiveObject;
        private State mState;

        private const string sController = "Controller";
        private const string sMainNode = "MainNode";

        private ICeiadapterimainnode mServer;
        private ICeiadapterimainnodeProtocols mProtocolsServer;
        private IIErrorProtocolServer mErrorProtocolServer;

        /// <summary>
        /// Connection happens here, so a client exists from Connect on, but no binding is made
        /// until Start.
        /// </summary>
        internal CeiAdapterClient(IActiveObject activeObject, State state)
        {
            mActiveObject = activeObject;
            mState = state;

            mServer = TestShims.Instance.ConnectCeiadaptermainnode();
            mProtocolsServer = mServer.GetProtocolsServer(sController);
            mErrorProtocolServer = mProtocolsServer.GetIErrorProtocolServer(this);
        }

        public void Dispose()
        {
            mErrorProtocolServer = null;
            mProtocolsServer = null;
            mServer = null;
        }

        public void Start()
        {
            mErrorProtocolServer.BindTo(sMainNode);
        }

        public void Stop()
        {
            mErrorProtocolServer.UnbindFrom(sMainNode);
        }

        /// <summary>
        /// The callback can arrive on any thread, so the State change is queued onto the active
        /// object.
        /// </summary>
        public void BoundTo(string peer)
        {
            mActiveObject.Schedule(() =>
            {
                Dus.Trace("Connection established");
                mState.ConnectionStateChanged(true);
            });
        }

        /// <summary>
        /// Losing the binding also clears HideEngineErrors, which SsmClient sets on standby, so the
        /// flag does not carry over to the next connection.
        /// </summary>
        public void UnboundFrom(string peer)
        {
            mActiveObject.Schedule(() =>
            {
                Dus.Trace("Connection lost");
                mState.ConnectionStateChanged(false);
                mState.InnerData.HideEngineErrors = false;
            });
        }

        /// <summary>
        /// Must run on the active object, as the assert checks. Each Dmmi pair is copied into a CEI
        /// pair in order, and an empty list sends an empty Data.
        /// </summary>
        internal void Send_ActionRequest(int id, string name, List<DmmiKeyValuePair> kvps)
        {
            Dus.Assert(mActiveObject.IsScheduled);

            ActionRequestData request = new ActionRequestData();
            request.Id = id;
            request.Name = name;

            KeyValuePairs ceiKvps = new KeyValuePairs();
            foreach (DmmiKeyValuePair kvp in kvps)
            {
                CeiadapterimainnodeKeyValuePair ceiKvp = new CeiadapterimainnodeKeyValuePair();
                ceiKvp.Key = kvp.Key;
                ceiKvp.Value = kvp.Value;
                ceiKvps.Add(ceiKvp);
            }
            request.Data = ceiKvps;

            mErrorProtocolServer.ActionRequest(request);
        }

        /// <summary>
        /// Only a SUCCESS result counts as success for RemoveAction; any other result passes false
        /// along with the converted pairs.
        /// </summary>
        public void ActionRequestReady(ActionRequestReadyData data)
        {
            mActiveObject.Schedule(() =>
            {
                List<DmmiKeyValuePair> kvps = new List<DmmiKeyValuePair>();
                foreach (CeiadapterimainnodeKeyValuePair ceiKvp in data.Data)
                {
                    DmmiKeyValuePair kvp = new DmmiKeyValuePair();
                    kvp.Key = ceiKvp.Key;
                    kvp.Value = ceiKvp.Value;
                    kvps.Add(kvp);
                }

                mState.RemoveAction(data.Id, data.Result == ActionRequestResultType.SUCCESS, kvps);
            });
        }

        /// <summary>
        /// Errors reported here are added with false as the last flag, where errors read back from
        /// persistence pass true.
        /// </summary>
        public void ErrorInfo(ErrorInfoData data)
        {
            mActiveObject.Schedule(() =>
            {
                string resource = "/printer";
                // A technical MRI of "/" maps to "/printer" itself; "/tray1" would give
                // "/printer/tray1".
                if (!data.TechnicalMri.Equals("/"))
                {
                    resource += data.TechnicalMri;
                }

                // The separator only appears when there is log text: name "Jam" with log "" gives
                // "Jam", and with log "x" gives "Jam : x".
                String message = data.ErrorName + (data.ErrorLogString == "" ? "" : " : ") + data.ErrorLogString;

                mState.AddError(
                    Convert.CeiErrorType_To_DmmiErrorType[data.ErrorType],
                    data.ErrorCode.ToString(),
                    message,
                    resource,
                    false);
            });
        }

        /// <summary>
        /// Only the Id of each reported location is kept, in the order the locations arrive.
        /// </summary>
        public void ErrorLocationInfo(ErrorLocationInfoData data)
        {
            mActiveObject.Schedule(() =>
            {
                mState.SetErrorLocations(data.Locations.Select(id => id.Id).ToList());
            });
        }
    }
}
