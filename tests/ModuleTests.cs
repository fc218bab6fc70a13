using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ixvera.Dvcprx.Dmms.PrinterError;
using Ixvera.IFace.Ceiadapterimainnode;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.Dmmiprintererror;
using Ixvera.IFace.Eii;
using Ixvera.IFace.Persisti;
using Ixvera.IFace.Ssm2i;
using Xunit;
using ErrorType = Ixvera.IFace.Dmmi.ErrorType;
using EngineErrorType = Ixvera.IFace.Ceiadapterimainnode.ErrorType;
using KeyValuePair = Ixvera.IFace.Dmmi.KeyValuePair;

/// <summary>
/// Each test takes a Pri2Module through its steps as the module host does, with one management
/// client subscribed before Prepare, and plays the engine and the platform services through the
/// stand-ins. The stand-ins live once per process, so the tests of this one class run one at a time.
/// </summary>
public class ModuleTests : IDisposable
{
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    readonly Client mClient = new Client();
    readonly Monitor mMonitor = new Monitor();
    readonly List<Error> mErrorsAtPrepare;
    readonly List<int> mLocationsAtPrepare;
    Pri2Module mModule;
    IErrorServer mServer;

    public ModuleTests()
    {
        PersistedErrors().RemoveAllChildResources();
        mModule = StartModule(mClient);
        mErrorsAtPrepare = Next(mClient.Errors);
        mLocationsAtPrepare = Next(mClient.Locations);
    }

    public void Dispose()
    {
        StopModule();
    }

    [Fact]
    public void Lifecycle_RegistersTheServerBindsTheEngineAndUnregisters()
    {
        IServer registered = ServerConnector.Connect();
        Assert.Same(registered, registered.Get());
        Assert.NotNull(Engine);

        StopModule();

        Assert.Null(ServerConnector.Connect());
        Assert.Null(Engine);
    }

    Pri2Module StartModule(Client client)
    {
        Pri2Module module = new Pri2Module();
        Run(module.Init, module.InfraRegister);
        mServer = ServerConnector.Connect().Get();
        mServer.Subscribe("test", client);
        Run(module.Connect, module.Prepare, module.Start);
        return module;
    }

    void StopModule()
    {
        if (mModule != null)
        {
            Run(mModule.Stop, mModule.Disconnect, mModule.Terminate);
            mModule = null;
        }
    }

    static void Run(params Func<Task>[] steps)
    {
        foreach (Func<Task> step in steps)
        {
            Assert.True(step().Wait(Timeout), step.Method.Name + " did not complete");
        }
    }

    /// <summary>Takes count items as they arrive and gives the last.</summary>
    static T Next<T>(BlockingCollection<T> items, int count = 1)
    {
        T item = default;
        for (int i = 0; i < count; i++)
        {
            Assert.True(items.TryTake(out item, Timeout), "nothing arrived in time");
        }
        return item;
    }

    static IIErrorProtocolClient Engine => MainNode.Instance.BoundClient;

    static ErrorLocationInfoData Locations(params int[] ids) =>
        new ErrorLocationInfoData { Locations = ids.Select(id => new ErrorLocation { Id = id }).ToList() };

    static List<KeyValuePair> Code(string code) => new List<KeyValuePair> { new KeyValuePair { Key = "code", Value = code } };

    static IResource PersistedErrors() =>
        PersistConnector.Connect().RegisterClient("test").GetResourceByPath("RES_PRINT_ENGINE/RES_LIST_ERROR_INFORMATION", out _);

    static IEnumerable<string> PersistedCodes() => PersistedErrors().GetAllChildResources().Select(r => r.GetStringAttribute(133));

    /// <summary>A management client: keeps a copy of each list it is told of.</summary>
    class Client : IErrorClient
    {
        public readonly BlockingCollection<List<Error>> Errors = new BlockingCollection<List<Error>>();
        public readonly BlockingCollection<List<int>> Locations = new BlockingCollection<List<int>>();

        public void ErrorListChanged(List<Error> errors) => Errors.Add(errors.ToList());
        public void ErrorLocationListChanged(List<int> locations) => Locations.Add(locations.ToList());
    }

    class Monitor : IErrorActionMonitor
    {
        public readonly BlockingCollection<bool> Results = new BlockingCollection<bool>();

        public void Ready(bool success, List<KeyValuePair> data) => Results.Add(success);
    }
}
