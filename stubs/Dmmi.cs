// Stand-in for the platform's device management interface (Ixvera.IFace.Dmmi) and its
// printer-error registry (Ixvera.IFace.Dmmiprintererror). IErrorClient and IErrorActionMonitor
// are implemented by the management client that calls the error server.
using System.Collections.Generic;

namespace Ixvera.IFace.Dmmi
{
    public enum ErrorType { ALERT, FAULT, HEALTH, INFO, WARNING, EngineChecksum, ApplicationChecksum }

    public enum ErrorHint { None, SheetLengthTray1, SheetLengthTray2, SheetLengthTray3, SheetLengthTray4, SheetLengthErrorBand }

    public class Error
    {
        public ErrorType Type;
        public string Code;
        public ErrorHint HintMessage;
        public string Message;
        public string Mri;
    }

    public class KeyValuePair
    {
        public string Key;
        public string Value;
    }

    public class OptionalString
    {
        public bool HasValue;
        public string Value;
    }

    public interface IErrorServer
    {
        void Subscribe(string client_name, IErrorClient client);
        void Add(Error error);
        void Clear(ErrorType type, OptionalString code);
        void DoAction(string name, List<KeyValuePair> kvps, IErrorActionMonitor monitor);
    }

    public interface IErrorClient
    {
        void ErrorListChanged(List<Error> errors);
        void ErrorLocationListChanged(List<int> locations);
    }

    public interface IErrorActionMonitor
    {
        void Ready(bool success, List<KeyValuePair> data);
    }
}

namespace Ixvera.IFace.Dmmiprintererror
{
    public interface IServer
    {
        Ixvera.IFace.Dmmi.IErrorServer Get();
    }

    /// <summary>The platform's registry: keeps the registered server for management clients.</summary>
    public static class ServerConnector
    {
        private static volatile IServer sServer;

        public static void RegisterServer(IServer server)
        {
            sServer = server;
        }

        public static void UnregisterServer()
        {
            sServer = null;
        }

        /// <summary>The registered server, or null when none is registered.</summary>
        public static IServer Connect()
        {
            return sServer;
        }
    }
}
