using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;

namespace CYMENIA.Util
{
    /// <summary>
    /// The app's services by type: each registered factory runs once, on the first Get, and its
    /// instance is kept. A later Register of the same type replaces the factory and the instance.
    /// </summary>
    public static class DefaultServiceLocator
    {
        private class Entry
        {
            public Func<object> Factory;
            public object Instance;
            public bool Created;
        }

        private static readonly object _lock = new object();
        private static readonly List<KeyValuePair<Type, Entry>> _entries = new List<KeyValuePair<Type, Entry>>();

        public static void Register<T>(Func<T> factory)
        {
            lock (_lock)
            {
                _entries.RemoveAll(x => x.Key == typeof(T));
                _entries.Add(new KeyValuePair<Type, Entry>(typeof(T), new Entry { Factory = () => factory() }));
            }
        }

        public static bool IsRegistered<T>()
        {
            lock (_lock)
            {
                return _entries.Any(x => x.Key == typeof(T));
            }
        }

        /// <summary>
        /// The single instance of T; default(T) when T is not registered.
        /// </summary>
        public static T Get<T>()
        {
            Entry entry;
            lock (_lock)
            {
                entry = _entries.FirstOrDefault(x => x.Key == typeof(T)).Value;
            }
            return entry == null ? default(T) : (T)Create(entry);
        }

        private static object Create(Entry entry)
        {
            // The factory may Get other services, so it runs outside the registry lock; a lock on
            // the entry keeps it to one run.
            lock (entry)
            {
                if (!entry.Created)
                {
                    entry.Instance = entry.Factory();
                    entry.Created = true;
                }
                return entry.Instance;
            }
        }

        /// <summary>
        /// Creates every registered service, in registration order, and initializes those that
        /// are IInitializable.
        /// </summary>
        public static async Task InitializeAsync()
        {
            List<Entry> entries;
            lock (_lock)
            {
                entries = _entries.Select(x => x.Value).ToList();
            }
            foreach (var entry in entries)
            {
                if (Create(entry) is IInitializable initializable)
                {
                    await initializable.InitializeAsync();
                }
            }
        }
    }
}
