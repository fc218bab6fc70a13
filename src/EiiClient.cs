using System.Collections.Generic;
using Ixvera.IFace.AO;
using Ixvera.IFace.Eii;

namespace Ixvera.Dvcprx.Dmms.PrinterError
{
    /// <summary>
    /// Registers itself with the engine information server "DmmsPrinterError" on construction; the
    /// configure step later publishes the current error locations.
    /// </summary>
    public class EiiClient : IEngineInformationClient
    {
        private IActiveObject mActiveObject;
        private State mState;
        private IEngineInformationInterface mEii;
        private IEngineInformationServer mEiiServer;

        /// <summary>
        /// Error location ids pushed to the engine on each configure pass; filled from outside this
        /// class.
        /// </summary>
        internal List<int> Locations = new List<int>();

        internal EiiClient(IActiveObject activeObject, State state)
        {
            mActiveObject = activeObject;
            mState = state;

            mEii = TestShims.Instance.Connect_Eii();
            mEiiServer = mEii.GetEngineInformationServer("DmmsPrinterError");
            mEiiServer.RegisterClient(this);
        }

        /// <summary>
        /// Only drops references; it does not unregister from the server.
        /// </summary>
        public void Disconnect()
        {
            mEiiServer = null;
            mEii = null;
        }

        public void Connected()
        {
        }

        public void Disconnected()
        {
        }

        public void EngineInformationUpdate(string item, List<int> values)
        {
        }

        public void EngineStateUpdate(EngineState state)
        {
        }

        /// <summary>
        /// Publishes on the active object, and SignalDone is called only after the value is set, so
        /// the engine sees the locations before configuration completes. After Disconnect nothing is
        /// published, but done is still signalled.
        /// </summary>
        public void ExecuteConfigureActions(IClientDoneNotification onDone)
        {
            mActiveObject.Schedule(() =>
            {
                mEiiServer?.SetInformatonItemValue("/printer/errorLocations", Locations);
                onDone.SignalDone();
            });
        }

        /// <summary>
        /// Nothing to undo, so completion is signalled at once.
        /// </summary>
        public void ExecuteUnconfigureActions(IClientDoneNotification onDone)
        {
            onDone.SignalDone();
        }
    }
}
