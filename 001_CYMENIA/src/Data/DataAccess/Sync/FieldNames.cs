/*
 * A set of distinct, non-empty field names, often built from comma-separated text. The string
 * overloads of Add and Remove split their input on commas and skip empty parts, so "a,,b" adds a
 * and b, and a null string adds nothing. The IEnumerable overload of Add stores each item whole,
 * without splitting. Names are compared case-sensitively, equality is set equality regardless of
 * order, and ToString joins the names with commas in the set's enumeration order.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.Data.DataAccess.Sync
{
    public class FieldNames : IEquatable<FieldNames>
    {
        private readonly HashSet<string> _set;

        public FieldNames()
        {
            _set = new HashSet<string>();
        }

        public bool IsEmpty => _set.Count == 0;

        public IEnumerable<string> Values => _set;

        public bool Contains(string value)
        {
            return _set.Contains(value);
        }

        public bool ContainsAny(IEnumerable<string> other)
        {
            foreach(var o in other)
            {
                if (_set.Contains(o))
                {
                    return true;
                }
            }
            return false;
        }

        public void Add(string value)
        {
            foreach(var fieldName in Parse(value))
            { 
                if (!string.IsNullOrEmpty(fieldName))
                { 
                    _set.Add(fieldName); 
                }
            }
        }

        public void Add(IEnumerable<string> values)
        {
            foreach (var value in values)
            {
                if (!string.IsNullOrEmpty(value))
                {
                    _set.Add(value);
                }
            }
        }

        public void Remove(string value)
        {
            foreach (var fieldName in Parse(value))
            { 
                if (!string.IsNullOrEmpty(fieldName))
                {
                    _set.Remove(fieldName);
                }
            }
        }

        public void Clear()
        {
            _set.Clear();
        }

        public string[] Parse(String value)
        {
            // Null becomes an empty string, whose split is one empty entry that callers then skip.
            // Parts are not trimmed, so "a, b" yields " b" with its leading space.
            return (value ?? "").Split(',');
        }

        public override string ToString()
        {
            return String.Join(",", _set.ToArray());
        }

        #region static

        public static FieldNames From(string value)
        {
            var parser = new FieldNames();
            parser.Add(value);
            return parser;
        }

        public static FieldNames From(IEnumerable<string> values)
        {
            var parser = new FieldNames();
            parser.Add(values);
            return parser;
        }

        #endregion

        #region Equatable

        public bool Equals(FieldNames other)
        {
            if (other == null)
            {
                return  false;
            }

            if (other.GetType() != this.GetType())
            {
                return  false;
            }

            // Order does not matter: {a,b} equals {b,a}.
            return _set.SetEquals(other._set);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (ReferenceEquals(this, obj)) 
            {
                return true;
            }
            return Equals(obj as FieldNames);
        }

        public override int GetHashCode()
        {
            // XOR of the member hashes does not depend on order, which matches the set equality
            // used by Equals; an empty set hashes to 0.
            return _set.Aggregate(0, (h, s) => h ^ s.GetHashCode());
        }
        #endregion
    }
}
