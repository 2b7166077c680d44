/*
 * Observable list of view metadata that keeps at most one item per UniqueId and keeps
 * CountSelected equal to the number of selected members. Insert, replace and remove keep the id
 * set in step with the items. OnCollectionChanged moves each item's SelectionStateChanged
 * subscription and adjusts the count as items join or leave, and ClearItems handles resets.
 * Selection changes on single items update the count and are forwarded through the collection's
 * own SelectionStateChanged event.
 */
using Autodesk.Revit.DB;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Collections.Specialized;
using System.Collections.ObjectModel;
namespace Flex.Desktop.Addin.ViewModels
{
    public class ViewMetaDataCollection : ObservableCollection<FlexViewMetaData>
    {
        public event Action<object, SelectionStateChangedEventArgs> SelectionStateChanged;

        protected virtual void OnSelectionStateChanged(SelectionStateChangedEventArgs e)
        {
            SelectionStateChanged?.Invoke(this, e);
        }

        private void ItemStateChanged(object sender, SelectionStateChangedEventArgs e)
        {
            // Events whose state did not change are ignored. For example, a change from false to
            // true adds 1 to the count and is forwarded.
            if (e.CountIncrement != 0)
            {
                CountSelected += e.CountIncrement;
                OnSelectionStateChanged(e);
            }
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Item subscriptions and the count follow membership, so removed or replaced items no
            // longer change the count.
            if (e.Action == NotifyCollectionChangedAction.Remove ||
                e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (FlexViewMetaData item in e.OldItems)
                {
                    item.SelectionStateChanged -= ItemStateChanged;
                    if (item.IsSelected)
                        CountSelected--;
                }
            }
            if (e.Action == NotifyCollectionChangedAction.Add ||
                e.Action == NotifyCollectionChangedAction.Replace)
            {
                foreach (FlexViewMetaData item in e.NewItems)
                {
                    item.SelectionStateChanged += ItemStateChanged;
                    if (item.IsSelected)
                        CountSelected++;
                }
            }
            // The base call comes after the count is adjusted, so CollectionChanged listeners
            // already see the new CountSelected.
            base.OnCollectionChanged(e);
        }

        HashSet<string> metaDataIds = new HashSet<string>();
        protected override void InsertItem(int index, FlexViewMetaData item)
        {
            //We need to check for duplicates on unique Ids rather than the item because selection can mutate the key
            if (metaDataIds.Add(item.UniqueId))
            {
                // A duplicate never reaches the base call, so no CollectionChanged is raised for
                // it and the count is unchanged.
                base.InsertItem(index, item);
            }
        }

        /// <summary>
        /// Copies only ViewName, and only onto the first item with the same UniqueId; an unknown id
        /// changes nothing.
        /// </summary>
        internal void Update(FlexViewMetaData updated)
        {
            foreach (var item in Items)
            {
                if (item.UniqueId == updated.UniqueId)
                {
                    item.ViewName = updated.ViewName;
                    return;
                }
            }
        }

        protected override void RemoveItem(int index)
        {
            var item = this[index];
            metaDataIds.Remove(item.UniqueId);
            base.RemoveItem(index);
        }

        protected override void SetItem(int index, FlexViewMetaData item)
        {
            // As in InsertItem, an item whose UniqueId another item holds is dropped silently.
            metaDataIds.Remove(this[index].UniqueId);
            // The old id is released first, so replacing an item with one that has the same
            // UniqueId succeeds. If the replacement fails, the old id is put back.
            if (metaDataIds.Add(item.UniqueId))
            {
                base.SetItem(index, item);
            }
            else
            {
                metaDataIds.Add(this[index].UniqueId);
            }
        }

        protected override void ClearItems()
        {
            // A reset names no old items, so the subscriptions and the count are dropped here.
            foreach (var item in Items)
            {
                item.SelectionStateChanged -= ItemStateChanged;
            }
            CountSelected = 0;
            base.ClearItems();
            // The id set is emptied after the base clear, so any id can be added again afterwards.
            metaDataIds.Clear();
        }

        int selectedCount;
        public int CountSelected
        {
            get
            {
                return selectedCount;
            }

            set
            {
                if (selectedCount != value)
                {
                    selectedCount = value;
                    OnPropertyChanged(new PropertyChangedEventArgs("CountSelected"));
                }
            }
        }

        internal void SetSelection(ISet<string> ids)
        {
            foreach (var item in Items)
            {
                // InitSelected is applied to every item.
                item.InitSelected(ids.Contains(item.UniqueId));
            }
            // The count is then recomputed from scratch rather than from events, so it is correct
            // whether or not InitSelected raises SelectionStateChanged.
            CountSelected = Items.Count(i => i.IsSelected);
        }

        internal bool Remove(ElementId delElemId)
        {
            // Iterates a copy because removing an item changes the collection. It removes the
            // first item with that ElementId and returns true, or returns false when none matches.
            foreach (var item in Items.ToList())
            {
                if (item.ElementId == delElemId)
                {
                    if(Remove(item))
                        return true;
                }
            }
            return false;
        }
    }
}
