using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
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
    /// <summary>
    /// Bounds every wait, so a step or notification that does not arrive within five seconds fails
    /// the test instead of hanging it.
    /// </summary>
    static readonly TimeSpan Timeout = TimeSpan.FromSeconds(5);

    readonly Client mClient = new Client();
    readonly Monitor mMonitor = new Monitor();
    /// <summary>
    /// Taken in the constructor so that each test's later Next calls see only the notifications its
    /// own actions cause.
    /// </summary>
    readonly List<Error> mErrorsAtPrepare;
    readonly List<int> mLocationsAtPrepare;
    /// <summary>
    /// Null once stopped, so StopModule and Dispose never run the stop steps twice.
    /// </summary>
    Pri2Module mModule;
    /// <summary>
    /// Replaced on each StartModule, so a test always talks to the server of the module now
    /// running.
    /// </summary>
    IErrorServer mServer;

    public ModuleTests()
    {
        // The store lives once per process, so FAULT and ALERT errors persisted by an earlier test
        // would otherwise come back at this Prepare.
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
        // The registered object hands out itself as the error server.
        IServer registered = ServerConnector.Connect();
        Assert.Same(registered, registered.Get());
        Assert.NotNull(Engine);

        // A management client may still add and clear between Stop and Disconnect.
        TextWriter stderr = Console.Error;
        StringWriter failures = new StringWriter();
        Console.SetError(failures);
        Run(mModule.Stop);
        mServer.Add(new Error { Type = ErrorType.FAULT, Code = "1" });
        mServer.Clear(ErrorType.FAULT, new OptionalString());
        Run(mModule.Disconnect, mModule.Terminate);
        // Already stopped, so Dispose must skip it.
        mModule = null;
        Console.SetError(stderr);

        Assert.DoesNotContain("Exception", failures.ToString());
        Assert.Null(ServerConnector.Connect());
        // Null means the engine link was unbound, since UnbindFrom on MainNode clears BoundClient.
        Assert.Null(Engine);
    }

    [Fact]
    public void Subscribe_ClientSubscribedBeforePrepareHearsBothListsAtPrepare()
    {
        Assert.Empty(mErrorsAtPrepare);
        Assert.Empty(mLocationsAtPrepare);
        // Prepare sent each list exactly once, and nothing more is queued.
        Assert.Empty(mClient.Errors);
        Assert.Empty(mClient.Locations);
    }

    [Fact]
    public void Add_KeepsOneErrorPerCodeAndPersistsOnlyFaultAndAlert()
    {
        mServer.Add(new Error { Type = ErrorType.FAULT, Code = "1", Message = "old" });
        mServer.Add(new Error { Type = ErrorType.INFO, Code = "2" });
        mServer.Add(new Error { Type = ErrorType.ALERT, Code = "1", Message = "new" });

        // Three Adds give three notifications; the last is "2" then "1", with code 1 replaced by
        // the newer ALERT and moved behind "2". Only code 1 is persisted, and the INFO error is
        // not.
        List<Error> errors = Next(mClient.Errors, 3);
        Assert.Equal(new[] { "2", "1" }, errors.Select(e => e.Code));
        Assert.Equal(ErrorType.ALERT, errors[1].Type);
        Assert.Equal("new", errors[1].Message);
        Assert.Equal(new[] { "1" }, PersistedCodes());
    }

    [Fact]
    public void Clear_ByTypeAndCode_AndWithoutCodeEveryErrorOfTheType()
    {
        // Codes are 1 FAULT, 2 FAULT and 3 INFO.
        AddErrors(ErrorType.FAULT, ErrorType.FAULT, ErrorType.INFO);

        mServer.Clear(ErrorType.FAULT, new OptionalString { HasValue = true, Value = "1" });
        Assert.Equal(new[] { "2", "3" }, Next(mClient.Errors).Select(e => e.Code));

        // An OptionalString without a value clears every FAULT, leaving 3 and nothing persisted.
        mServer.Clear(ErrorType.FAULT, new OptionalString());
        Assert.Equal(new[] { "3" }, Next(mClient.Errors).Select(e => e.Code));
        Assert.Empty(PersistedCodes());
    }

    [Fact]
    public void InternalTriggers_FollowTheLocationsAndABadCodeIsRefused()
    {
        Engine.ErrorLocationInfo(Locations(3, 5));
        Assert.Equal(new[] { 3, 5 }, Next(mClient.Locations));

        mServer.DoAction("addInternalTrigger", Code("7"), mMonitor);
        Assert.Equal(new[] { 3, 5, 7 }, Next(mClient.Locations));
        Assert.True(Next(mMonitor.Results));

        // The code "x" is not a number. Of these two calls, one location change back to 3 and 5
        // and a single true result arrive, so the bad code changes nothing.
        mServer.DoAction("addInternalTrigger", Code("x"), mMonitor);
        mServer.DoAction("removeInternalTrigger", Code("7"), mMonitor);
        Assert.Equal(new[] { 3, 5 }, Next(mClient.Locations));
        Assert.True(Next(mMonitor.Results));
        Assert.Empty(mMonitor.Results);
    }

    [Fact]
    public void EngineActions_GoToTheEngineAndItsReplyReachesTheMonitor()
    {
        mServer.DoAction("clean", Code("4"), mMonitor);
        ActionRequestData first = Next(MainNode.Instance.Requests);
        Assert.Equal("clean", first.Name);
        Assert.Equal("4", Assert.Single(first.Data).Value);
        // The reply is matched to the request by Id, and SUCCESS turns into true for the monitor.
        Engine.ActionRequestReady(new ActionRequestReadyData { Id = first.Id, Result = ActionRequestResultType.SUCCESS });
        Assert.True(Next(mMonitor.Results));

        mServer.DoAction("clean", new List<KeyValuePair>(), mMonitor);
        ActionRequestData second = Next(MainNode.Instance.Requests);
        Assert.NotEqual(first.Id, second.Id);
        Engine.ActionRequestReady(new ActionRequestReadyData { Id = second.Id, Result = ActionRequestResultType.FAILURE });
        Assert.False(Next(mMonitor.Results));

        // Once unbound, an engine action fails at once with false and sends no request.
        Engine.UnboundFrom("MainNode");
        mServer.DoAction("clean", new List<KeyValuePair>(), mMonitor);
        Assert.False(Next(mMonitor.Results));
        Assert.Empty(MainNode.Instance.Requests);
    }

    [Fact]
    public void EngineErrors_BecomeErrorsWithMriMessageCodeAndType()
    {
        Engine.ErrorInfo(new ErrorInfoData { TechnicalMri = "/tray", ErrorName = "Jam", ErrorLogString = "tray 2", ErrorType = EngineErrorType.WARNING, ErrorCode = 42 });
        Error jam = Next(mClient.Errors).Last();
        // The MRI "/tray" is put under "/printer", the message joins name and log string with " :
        // ", the code becomes the text "42", and the type keeps its name.
        Assert.Equal(("/printer/tray", "Jam : tray 2", "42", ErrorType.WARNING), (jam.Mri, jam.Message, jam.Code, jam.Type));

        Engine.ErrorInfo(new ErrorInfoData { TechnicalMri = "/", ErrorName = "PIMtray2IncorrectSheetlength", ErrorLogString = "", ErrorType = EngineErrorType.FAULT, ErrorCode = 43 });
        Error sheet = Next(mClient.Errors).Last();
        // An empty log string leaves the message as the name alone. A name naming tray 2's sheet
        // length gives the SheetLengthTray2 hint.
        Assert.Equal(("/printer", "PIMtray2IncorrectSheetlength", ErrorType.FAULT), (sheet.Mri, sheet.Message, sheet.Type));
        Assert.Equal(ErrorHint.SheetLengthTray2, sheet.HintMessage);
        Assert.Equal(ErrorHint.None, jam.HintMessage);
    }

    [Fact]
    public void ErrorLocations_ReachClientsAndAnEmptyListDropsChecksumErrors()
    {
        // Codes 1 EngineChecksum, 2 ApplicationChecksum and 3 INFO.
        AddErrors(ErrorType.EngineChecksum, ErrorType.ApplicationChecksum, ErrorType.INFO);

        Engine.ErrorLocationInfo(Locations(4, 6));
        Assert.Equal(new[] { 4, 6 }, Next(mClient.Locations));

        // An empty location list removes both checksum errors, leaving only code 3, and is itself
        // passed on empty.
        Engine.ErrorLocationInfo(Locations());
        Assert.Equal(new[] { "3" }, Next(mClient.Errors).Select(e => e.Code));
        Assert.Empty(Next(mClient.Locations));
    }

    [Fact]
    public void LinkLoss_FailsPendingActionsAndClearsTheLocations()
    {
        Engine.ErrorLocationInfo(Locations(3, 5));
        mServer.DoAction("addInternalTrigger", Code("7"), mMonitor);
        // Consumes both location lists, [3, 5] and then [3, 5, 7].
        Next(mClient.Locations, 2);
        Assert.True(Next(mMonitor.Results));
        mServer.DoAction("clean", new List<KeyValuePair>(), mMonitor);
        // The engine receives the request but never answers it, so the action stays pending.
        Next(MainNode.Instance.Requests);

        Engine.UnboundFrom("MainNode");

        Assert.False(Next(mMonitor.Results));
        // The engine's locations 3 and 5 go with the link, and the internal trigger 7 stays.
        Assert.Equal(new[] { 7 }, Next(mClient.Locations));
    }

    [Fact]
    public void Persistence_FaultAndAlertSurviveARestartAndOtherTypesDoNot()
    {
        // Codes 1 to 5 in the order of the types given.
        AddErrors(ErrorType.FAULT, ErrorType.INFO, ErrorType.WARNING, ErrorType.HEALTH, ErrorType.ALERT);

        StopModule();
        Client restarted = new Client();
        // The persisted list is not cleared this time, so the new module reads back what the old
        // one stored.
        mModule = StartModule(restarted);

        List<Error> errors = Next(restarted.Errors);
        Assert.Equal(new[] { ErrorType.FAULT, ErrorType.ALERT }, errors.Select(e => e.Type));
        Assert.Equal(new[] { "1", "5" }, errors.Select(e => e.Code));
        // Message and MRI come back as they were added.
        Assert.All(errors, e => Assert.Equal(("m", "/printer"), (e.Message, e.Mri)));
    }

    [Fact]
    public void Eii_ConfigurePublishesTheHandedOverLocationsThenSignalsDone()
    {
        // The server keeps the client of the module stopped here, and asks it to configure too.
        StopModule();
        mModule = StartModule(mClient);
        // These three Nexts consume the Prepare list, [3, 5], and the empty list left after the
        // link loss.
        Next(mClient.Locations);
        Engine.ErrorLocationInfo(Locations(3, 5));
        Next(mClient.Locations);
        Engine.UnboundFrom("MainNode");
        Next(mClient.Locations);

        EngineInformationServer eii = (EngineInformationServer)EngineInformationInterfaceConnector.Connect().GetEngineInformationServer("DmmsPrinterError");
        Assert.True(Task.WaitAll(eii.Configure().ToArray(), Timeout));
        // The item holds the engine's 3 and 5 from before the link loss, not the empty list the
        // client last heard.
        Assert.Equal(new[] { 3, 5 }, eii.GetInformationItemValue("/printer/errorLocations"));
        // Only the task of the last registered client is waited on.
        Assert.True(eii.Unconfigure().Last().Wait(Timeout));
    }

    [Fact]
    public void PowerState_EveryChangeIsConfirmed()
    {
        // The counter is process-wide and grows across tests, so the test counts from its current
        // value.
        int before = SsmManager.Instance.Confirmations;

        SsmManager.Instance.ChangePowerState(SystemPowerStatus.STANDBY, StateTransitionReason.TIMEOUT);
        SsmManager.Instance.ChangePowerState(SystemPowerStatus.RUNNING, StateTransitionReason.USER_REQUEST);

        // Confirmations may come from another thread, so the test polls until two more have
        // arrived or the timeout passes.
        Assert.True(SpinWait.SpinUntil(() => SsmManager.Instance.Confirmations == before + 2, Timeout));
    }

    /// <summary>Adds one error of each type, coded 1, 2, ... in turn, and waits until the client has heard of each.</summary>
    void AddErrors(params ErrorType[] types)
    {
        for (int i = 0; i < types.Length; i++)
        {
            // The first error gets code "1", so the codes match the positions in types.
            mServer.Add(new Error { Type = types[i], Code = (i + 1).ToString(), Message = "m", Mri = "/printer" });
        }
        // One notification per Add; all are consumed so the caller starts from a clean queue.
        Next(mClient.Errors, types.Length);
    }

    Pri2Module StartModule(Client client)
    {
        Pri2Module module = new Pri2Module();
        Run(module.Init, module.InfraRegister);
        // The server can be fetched only after InfraRegister, and subscribing before Connect means
        // the client hears the lists sent at Prepare.
        mServer = ServerConnector.Connect().Get();
        mServer.Subscribe("test", client);
        Run(module.Connect, module.Prepare, module.Start);
        return module;
    }

    void StopModule()
    {
        if (mModule != null)
        {
            // The stop steps run in the host's order, as example/Program.cs runs them.
            Run(mModule.Stop, mModule.Disconnect, mModule.Terminate);
            mModule = null;
        }
    }

    static void Run(params Func<Task>[] steps)
    {
        foreach (Func<Task> step in steps)
        {
            // Wait with a timeout returns false instead of throwing, so the message names the late
            // step, for example "Prepare did not complete".
            Assert.True(step().Wait(Timeout), step.Method.Name + " did not complete");
        }
    }

    /// <summary>Takes count items as they arrive and gives the last.</summary>
    static T Next<T>(BlockingCollection<T> items, int count = 1)
    {
        // With count 3, the first two items are discarded and the third is returned. A timeout on
        // any take fails the assert.
        T item = default;
        for (int i = 0; i < count; i++)
        {
            Assert.True(items.TryTake(out item, Timeout), "nothing arrived in time");
        }
        return item;
    }

    /// <summary>
    /// The client the module bound to MainNode, or null while unbound; calling it plays the engine.
    /// </summary>
    static IIErrorProtocolClient Engine => MainNode.Instance.BoundClient;

    /// <summary>
    /// With no ids, this builds the empty location list.
    /// </summary>
    static ErrorLocationInfoData Locations(params int[] ids) =>
        new ErrorLocationInfoData { Locations = ids.Select(id => new ErrorLocation { Id = id }).ToList() };

    /// <summary>
    /// The same single "code" pair serves internal triggers and engine actions.
    /// </summary>
    static List<KeyValuePair> Code(string code) => new List<KeyValuePair> { new KeyValuePair { Key = "code", Value = code } };

    /// <summary>
    /// This is always the same in-memory resource, so the success flag can be ignored.
    /// </summary>
    static IResource PersistedErrors() =>
        PersistConnector.Connect().RegisterClient("test").GetResourceByPath("RES_PRINT_ENGINE/RES_LIST_ERROR_INFORMATION", out _);

    /// <summary>
    /// Codes of the persisted errors, in stored order.
    /// </summary>
    static IEnumerable<string> PersistedCodes() => PersistedErrors().GetAllChildResources().Select(r => r.GetStringAttribute(133));

    /// <summary>A management client: keeps a copy of each list it is told of.</summary>
    class Client : IErrorClient
    {
        public readonly BlockingCollection<List<Error>> Errors = new BlockingCollection<List<Error>>();
        public readonly BlockingCollection<List<int>> Locations = new BlockingCollection<List<int>>();

        /// <summary>
        /// Each list is copied, so a later change by the module cannot alter what the test
        /// recorded.
        /// </summary>
        public void ErrorListChanged(List<Error> errors) => Errors.Add(errors.ToList());
        public void ErrorLocationListChanged(List<int> locations) => Locations.Add(locations.ToList());
    }

    class Monitor : IErrorActionMonitor
    {
        public readonly BlockingCollection<bool> Results = new BlockingCollection<bool>();

        /// <summary>
        /// Only the success flag is kept; the reply data is ignored.
        /// </summary>
        public void Ready(bool success, List<KeyValuePair> data) => Results.Add(success);
    }
}
