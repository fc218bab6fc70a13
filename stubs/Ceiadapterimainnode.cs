// Plain stand-in for the engine's main node (Ixvera.IFace.Ceiadapterimainnode), a device that is
// not rebuilt here. Binding answers the client at once; action requests are kept for the engine
// side (a test or a host), which plays the engine through MainNode.Instance.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Ixvera.IFace.Ceiadapterimainnode
{
    public enum ErrorType { ALERT, FAULT, HEALTH, INFO, WARNING }

    public enum ActionRequestResultType { SUCCESS, FAILURE }

    public class KeyValuePair
    {
        public string Key;
        public string Value;
    }

    public class KeyValuePairs : List<KeyValuePair>
    {
    }

    public class ActionRequestData
    {
        public int Id;
        public string Name;
        public KeyValuePairs Data;
    }

    public class ActionRequestReadyData
    {
        public int Id;
        public ActionRequestResultType Result;
        public KeyValuePairs Data = new KeyValuePairs();
    }

    public class ErrorInfoData
    {
        public string TechnicalMri;
        public string ErrorName;
        public string ErrorLogString;
        public ErrorType ErrorType;
        public int ErrorCode;
    }

    public class ErrorLocation
    {
        public int Id;
    }

    public class ErrorLocationInfoData
    {
        public List<ErrorLocation> Locations = new List<ErrorLocation>();
    }

    public interface IIErrorProtocolClient
    {
        void BoundTo(string peer);
        void UnboundFrom(string peer);
        void ActionRequestReady(ActionRequestReadyData data);
        void ErrorInfo(ErrorInfoData data);
        void ErrorLocationInfo(ErrorLocationInfoData data);
    }

    public interface IIErrorProtocolServer
    {
        void BindTo(string peer);
        void UnbindFrom(string peer);
        void ActionRequest(ActionRequestData request);
    }

    public interface ICeiadapterimainnodeProtocols
    {
        IIErrorProtocolServer GetIErrorProtocolServer(IIErrorProtocolClient client);
    }

    public interface ICeiadapterimainnode
    {
        ICeiadapterimainnodeProtocols GetProtocolsServer(string name);
    }

    public static class CeiadapterimainnodeConnector
    {
        public static ICeiadapterimainnode Connect()
        {
            return MainNode.Instance;
        }
    }

    /// <summary>The engine's side of the link.</summary>
    public class MainNode : ICeiadapterimainnode, ICeiadapterimainnodeProtocols
    {
        public static readonly MainNode Instance = new MainNode();

        /// <summary>The client bound to the engine, or null while none is.</summary>
        public volatile IIErrorProtocolClient BoundClient;

        /// <summary>The action requests sent to the engine, in order, for the engine side to answer.</summary>
        public readonly BlockingCollection<ActionRequestData> Requests = new BlockingCollection<ActionRequestData>();

        public ICeiadapterimainnodeProtocols GetProtocolsServer(string name)
        {
            return this;
        }

        public IIErrorProtocolServer GetIErrorProtocolServer(IIErrorProtocolClient client)
        {
            return new ErrorProtocolServer(this, client);
        }

        private class ErrorProtocolServer : IIErrorProtocolServer
        {
            private readonly MainNode mNode;
            private readonly IIErrorProtocolClient mClient;

            internal ErrorProtocolServer(MainNode node, IIErrorProtocolClient client)
            {
                mNode = node;
                mClient = client;
            }

            public void BindTo(string peer)
            {
                mNode.BoundClient = mClient;
                mClient.BoundTo(peer);
            }

            public void UnbindFrom(string peer)
            {
                mNode.BoundClient = null;
                mClient.UnboundFrom(peer);
            }

            public void ActionRequest(ActionRequestData request)
            {
                mNode.Requests.Add(request);
            }
        }
    }
}
