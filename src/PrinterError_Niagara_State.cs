/*
 * Keeps the printer-error module's state: the current error list, error locations, internal
 * triggers and pending error-action monitors, all held in an Inner object created through the
 * active object. Mutating methods assert they run on the active object's schedule, update Inner,
 * and then persist or notify as needed. Registered IErrorClient instances hear nothing until
 * Prepared is true. Error actions other than internal-trigger changes go to CeiAdapterClient under
 * a fresh id and finish later in RemoveAction, or fail together when the connection drops.
 * TestShims wraps platform connect and register calls in overridable methods.
 */
using System;
using System.Collections.Generic;
using Ixvera.Proglibs.Dus;
using Ixvera.IFace.Dmmi;
using Ixvera.IFace.AO;
using KeyValuePair = Ixvera.IFace.Dmmi.KeyValuePair;

namespace Ixvera.Dvcprx.Dmms.PrinterError {

internal class State {

	internal State(IActiveObject activeObject) {
		mActiveObject = activeObject;
		// InnerData reads mInner.Value on each access instead of caching the Inner object.
		mInner = mActiveObject.CreateInner(new Inner());
	}

	IActiveObject mActiveObject;
	internal Inner InnerData { get { return mInner.Value; } }
	Inner<Inner> mInner;

	/// <summary>
	/// These clients are set from outside this class; only PersistClient is null-checked before
	/// use.
	/// </summary>
	internal CeiAdapterClient CeiAdapterClient;
	internal EiiClient EiiClient;
	internal PersistClient PersistClient;
	internal SsmClient SsmClient;

	internal class Inner {
		/// <summary>
		/// Prepared gates every client notification, and Connected decides whether non-trigger
		/// actions are forwarded or failed at once.
		/// </summary>
		internal Boolean Prepared = false;
		internal Boolean Connected = false;

		bool mHideEngineErrors;
		internal bool HideEngineErrors {
			get { return mHideEngineErrors; }
			// Each assignment is traced before it is stored.
			set {
				Dus.Trace2(value.ToString());
				mHideEngineErrors = value;
			}
		}
		internal List<IErrorClient> Clients = new List<IErrorClient>();
		internal List<Error> Errors = new List<Error>();
		/// <summary>
		/// Locations come from SetErrorLocations and Triggers from internal-trigger actions;
		/// clients always receive both combined.
		/// </summary>
		internal List<Int32> Locations = new List<Int32>();
		internal List<Int32> Triggers = new List<Int32>();

		/// <summary>
		/// Not reset on disconnect, so ids handed out by AddAction keep rising across reconnects.
		/// </summary>
		internal int NextErrorActionId = 1;
		internal Dictionary<int, IErrorActionMonitor> ErrorActionMonitors = new Dictionary<int, IErrorActionMonitor>();
	}


	// Changes state

	internal void ConnectionStateChanged(Boolean connected) {
		Dus.Trace2(connected.ToString());
		Dus.Assert(mActiveObject.IsScheduled);
		InnerData.Connected = connected;
		// On disconnect, every pending monitor fails with empty data, and the table is cleared
		// after the loop so it is not modified while being enumerated. Locations then move to
		// EiiClient: with Locations [3,5] and Triggers [9], EiiClient gets [3,5] and clients are
		// told [9].
		if (!connected) {
			foreach (var ea in InnerData.ErrorActionMonitors) {
				ea.Value.Ready(false, new List<KeyValuePair>());
			}
			InnerData.ErrorActionMonitors.Clear();
			EiiClient.Locations.Clear();
			InnerData.Locations.ForEach(l => EiiClient.Locations.Add(l));
			InnerData.Locations.Clear();
			Notify_TriggersChanged();
		}
	}

