/*
 * A typed entry on a plan, holding an object value with its runtime Type, read with a default
 * fallback, set generically and copyable.
 */
using System;

namespace CYMENIA.Common.Data.Protocols {
    public interface IProtocolMetaField {
        ProtocolMetaFieldType Type { get; }
        object Value { get; }
        Type ValueType { get; }
        T GetValueOrDefault<T>(T defaultValue);
        void SetValue<T>(T value);
        IProtocolMetaField CreateCopy();
    }
}
