/*
 * Exposes the printer error state as a Dmmi error server plugin. Register and Unregister add and
 * remove this object through the test shims. Each incoming call (subscribe, add, clear, action) is
 * queued onto the active object and applied to the shared State.
 */
using System.Collections.Generic;

using Ixvera.IFace.AO;
using Ixvera.Proglibs.Dus;

using DmmiError = Ixvera.IFace.Dmmi.Error;
using DmmiErrorType = Ixvera.IFace.Dmmi.ErrorType;
using DmmiErrorActionMonitor = Ixvera.IFace.Dmmi.IErrorActionMonitor;
using DmmiErrorClient = Ixvera.IFace.Dmmi.IErrorClient;
using DmmiErrorServer = Ixvera.IFace.Dmmi.IErrorServer;
using DmmiKeyValuePair = Ixvera.IFace.Dmmi.KeyValuePair;
using DmmiOptionalString = Ixvera.IFace.Dmmi.OptionalString;
using DmmiPrintererrorServer = Ixvera.IFace.Dmmiprintererror.IServer;

namespace Ixvera.Dvcprx.Dmms.PrinterError
{
    public class PrinterErrorServer : DmmiErrorServer, DmmiPrintererrorServer
    {
        private IActiveObject mActiveObject;
        private State mState;

        internal PrinterErrorServer(IActiveObject activeObject, State state)
        {
            mActiveObject = activeObject;
            mState = state;
        }

        public void Register()
        {
            TestShims.Instance.Register_DmmiPlugin(this);
        }

        public void Unregister()
        {
            TestShims.Instance.Unregister_DmmiPlugin();
        }

        public void Subscribe(string client_name, DmmiErrorClient client)
        {
            mActiveObject.Schedule(() =>
            {
                mState.InnerData.Clients.Add(client);
            });
        }

        public void Add(DmmiError error)
        {
            mActiveObject.Schedule(() =>
            {
                mState.AddError(error, false);
            });
        }

        /// <summary>
        /// An absent code is passed as null to RemoveError, while a present one narrows the clear
        /// to that code.
        /// </summary>
        public void Clear(DmmiErrorType type, DmmiOptionalString code)
        {
            mActiveObject.Schedule(() =>
            {
                mState.RemoveError(type, code.HasValue ? code.Value : null);
            });
        }

        /// <summary>
        /// The monitor is handed to State along with the request, and the CEI action result later
        /// completes it through RemoveAction.
        /// </summary>
        public void DoAction(string name, List<DmmiKeyValuePair> kvps, DmmiErrorActionMonitor monitor)
        {
            mActiveObject.Schedule(() =>
            {
                mState.AddAction(monitor, name, kvps);
            });
        }

        /// <summary>
        /// Returns this same object, so one instance serves both the plugin interface and the error
        /// server interface.
        /// </summary>
        public DmmiErrorServer Get()
        {
            Dus.Trace();
            return this;
        }
    }
}