	internal void AddError(ErrorType type, string code, string description, String mri, Boolean initial = false) {
		Error error = new Error();
		error.Type = type;
		error.Code = code;
		error.HintMessage = ErrorHint.None;
		// Unlisted descriptions keep ErrorHint.None; the two sheet-size-too-small descriptions
		// share one hint.
		switch (description) {
		case "PIMtray1IncorrectSheetlength": error.HintMessage = ErrorHint.SheetLengthTray1; break;
		case "PIMtray2IncorrectSheetlength": error.HintMessage = ErrorHint.SheetLengthTray2; break;
		case "PIMtray3IncorrectSheetlength": error.HintMessage = ErrorHint.SheetLengthTray3; break;
		case "PIMtray4IncorrectSheetlength": error.HintMessage = ErrorHint.SheetLengthTray4; break;
		case "SheetLengthTooShort": error.HintMessage = ErrorHint.SheetLengthErrorBand; break;
		case "SheetWidthTooSmall": error.HintMessage = ErrorHint.SheetLengthErrorBand; break;
		}
		error.Message = description;
		error.Mri = mri;
		// An EngineChecksum whose code appears in PersistClient.Orcs is stored as
		// ApplicationChecksum; PersistClient is only dereferenced in that case.
		if (type == ErrorType.EngineChecksum && PersistClient.Orcs.Exists(orc => orc == error.Code)) {
			error.Type = ErrorType.ApplicationChecksum;
		}
		AddError(error, initial);
	}

	internal void AddError(Error error, Boolean initial = false) {
		Dus.Assert(error != null, "error not initialized");
		Dus.Assert(mActiveObject.IsScheduled);
		Dus.Trace2(error.ToString());
		// Matching is by code alone, so an error with an existing code replaces the old one of any
		// type and moves to the end.
		InnerData.Errors.RemoveAll(e => e.Code == error.Code);
		InnerData.Errors.Add(error);
		// During initial loading the error is only stored: nothing is persisted and no client is
		// notified. Between Stop and Disconnect there is no persist client, so nothing is persisted.
		if (!initial) {
			PersistClient?.PersistErrors();
			Notify_ErrorListChanged();
		}
	}

	internal void RemoveError(ErrorType type, string code = null) {
		Dus.Trace2(string.Format("{0} {1}", type, code));
		Dus.Assert(mActiveObject.IsScheduled);
		// A null code removes every error of the type; persisting and notifying happen even when
		// nothing matched.
		InnerData.Errors.RemoveAll(e => e.Type == type && (code == null || e.Code == code));
		PersistClient?.PersistErrors();
		Notify_ErrorListChanged();
	}

	internal void Notify_ErrorListChanged() {
		Dus.Assert(mActiveObject.IsScheduled);
		if (InnerData.Prepared) {
			foreach (var c in InnerData.Clients) {
				// Clients get the live list, not a copy.
				c.ErrorListChanged(InnerData.Errors);
			}
		}
	}

	internal void SetErrorLocations(List<Int32> locations) {
		Dus.Trace2(String.Join(",", locations.ToArray()));
		Dus.Assert(mActiveObject.IsScheduled);
		// The caller's list is kept by reference, not copied.
		InnerData.Locations = locations;
		// An empty location list clears both checksum error types, notifying only when one
		// existed; nothing is persisted here.
		if (locations.Count == 0) {
			if (InnerData.Errors.Exists(e => e.Type == ErrorType.EngineChecksum || e.Type == ErrorType.ApplicationChecksum)) {
				InnerData.Errors.RemoveAll(e => e.Type == ErrorType.EngineChecksum);
				InnerData.Errors.RemoveAll(e => e.Type == ErrorType.ApplicationChecksum);
				Notify_ErrorListChanged();
			}
		}
		Notify_TriggersChanged();
	}

	internal void Notify_TriggersChanged() {
		Dus.Assert(mActiveObject.IsScheduled);
		if (InnerData.Prepared) {
			// Built fresh on each call with locations first: [3,5] and [9] give [3,5,9],
			// duplicates kept.
			var all = new List<Int32>();
			all.AddRange(InnerData.Locations);
			all.AddRange(InnerData.Triggers);
			foreach (var c in InnerData.Clients) {
				c.ErrorLocationListChanged(all);
			}
		}
	}

	void HandleInternalTriggerChange(List<KeyValuePair> kvps, Action<Int32> processTriggerChange ) {
		foreach (var kvp in kvps) {
			// Each pair must carry the key "code" and an integer value; a value that cannot be
			// converted is fatal.
			Dus.Assert(kvp.Key == "code");
			var val = 0;
			try {
				val = System.Convert.ToInt32(kvp.Value);
			} catch (OverflowException) {
				Dus.Fatal("Too large code sent by LUI!");
			} catch (FormatException) {
				Dus.Fatal("Badly formatted integer sent by LUI!");
			}
			processTriggerChange(val);
		}
	}
	
