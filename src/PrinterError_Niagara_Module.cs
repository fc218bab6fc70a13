/*
 * Drives the printer error component through its module lifecycle on a single active object. Each
 * lifecycle step runs its work on that object and returns a Task that completes once the work has
 * run. The steps depend on each other in order: Init creates State and the server, InfraRegister
 * adds persistence, Connect creates the CEI, EII and SSM clients, Prepare loads persisted data,
 * and Start binds. Stop and Disconnect then tear these down.
 */
using System;
using System.Threading.Tasks;

using Ixvera.IFace.AO;
using Ixvera.IFace.Pri2;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.Dmms.PrinterError
{
    public class Pri2Module : ForwardingModule<Module>
    {
    }

    public class Module : ModuleRequest
    {
        private IActiveObject mActiveObject = TestShims.Instance.CreateActiveObject();
        private State State;
        private PrinterErrorServer PrinterErrorServer;

        /// <summary>
        /// Adapts the active object to Task: the task completes only after the action has run on
        /// the active object.
        /// </summary>
        private Task Schedule(Action action)
        {
            TaskCompletionSource<Boolean> source = new TaskCompletionSource<Boolean>();

            mActiveObject.Schedule(() =>
            {
                action();
                source.SetResult(true);
            });

            return source.Task;
        }

        public override Task Init()
        {
            return Schedule(() =>
            {
                this.State = new State(this.mActiveObject);
                this.PrinterErrorServer = new PrinterErrorServer(mActiveObject, this.State);
            });
        }

        /// <summary>
        /// Prepare and Stop use the PersistClient created here, so this step must come before them.
        /// </summary>
        public override Task InfraRegister()
        {
            return Schedule(() =>
            {
                this.PrinterErrorServer.Register();
                this.State.PersistClient = new PersistClient(this.State);
            });
        }

        public override Task Connect()
        {
            return Schedule(() =>
            {
                this.State.CeiAdapterClient = new CeiAdapterClient(mActiveObject, State);
                this.State.EiiClient = new EiiClient(mActiveObject, State);
                this.State.SsmClient = new SsmClient(mActiveObject, State);
            });
        }

        /// <summary>
        /// The change notifications come after both reads, so listeners see the loaded errors and
        /// ORCs.
        /// </summary>
        public override Task Prepare()
        {
            return Schedule(() =>
            {
                this.State.InnerData.Prepared = true;
                this.State.PersistClient.ReadPersistedErrors();
                this.State.PersistClient.ReadOrcs();
                this.State.Notify_ErrorListChanged();
                this.State.Notify_TriggersChanged();
            });                  
        }

        public override Task Start()
        {
            return Schedule(() =>
            {
                this.State.CeiAdapterClient.Start();
            });    
        }

        /// <summary>
        /// Subscribers are dropped and the binding is released before persistence is disposed and
        /// cleared.
        /// </summary>
        public override Task Stop()
        {
            return Schedule(() =>
            {
                this.State.InnerData.Clients.Clear();
                this.State.CeiAdapterClient.Stop();
                this.State.PersistClient.Dispose();
                this.State.PersistClient = null;
            });
        }

        /// <summary>
        /// Clients are released one by one and their references are cleared. Start and Stop would
        /// fail on a null CEI client if they ran after this step.
        /// </summary>
        public override Task Disconnect()
        {
            return Schedule(() =>
            {
                this.State.SsmClient.Disconnect();
                this.State.SsmClient = null;
                this.State.CeiAdapterClient.Dispose();
                this.State.CeiAdapterClient = null;
                this.State.EiiClient.Disconnect();
                this.State.EiiClient = null;
                this.PrinterErrorServer.Unregister();
            });
        }

        public override Task Terminate()
        {
            return Schedule(() =>
            {
                this.State = null;
            });
        }
    }
}
