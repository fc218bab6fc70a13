/*
 * Reads and writes printer errors and ORC strings through a persistence session registered as
 * "ErrorLibrary". Persisted errors are loaded into State at prepare time. PersistErrors rewrites
 * the stored list from State's current errors, and the same numeric attributes are used on both
 * paths for type, code, message and MRI. Dispose unregisters the session, so no other call may
 * follow it.
 */
using System.Collections.Generic;

using Ixvera.ctlrsvc.Persist.Types;
using Ixvera.IFace.Persisti;
using Ixvera.Proglibs.Dus;

namespace Ixvera.Dvcprx.Dmms.PrinterError
{
    public class PersistClient
    {
        private State mState;
        private IPersist mServer;
        private IServerSession mServerSession;

        internal List<string> Orcs;

        internal PersistClient(State state)
        {
            mState = state;
            mServer = TestShims.Instance.ConnectPersist();
            mServerSession = mServer.RegisterClient("ErrorLibrary");
            Orcs = new List<string>();
        }

        /// <summary>
        /// After this the session is null, so any later read or persist call would fail on it.
        /// </summary>
        public void Dispose()
        {
            mServerSession.UnregisterClient();
            mServerSession = null;
            mServer = null;
        }

        internal void ReadPersistedErrors()
        {
            Dus.Trace();
            bool success = false;
            IResource errors = mServerSession.GetResourceByPath("RES_PRINT_ENGINE/RES_LIST_ERROR_INFORMATION", out success);
            Dus.Assert(success, "Could not find RES_LIST_ERROR_INFORMATION");
            // Each child resource becomes one error with true as the last flag. Its type goes
            // through the persistence-to-Dmmi table, so an unmapped stored type throws.
            errors.GetAllChildResources().ForEach(e =>
            {
                mState.AddError(
                    Convert.RemErrorTypeEnum_To_DmmiErrorType[(RemErrorTypeEnum)e.GetIntAttribute(212)],
                    e.GetStringAttribute(133),
                    e.GetStringAttribute(238),
                    e.GetStringAttribute(438),
                    true);
            });
        }

        /// <summary>
        /// Replaces the stored list wholesale and does not append to it.
        /// </summary>
        internal void PersistErrors()
        {
            bool success = false;
            IResource errors = mServerSession.GetResourceByPath("RES_PRINT_ENGINE/RES_LIST_ERROR_INFORMATION", out success);
            Dus.Assert(success, "Could not find RES_LIST_ERROR_INFORMATION");
            // Clearing first keeps errors that are no longer in State from staying stored.
            errors.RemoveAllChildResources();
            mState.InnerData.Errors.ForEach(e => {
                // Only FAULT and ALERT errors are written; WARNING, INFO and HEALTH errors are not
                // kept across a restart.
                if (e.Type == Ixvera.IFace.Dmmi.ErrorType.FAULT ||
                    e.Type == Ixvera.IFace.Dmmi.ErrorType.ALERT)
                {
                    ResourceProperties properties = new ResourceProperties();
                    properties.Backup = BackupType.RES_DIRTY_BACKUP_GRAYCODE_SECTION;

                    IResource error = mServerSession.CreateResource(61, properties, out success);
                    Dus.Trace(e.ToString());
                    error.SetIntAttribute(212, (int)Convert.DmmiErrorType_To_RemErrorTypeEnum[e.Type]);
                    error.SetStringAttribute(133, e.Code);
                    error.SetStringAttribute(238, e.Message);
                    error.SetStringAttribute(438, e.Mri);

                    errors.AddChildResource(error);
                }
            });
        }

        /// <summary>
        /// Appends to Orcs without clearing it first, so calling this twice would duplicate
        /// entries.
        /// </summary>
        internal void ReadOrcs()
        {
            Dus.Trace();
            bool success = false;
            IResource orcs = mServerSession.GetResourceByPath("RES_DVCPRX_SETTINGS/RES_LIST_ORCS", out success);
            Dus.Assert(success, "Could not find RES_LIST_ORCS");
            orcs.GetAllChildResources().ForEach(res_value =>
            {
                string orc = res_value.GetStringAttribute(133);
                Dus.Trace(orc.ToString());
                Orcs.Add(orc);
            });
        }
    }
}
