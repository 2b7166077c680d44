using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Autodesk.Revit.DB;
using Flex.Revit.Addin.ViewModels;

namespace Flex.Desktop.Addin.ViewModels
{
    /// <summary>
    /// The document's views grouped by view type. The 3D group is kept for the life of the
    /// collection, so that the list returned by ThreeDViews stays live.
    /// </summary>
    public class ViewTypeCollection : ObservableCollection<FlexViewType>
    {
        private readonly FlexViewType threeDViews = new FlexViewType(ViewType.ThreeD.ToString());

        public event Action<object, SelectionStateChangedEventArgs> SelectionStateChanged;

        public ViewTypeCollection()
        {
            threeDViews.Views.SelectionStateChanged += (sender, e) => SelectionStateChanged?.Invoke(this, e);
            base.InsertItem(0, threeDViews);
        }

        /// <summary>
        /// The 3D views, kept up to date as views are added and removed.
        /// </summary>
        public ViewMetaDataCollection ThreeDViews()
        {
            return threeDViews.Views;
        }

        /// <summary>
        /// Removes every view, and every group but the 3D one.
        /// </summary>
        public void ClearViews()
        {
            threeDViews.Views.Clear();
            foreach (var group in this.Where(g => g != threeDViews).ToList())
                Remove(group);
        }

        public void AddRange(IEnumerable<FlexViewMetaData> views)
        {
            foreach (var view in views)
                Add(view);
        }

        /// <summary>
        /// Adds the view to the group of its view type, creating the group when needed.
        /// </summary>
        public void Add(FlexViewMetaData view)
        {
            var group = this.FirstOrDefault(g => g.ViewTypeName == view.ViewType);
            if (group == null)
            {
                group = new FlexViewType(view.ViewType);
                group.Views.SelectionStateChanged += (sender, e) => SelectionStateChanged?.Invoke(this, e);
                Add(group);
            }
            group.Views.Add(view);
        }

        public bool Remove(ElementId id)
        {
            return this.Any(g => g.Remove(id));
        }

        /// <summary>
        /// Renames the view of the same UniqueId.
        /// </summary>
        public void Update(FlexViewMetaData updated)
        {
            foreach (var group in this)
                group.Views.Update(updated);
        }

        /// <summary>
        /// Selects the template's views and clears every other selection.
        /// </summary>
        public void SetSelection(FlexTemplateSettings template)
        {
            var ids = new HashSet<string>(template.ViewUniqueIds);
            foreach (var group in this)
                group.SetSelection(ids);
        }

        public IEnumerable<FlexViewMetaData> SelectedViews()
        {
            return this.SelectMany(g => g.Views).Where(v => v.IsSelected).ToList();
        }
    }
}
