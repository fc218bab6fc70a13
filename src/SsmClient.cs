/*
 * Watches system power state through an SSM session registered as "ErrorLibrary" and sets the
 * engine-error hiding flag on standby. Power changes are handled on the active object and then
 * confirmed back to the power state server. Disconnect clears that server before unregistering the
 * session.
 */
using Ixvera.IFace.AO;
using Ixvera.IFace.Ssm2i;

namespace Ixvera.Dvcprx.Dmms.PrinterError
{
    internal class SsmClient : IPowerStateClient
    {
        private IActiveObject mActiveObject;
        private State mState;

        private ISsmManager mManager;
        private IServerSession mServerSession;
        private IPowerStateServer mPowerStateServer;

        internal SsmClient(IActiveObject activeObject, State state)
        {
            mActiveObject = activeObject;
            mState = state;

            mManager = TestShims.Instance.Connect_Ssm();
            mServerSession = mManager.RegisterClient("ErrorLibrary");
            mPowerStateServer = mServerSession.RegisterSystemPowerState(this);
        }

        public void Disconnect()
        {
            mPowerStateServer = null;
            mServerSession.UnregisterClient();
            mServerSession = null;
            mManager = null;
        }

        /// <summary>
        /// Only STANDBY sets HideEngineErrors; other states leave it as it is, and the CEI unbind
        /// callback is what clears it again.
        /// </summary>
        public void SystemPowerStateChanged(SystemPowerStatus powerStatus, StateTransitionReason reason)
        {
            mActiveObject.Schedule(() =>
            {
                if (powerStatus == SystemPowerStatus.STANDBY)
                {
                    mState.InnerData.HideEngineErrors = true;
                }
                // Each power state change is confirmed after it has been handled, including ones
                // that change nothing here; after Disconnect there is no server left to confirm to.
                mPowerStateServer?.ConfirmSystemPowerState();
            });
        }
    }
}
