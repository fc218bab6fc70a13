// Stand-in for the platform's persistence service (Ixvera.IFace.Persisti,
// Ixvera.ctlrsvc.Persist.Types): one in-memory store per process, so what is stored outlives a
// module restart. It holds the two lists the printer-error module reads; another module fills
// the ORC list, here a test or a host through the same interface.
using System.Collections.Generic;
using System.Linq;

namespace Ixvera.ctlrsvc.Persist.Types
{
    public enum BackupType { RES_DIRTY_BACKUP_GRAYCODE_SECTION }

    public enum RemErrorTypeEnum { REM_ERR_TYPE_ALERT, REM_ERR_TYPE_FAULT, REM_ERR_TYPE_HEALTH, REM_ERR_TYPE_INFO, REM_ERR_TYPE_WARNING }

    public class ResourceProperties
    {
        public BackupType Backup;
    }
}

namespace Ixvera.IFace.Persisti
{
    using Ixvera.ctlrsvc.Persist.Types;

    public interface IResource
    {
        List<IResource> GetAllChildResources();
        int GetIntAttribute(int id);
        void SetIntAttribute(int id, int value);
        string GetStringAttribute(int id);
        void SetStringAttribute(int id, string value);
        void RemoveAllChildResources();
        void AddChildResource(IResource child);
    }

    public interface IServerSession
    {
        IResource GetResourceByPath(string path, out bool success);
        IResource CreateResource(int type, ResourceProperties properties, out bool success);
        void UnregisterClient();
    }

    public interface IPersist
    {
        IServerSession RegisterClient(string name);
    }

    public static class PersistConnector
    {
        private static readonly Store sStore = new Store();

        public static IPersist Connect()
        {
            return sStore;
        }

        private class Store : IPersist, IServerSession
        {
            private readonly Dictionary<string, IResource> mResources = new Dictionary<string, IResource>
            {
                { "RES_PRINT_ENGINE/RES_LIST_ERROR_INFORMATION", new Resource() },
                { "RES_DVCPRX_SETTINGS/RES_LIST_ORCS", new Resource() },
            };

            public IServerSession RegisterClient(string name)
            {
                return this;
            }

            /// <summary>A path the store does not hold gives null and success false.</summary>
            public IResource GetResourceByPath(string path, out bool success)
            {
                success = mResources.TryGetValue(path, out IResource resource);
                return resource;
            }

            public IResource CreateResource(int type, ResourceProperties properties, out bool success)
            {
                success = true;
                return new Resource();
            }

            /// <summary>Sessions hold nothing of their own, so there is nothing to release.</summary>
            public void UnregisterClient()
            {
            }
        }

        private class Resource : IResource
        {
            private readonly List<IResource> mChildren = new List<IResource>();
            private readonly Dictionary<int, int> mInts = new Dictionary<int, int>();
            private readonly Dictionary<int, string> mStrings = new Dictionary<int, string>();

            public List<IResource> GetAllChildResources()
            {
                lock (this) return mChildren.ToList();
            }

            public int GetIntAttribute(int id)
            {
                lock (this) return mInts.GetValueOrDefault(id);
            }

            public void SetIntAttribute(int id, int value)
            {
                lock (this) mInts[id] = value;
            }

            public string GetStringAttribute(int id)
            {
                lock (this) return mStrings.GetValueOrDefault(id);
            }

            public void SetStringAttribute(int id, string value)
            {
                lock (this) mStrings[id] = value;
            }

            public void RemoveAllChildResources()
            {
                lock (this) mChildren.Clear();
            }

            public void AddChildResource(IResource child)
            {
                lock (this) mChildren.Add(child);
            }
        }
    }
}
