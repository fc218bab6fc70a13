// Stand-in for the platform's engine information service (Ixvera.IFace.Eii): one server per
// name, which keeps the item values its clients set and, driven by a test or a host, runs
// configure and unconfigure passes over its registered clients.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Ixvera.IFace.Eii
{
    public enum EngineState { Unknown }

    public interface IClientDoneNotification
    {
        void SignalDone();
    }

    public interface IEngineInformationClient
    {
        void Connected();
        void Disconnected();
        void EngineInformationUpdate(string item, List<int> values);
        void EngineStateUpdate(EngineState state);
        void ExecuteConfigureActions(IClientDoneNotification onDone);
        void ExecuteUnconfigureActions(IClientDoneNotification onDone);
    }

    public interface IEngineInformationServer
    {
        void RegisterClient(IEngineInformationClient client);
        void SetInformatonItemValue(string item, List<int> values);
    }

    public interface IEngineInformationInterface
    {
        IEngineInformationServer GetEngineInformationServer(string name);
    }

    public static class EngineInformationInterfaceConnector
    {
        private static readonly Interface sInterface = new Interface();

        public static IEngineInformationInterface Connect()
        {
            return sInterface;
        }

        private class Interface : IEngineInformationInterface
        {
            private readonly ConcurrentDictionary<string, EngineInformationServer> mServers =
                new ConcurrentDictionary<string, EngineInformationServer>();

            public IEngineInformationServer GetEngineInformationServer(string name)
            {
                return mServers.GetOrAdd(name, _ => new EngineInformationServer());
            }
        }
    }

    public class EngineInformationServer : IEngineInformationServer
    {
        private readonly List<IEngineInformationClient> mClients = new List<IEngineInformationClient>();
        private readonly ConcurrentDictionary<string, List<int>> mItems = new ConcurrentDictionary<string, List<int>>();

        public void RegisterClient(IEngineInformationClient client)
        {
            lock (mClients) mClients.Add(client);
        }

        public void SetInformatonItemValue(string item, List<int> values)
        {
            mItems[item] = values.ToList();
        }

        /// <summary>The value last set for the item, or null when none was.</summary>
        public List<int> GetInformationItemValue(string item)
        {
            return mItems.TryGetValue(item, out List<int> values) ? values.ToList() : null;
        }

        /// <summary>Asks each registered client to configure; each task completes when that client signals done.</summary>
        public List<Task> Configure()
        {
            return Pass((client, done) => client.ExecuteConfigureActions(done));
        }

        /// <summary>Asks each registered client to unconfigure; each task completes when that client signals done.</summary>
        public List<Task> Unconfigure()
        {
            return Pass((client, done) => client.ExecuteUnconfigureActions(done));
        }

        private List<Task> Pass(System.Action<IEngineInformationClient, IClientDoneNotification> step)
        {
            List<IEngineInformationClient> clients;
            lock (mClients) clients = mClients.ToList();
            return clients.Select(client =>
            {
                DoneNotification done = new DoneNotification();
                step(client, done);
                return done.Source.Task;
            }).ToList<Task>();
        }

        private class DoneNotification : IClientDoneNotification
        {
            internal readonly TaskCompletionSource<bool> Source = new TaskCompletionSource<bool>();

            public void SignalDone()
            {
                Source.TrySetResult(true);
            }
        }
    }
}
