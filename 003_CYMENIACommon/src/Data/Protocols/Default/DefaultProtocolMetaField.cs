/*
 * Holds one typed metadata value of a protocol plan, tagged with its field type. The constructor
 * takes the value type from the field type when none is given. It runs the incoming value through
 * DeserializedValueType, so strings or enum names read from plans become the typed value. Generic
 * reads and writes succeed only when the requested type equals ValueType exactly. On a mismatch an
 * error is logged, and the read returns the caller's default or the write is dropped. Equality
 * compares field type, value type and value, with tolerance for float and double.
 */
using System;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.Protocols.Default
{
    public class DefaultProtocolMetaField : IProtocolMetaField, IEquatable<DefaultProtocolMetaField>
    {
        private ProtocolMetaFieldType _type;
        private object _value;
        private Type _valueType;

        public DefaultProtocolMetaField(ProtocolMetaFieldType type, object value, Type valueType = null)
        {
            _type = type;
            _valueType = valueType;

            if (_valueType == null)
            {
                _valueType = type.GetValueType();
            }

            // Conversion follows the field type's own GetValueType, not a valueType passed in, so
            // the stored value is always shaped by the field type.
            _value = type.DeserializedValueType(value) ?? null;
        }

        public ProtocolMetaFieldType Type
        {
            get { return _type; }
        }

        public Type ValueType
        {
            get { return _valueType; }
        }

        public object Value
        {
            get { return _value; }
        }

        /// <summary>
        /// No conversion or base-type match happens here, so asking a float field for a double logs
        /// an error and returns defaultValue. The cast still throws if the stored value is not of
        /// ValueType, for example after DeserializedValueType failed and kept the raw value. That
        /// exception is caught and logged, and defaultValue is returned.
        /// </summary>
        public T GetValueOrDefault<T>(T defaultValue)
        {
            try
            {
                if (ValueType == typeof(T))
                {
                    return (T)_value;
                }

                Log.Error($"failed to get protocol meta field {Type} {ValueType}, as type {typeof(T)}");
            }
            catch (Exception e)
            {
                Log.Error($"failed to get protocol meta field {Type} {ValueType}, as type {typeof(T)}, " + e.Message);
            }

            return defaultValue;
        }

        public object GetValue()
        {
            return _value;
        }

        /// <summary>
        /// Stores only when T equals ValueType exactly; otherwise the old value stays and an error
        /// is logged. Unlike the constructor, nothing is converted here.
        /// </summary>
        public void SetValue<T>(T value)
        {
            try
            {
                if (ValueType == typeof(T))
                {
                    _value = value;
                }
                else
                {
                    Log.Error($"failed to set protocol meta field {Type} {ValueType} , with {typeof(T)} {value}");
                }
            }
            catch (Exception e)
            {
                Log.Error($"failed to set protocol meta field {Type} {ValueType} , with {typeof(T)} {value}" + e.Message);
            }
        }

        /// <summary>
        /// The new field shares the current value object rather than cloning it. That value passes
        /// again through DeserializedValueType, where an already matching type comes back
        /// unchanged.
        /// </summary>
        public IProtocolMetaField CreateCopy()
        {
            return new DefaultProtocolMetaField(_type, _value, _valueType);
        }

        public bool Equals(DefaultProtocolMetaField other)
        {
            if (other is null)
            {
                return false;
            }

            // Rejects instances of a different runtime type, so a derived field never equals a
            // base one.
            if (other.GetType() != GetType())
            {
                return false;
            }

            if (Type != other.Type || ValueType != other.ValueType)
            {
                return false;
            }

            // Float and double values compare with tolerance through MathUtil. The zero defaults
            // take effect only if a typed read fails.
            if (ValueType == typeof(float))
            {
                return MathUtil.FloatEquals(this.GetValueOrDefault(0f), other.GetValueOrDefault(0f));
            }

            if (ValueType == typeof(double))
            {
                return MathUtil.DoubleEquals(this.GetValueOrDefault(0d), other.GetValueOrDefault(0d));
            }

            return Equals(_value, other.GetValue());
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            return Equals(obj as DefaultProtocolMetaField);
        }

        public override int GetHashCode()
        {
            return HashCode.Combine(Type, GetValue());
        }
    }
}
