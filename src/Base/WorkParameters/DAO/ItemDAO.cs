using System;
using System.Collections.Generic;
using System.Linq;

namespace DentalDB.Base.WorkParameters.DAO
{
    /// <summary>
    /// The items of one kind of a material configuration, found by short name.
    /// </summary>
    public class ItemDAO<T>
    {
        private readonly List<T> _items = new List<T>();
        private readonly Func<T, string> _shortName;

        public ItemDAO(Func<T, string> shortName)
        {
            _shortName = shortName;
        }

        public void Add(T item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// The item of that short name, or the default (null) when there is none.
        /// </summary>
        public T GetItem(string shortName)
        {
            return _items.FirstOrDefault(i => _shortName(i) == shortName);
        }

        /// <summary>
        /// All items in the configuration's order (a copy).
        /// </summary>
        public IList<T> GetItems()
        {
            return new List<T>(_items);
        }
    }
}
