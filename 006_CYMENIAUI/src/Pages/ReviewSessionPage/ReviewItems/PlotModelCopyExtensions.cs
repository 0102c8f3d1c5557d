using System;
using System.Collections;
using System.Linq;
using System.Reflection;
using OxyPlot;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    /// <summary>
    /// A PlotModel can be shown by one plot view only, so a second view gets a copy: the model's
    /// settings and a copy of each axis, series, annotation and legend (their point lists copied
    /// item by item, the data items themselves shared).
    /// </summary>
    public static class PlotModelCopyExtensions
    {
        public static PlotModel PlotModelCopy(this PlotModel model)
        {
            var copy = new PlotModel();
            CopyProperties(model, copy);
            foreach (var axis in model.Axes)
                copy.Axes.Add(CopyElement(axis));
            foreach (var series in model.Series)
                copy.Series.Add(CopyElement(series));
            foreach (var annotation in model.Annotations)
                copy.Annotations.Add(CopyElement(annotation));
            foreach (var legend in model.Legends)
                copy.Legends.Add(CopyElement(legend));
            return copy;
        }

        private static T CopyElement<T>(T element) where T : class
        {
            var copy = (T)Activator.CreateInstance(element.GetType());
            CopyProperties(element, copy);
            var lists = element.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && !p.CanWrite && p.GetIndexParameters().Length == 0 && typeof(IList).IsAssignableFrom(p.PropertyType));
            foreach (var property in lists)
            {
                var source = (IList)property.GetValue(element);
                var target = (IList)property.GetValue(copy);
                if (source == null || target == null || target.IsReadOnly)
                    continue;
                foreach (var item in source)
                    target.Add(item);
            }
            return copy;
        }

        private static void CopyProperties(object source, object target)
        {
            foreach (var property in source.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (!property.CanRead || property.GetSetMethod() == null || property.GetIndexParameters().Length > 0)
                    continue;
                try
                {
                    property.SetValue(target, property.GetValue(source));
                }
                catch (TargetInvocationException)
                {
                    // A setter that rejects the value (e.g. one only valid while attached) keeps
                    // the new element's default.
                }
            }
        }
    }
}
