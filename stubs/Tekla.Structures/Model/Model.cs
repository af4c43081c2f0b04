// Stand-in for the host's Model, ModelInfo, ProjectInfo, selectors, enumerators and Events (answering from model.xml).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Xml.Linq;

namespace Tekla.Structures.Model
{
    public partial class Model
    {
        private readonly ModelData mData;

        /// <summary>Connects to the model folder named by HOST_MODEL_PATH (not connected when none is set or found).</summary>
        public Model()
        {
            mData = ModelStore.Current();
        }

        public bool GetConnectionStatus()
        {
            return mData != null;
        }

        public ModelInfo GetInfo()
        {
            return new ModelInfo { ModelName = mData.Name, ModelPath = mData.Folder };
        }

        public ProjectInfo GetProjectInfo()
        {
            return new ProjectInfo(mData.ProjectInfo);
        }

        public ModelObject SelectModelObject(Identifier identifier)
        {
            ModelObject found;
            if (identifier.GUID != Guid.Empty ? mData.ByGuid.TryGetValue(identifier.GUID, out found) : mData.ById.TryGetValue(identifier.ID, out found))
                return found;
            return null;
        }

        public Identifier GetIdentifierByGUID(string guid)
        {
            var identifier = new Identifier(guid);
            ModelObject found;
            if (mData.ByGuid.TryGetValue(identifier.GUID, out found))
                identifier.ID = found.Identifier.ID;
            return identifier;
        }

        public ModelObjectSelector GetModelObjectSelector()
        {
            return new ModelObjectSelector(mData);
        }

        public WorkPlaneHandler GetWorkPlaneHandler()
        {
            return new WorkPlaneHandler();
        }
    }

    public partial class WorkPlaneHandler
    {
    }

    public class ModelInfo
    {
        public string ModelName { get; set; }
        public string ModelPath { get; set; }
    }

    public class ProjectInfo
    {
        private readonly XElement mElement;

        internal ProjectInfo(XElement element)
        {
            mElement = element;
            GUID = (string)element.Attribute("Guid") ?? "";
        }

        public string GUID { get; set; }

        public bool GetUserProperty(string name, ref string value)
        {
            XElement property = mElement.Elements("UserProperty").FirstOrDefault(p => (string)p.Attribute("Name") == name);
            if (property == null || !(ModelStore.ParseValue(property) is string))
                return false;
            value = (string)ModelStore.ParseValue(property);
            return true;
        }
    }

    public partial class ModelObjectSelector
    {
        private readonly ModelData mData;

        internal ModelObjectSelector(ModelData data)
        {
            mData = data;
        }

        /// <summary>Objects of the given types or their subclasses, in model file order.</summary>
        public ModelObjectEnumerator GetAllObjectsWithType(Type[] types)
        {
            return new ModelObjectEnumerator(mData.Objects.Where(o => types.Any(t => t.IsInstanceOfType(o))));
        }
    }

    public partial class ModelObjectEnumerator : IEnumerator, IEnumerable
    {
        private readonly List<ModelObject> mObjects;
        private int mIndex = -1;

        internal ModelObjectEnumerator(IEnumerable<ModelObject> objects)
        {
            mObjects = objects.ToList();
        }

        /// <summary>Null before the first and after the last object.</summary>
        public ModelObject Current
        {
            get { return mIndex >= 0 && mIndex < mObjects.Count ? mObjects[mIndex] : null; }
        }

        object IEnumerator.Current
        {
            get { return Current; }
        }

        public bool MoveNext()
        {
            if (mIndex < mObjects.Count)
                mIndex++;
            return mIndex < mObjects.Count;
        }

        public void Reset()
        {
            mIndex = -1;
        }

        public int GetSize()
        {
            return mObjects.Count;
        }

        public IEnumerator GetEnumerator()
        {
            return this;
        }
    }

    /// <summary>Watches the model folder's selection and raises SelectionChange on a background thread when it changes.</summary>
    public class Events
    {
        public delegate void SelectionChangeDelegate();

        public event SelectionChangeDelegate SelectionChange;

        private volatile bool mRegistered;

        public void Register()
        {
            if (mRegistered)
                return;
            mRegistered = true;
            new Thread(Watch) { IsBackground = true, Name = "Model events" }.Start();
        }

        public void UnRegister()
        {
            mRegistered = false;
        }

        private static string SelectionOf(ModelData data)
        {
            return data == null ? "" : string.Join(" ", data.Selection);
        }

        private void Watch()
        {
            string selection = SelectionOf(ModelStore.Current());
            while (mRegistered)
            {
                // Polls model.xml every 200 ms, so SelectionChange comes up to that long after a
                // change, a selection changed and changed back between two polls raises nothing,
                // and after UnRegister the thread ends only when it next wakes; in the host the
                // application raises the event itself when the selection changes, with no polling.
                Thread.Sleep(200);
                string now = SelectionOf(ModelStore.Current());
                if (now == selection)
                    continue;
                selection = now;
                var handler = SelectionChange;
                if (mRegistered && handler != null)
                    handler();
            }
        }
    }
}
