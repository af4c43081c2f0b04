// Stand-in for the host's Tekla.Structures.Model.UI: the user's selection (kept in model.xml) and the model views.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Tekla.Structures.Model.UI
{
    public class ModelObjectSelector
    {
        public ModelObjectEnumerator GetSelectedObjects()
        {
            ModelData data = ModelStore.Current();
            var selected = new List<ModelObject>();
            if (data != null)
                foreach (Guid guid in data.Selection)
                {
                    ModelObject found;
                    if (data.ByGuid.TryGetValue(guid, out found))
                        selected.Add(found);
                }
            return new ModelObjectEnumerator(selected);
        }

        /// <summary>Makes the given objects the selection, as a user's pick would.</summary>
        public bool Select(ArrayList objects)
        {
            string guids = string.Join(" ", objects.Cast<ModelObject>().Select(o => o.Identifier.GUID));
            // Stores the pick as the model file's single Selection element, replacing any earlier
            // one; Tekla would highlight the objects in its user interface instead.
            return ModelStore.Update(root =>
            {
                root.Elements("Selection").Remove();
                root.Add(new XElement("Selection", guids));
            });
        }
    }

    public class View
    {
        public string Name { get; set; }
    }

    public class ModelViewEnumerator
    {
        private readonly List<View> mViews;
        private int mIndex = -1;

        internal ModelViewEnumerator(List<View> views)
        {
            mViews = views;
        }

        public View Current
        {
            get { return mIndex >= 0 && mIndex < mViews.Count ? mViews[mIndex] : null; }
        }

        public bool MoveNext()
        {
            if (mIndex < mViews.Count)
                mIndex++;
            return mIndex < mViews.Count;
        }
    }

    public static class ViewHandler
    {
        /// <summary>The views the model file lists.</summary>
        public static ModelViewEnumerator GetVisibleViews()
        {
            ModelData data = ModelStore.Current();
            var views = data == null ? new List<View>() : data.Views.Select(n => new View { Name = n }).ToList();
            return new ModelViewEnumerator(views);
        }

        /// <summary>Nothing to draw in the stand-in.</summary>
        public static bool RedrawView(View view)
        {
            return true;
        }
    }
}
