/*
 * Keeps a report's name, display name and an ordered list of report items, and finds items by
 * exact name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Reporting.Model
{
    public class Report
    {
        private List<IReportItem> _items;

        public Report(string name, string friendlyName)
        {
            Name =name;
            FriendlyName = friendlyName;
            _items = new List<IReportItem>();
        }

        public String Name { get; }

        public String FriendlyName { get; }

        public IEnumerable<IReportItem> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// Null items are dropped without error, and AddRange applies the same rule to each
        /// element.
        /// </summary>
        public void Add(IReportItem item)
        {
            if (item != null)
                _items.Add(item);
        }

        public void AddRange(IEnumerable<IReportItem> items)
        {
            foreach (var item in items)
            {
                if (item != null)
                    _items.Add(item);
            }
        }

        public IReportItem Find(string itemName)
        {
            // The first match in insertion order wins when several items share a name; null is
            // returned when none matches.
            return _items.FirstOrDefault(x => x.Name == itemName);
        }

        public T Find<T>(string itemName)
            where T : IReportItem
        {
            // Matches both name and type, so an item with the right name but another type is
            // passed over; null when none matches.
            return (T)_items.FirstOrDefault(x => x.Name == itemName && x is T);
        }
    }
}