	internal void AddAction(IErrorActionMonitor monitor, string name, List<KeyValuePair> data) {
		Dus.Trace2(name + "|" + data.ToString());
		Dus.Assert(mActiveObject.IsScheduled);
		// Names are matched case-insensitively: "AddInternalTrigger" with code 12 adds 12 to
		// Triggers, and any other name ending that way must start with "remove". These finish at
		// once with success.
		if (name.ToLower().EndsWith("internaltrigger")) {
			if (name.ToLower().StartsWith("add"))
			{
				HandleInternalTriggerChange(data,trigger => {
					Dus.Assert(!InnerData.Triggers.Contains(trigger),String.Format("Trigger already set {0}",trigger));
					InnerData.Triggers.Add(trigger);
					Dus.Assert(InnerData.Triggers.Contains(trigger));
				});
			} else {
				Dus.Assert(name.ToLower().StartsWith("remove"));
				HandleInternalTriggerChange(data,trigger => {
					Dus.Assert(InnerData.Triggers.Contains(trigger),String.Format("Trigger not set {0}",trigger));
					InnerData.Triggers.Remove(trigger);
					Dus.Assert(!InnerData.Triggers.Contains(trigger));
				});
			}
			Notify_TriggersChanged();
			monitor.Ready(true, new List<KeyValuePair>());
		} else {
			// Other actions fail immediately while disconnected; otherwise the monitor waits under
			// its id until RemoveAction or a disconnect completes it.
			if (!InnerData.Connected) {
				monitor.Ready(false, new List<KeyValuePair>());
			} else {
				// Post-increment hands out the current value, so the first action gets id 1.
				var id = InnerData.NextErrorActionId++;
				InnerData.ErrorActionMonitors.Add(id, monitor);
				CeiAdapterClient.Send_ActionRequest(id, name, data);
			}
		}
	}

	internal void RemoveAction(int id, bool success, List<KeyValuePair> data) {
		Dus.Trace2(id.ToString() + "|" + success.ToString() + "|" + data.ToString());
		Dus.Assert(mActiveObject.IsScheduled);
		// The id must still be pending; its monitor is told the result, then dropped.
		Dus.Assert(InnerData.ErrorActionMonitors.ContainsKey(id));
		InnerData.ErrorActionMonitors[id].Ready(success, data);
		InnerData.ErrorActionMonitors.Remove(id);
		Dus.Assert(!InnerData.ErrorActionMonitors.ContainsKey(id));
	}

}

public class TestShims {
	/// <summary>
	/// Instance is a public static field, so it can be replaced by a subclass that overrides these
	/// methods.
	/// </summary>
	public static TestShims Instance = new TestShims();

	public virtual Ixvera.IFace.AO.IActiveObject CreateActiveObject() {
		return ActiveObjectFactory.CreateActiveObject();
	}
	public virtual Ixvera.IFace.Persisti.IPersist ConnectPersist() {
		return Ixvera.IFace.Persisti.PersistConnector.Connect();
	}
	public virtual Ixvera.IFace.Eii.IEngineInformationInterface Connect_Eii() {
		return Ixvera.IFace.Eii.EngineInformationInterfaceConnector.Connect();
	}
	public virtual Ixvera.IFace.Ssm2i.ISsmManager Connect_Ssm() {
		return Ixvera.IFace.Ssm2i.SsmManagerConnector.Connect();
	}
	public virtual Ixvera.IFace.Ceiadapterimainnode.ICeiadapterimainnode ConnectCeiadaptermainnode() {
	  return Ixvera.IFace.Ceiadapterimainnode.CeiadapterimainnodeConnector.Connect();
	}
	public virtual void Register_DmmiPlugin(Ixvera.IFace.Dmmiprintererror.IServer server) {
		Ixvera.IFace.Dmmiprintererror.ServerConnector.RegisterServer(server);
	}
	public virtual void Unregister_DmmiPlugin() {
		Ixvera.IFace.Dmmiprintererror.ServerConnector.UnregisterServer();
	}
}

} // namespace
