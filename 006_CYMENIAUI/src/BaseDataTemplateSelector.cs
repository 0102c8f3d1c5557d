/*
 * Chooses a DataTemplate for each item by its runtime type, from a map that subclasses fill
 * through Register. An exact type match wins; otherwise the first registered base class met while
 * enumerating the keys is used.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace CYMENIA.UI
{
    public class BaseDataTemplateSelector : DataTemplateSelector
    {
        readonly IDictionary<Type, DataTemplate> _typeMap = new Dictionary<Type, DataTemplate>(); 

        public BaseDataTemplateSelector()
        {
        }

        protected void Register(Type type, DataTemplate template)
        {
            // Dictionary.Add throws ArgumentException when the same type is registered twice.
            _typeMap.Add(type, template);
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            if(item != null)
            {
                var itemType = item.GetType();

                if(_typeMap.ContainsKey(itemType))
                {
                    return _typeMap[itemType];
                }
                else
                {
                    // Only base classes match here, never interfaces, because IsSubclassOf returns
                    // false for them. If several registered bases match, dictionary enumeration
                    // order decides.
                    foreach (var key in _typeMap.Keys)
                    {
                        if(itemType.IsSubclassOf(key))
                        {
                            return _typeMap[key];
                        }
                    }
                }
            }

            // Reached for a null item or for a type with no registered match.
            throw new InvalidOperationException();
        }
    }
}
