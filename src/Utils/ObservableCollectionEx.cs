using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace DentalDB.Utils
{
    /// <summary>
    /// Derived version of ObservableCollection that supports property
    /// notifications on individual list objects.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class ObservableCollectionEx<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        protected override void InsertItem(int index, T item)
        {
            base.InsertItem(index, item);

            // Subscribing after the base insert means every item in the list is hooked exactly
            // once, so a property change on any item is raised as a collection Replace.
            item.PropertyChanged += this.item_PropertyChanged;
        }

        protected override void RemoveItem(int index)
        {
            // The item is read before removal because the index no longer refers to it afterwards,
            // and it must be unhooked so it stops raising events for this collection.
            T item = this[index];
            base.RemoveItem(index);
            item.PropertyChanged -= this.item_PropertyChanged;
        }

        protected override void ClearItems()
        {
            // Clear does not go through RemoveItem, so every item is unhooked here.
            foreach (T item in this)
            {
                item.PropertyChanged -= this.item_PropertyChanged;
            }
            base.ClearItems();
        }

        protected override void SetItem(int index, T item)
        {
            T oldItem = this[index];

            // unregister from the old item
            oldItem.PropertyChanged -= this.item_PropertyChanged;
            base.SetItem(index, item);
            // The old item was unhooked first, so a replaced item no longer reports changes and
            // the new one is hooked exactly once.
            item.PropertyChanged += this.item_PropertyChanged;
        }


        private void item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A property change on an item is reported as a Replace of that item with itself, so
            // collection-bound views refresh without a real add or remove.
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(
                NotifyCollectionChangedAction.Replace, sender, sender));
        }
    }
}
