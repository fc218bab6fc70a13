// Stand-in for the platform's system state manager (Ixvera.IFace.Ssm2i): the manager side, a
// test or a host, changes the power state by calling each registered client and counts the
// confirmations.
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Ixvera.IFace.Ssm2i
{
    public enum SystemPowerStatus { RUNNING, STANDBY }

    public enum StateTransitionReason { USER_REQUEST, TIMEOUT }

    public interface IPowerStateClient
    {
        void SystemPowerStateChanged(SystemPowerStatus powerStatus, StateTransitionReason reason);
    }

    public interface IPowerStateServer
    {
        void ConfirmSystemPowerState();
    }

    public interface IServerSession
    {
        IPowerStateServer RegisterSystemPowerState(IPowerStateClient client);
        void UnregisterClient();
    }

    public interface ISsmManager
    {
        IServerSession RegisterClient(string name);
    }

    public static class SsmManagerConnector
    {
        public static ISsmManager Connect()
        {
            return SsmManager.Instance;
        }
    }

    public class SsmManager : ISsmManager, IPowerStateServer
    {
        public static readonly SsmManager Instance = new SsmManager();

        private readonly List<IPowerStateClient> mClients = new List<IPowerStateClient>();
        private int mConfirmations;

        /// <summary>How many power state changes the clients have confirmed so far.</summary>
        public int Confirmations => Volatile.Read(ref mConfirmations);

        public IServerSession RegisterClient(string name)
        {
            return new Session(this);
        }

        /// <summary>Tells each registered client of the new power state.</summary>
        public void ChangePowerState(SystemPowerStatus status, StateTransitionReason reason)
        {
            List<IPowerStateClient> clients;
            lock (mClients) clients = mClients.ToList();
            clients.ForEach(c => c.SystemPowerStateChanged(status, reason));
        }

        public void ConfirmSystemPowerState()
        {
            Interlocked.Increment(ref mConfirmations);
        }

        private class Session : IServerSession
        {
            private readonly SsmManager mManager;
            private readonly List<IPowerStateClient> mRegistered = new List<IPowerStateClient>();

            internal Session(SsmManager manager)
            {
                mManager = manager;
            }

            public IPowerStateServer RegisterSystemPowerState(IPowerStateClient client)
            {
                mRegistered.Add(client);
                lock (mManager.mClients) mManager.mClients.Add(client);
                return mManager;
            }

            /// <summary>The session's clients hear no more power state changes.</summary>
            public void UnregisterClient()
            {
                lock (mManager.mClients) mRegistered.ForEach(c => mManager.mClients.Remove(c));
                mRegistered.Clear();
            }
        }
    }
}
