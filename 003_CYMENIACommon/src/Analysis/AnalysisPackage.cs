using System.Collections.Generic;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis
{
    /// <summary>
    /// Package that contains a collection of analysis items
    /// this is the primary container used to pass data betwee
    /// various analysis calculations.
    /// </summary>
    public class AnalysisPackage
    {
        /// <summary>
        /// Items keep the order they were added in. Duplicates are allowed.
        /// </summary>
        private List<IAnalysisItem> _items = new List<IAnalysisItem>();

        public AnalysisPackage(IMeasurementFactory factory)
        {
            this.Factory = factory;
        }

        /// <summary>
        /// Measurement unit converter used whlle performing operations on
        /// our analysis items
        /// </summary>
        public IMeasurementFactory Factory { get; }

        /// <summary>
        /// Current list of analysis items we are containing
        /// </summary>
        public IEnumerable<IAnalysisItem> Items => _items;

        /// <summary>
        /// Adds a new analysis item to the set of resulting items
        /// </summary>
        /// <param name="item"></param>
        public void Add(IAnalysisItem item)
        {
            _items.Add(item);
        }

        /// <summary>
        /// Returns the first item assignable to T, in insertion order, so a derived type also
        /// matches. If there is no match, defaultValue is returned unchanged, which may be null.
        /// </summary>
        public T FindByType<T>(T defaultValue = default)
        where T : IAnalysisItem
        {
            foreach (var item in _items)
            {
                if (item is T)
                {
                    return (T)item;
                }
            }

            return defaultValue;
        }
    }
}
