/*
 * One numeric plan setting keyed by type, whose float Value can also be read as a TimeSpan.
 */
using System;

namespace CYMENIA.Common.Data.Protocols {
    public interface IProtocolSetting {
        ProtocolSettingType Type { get; }
        float Value { get; set; }
        TimeSpan ValueAsTimeSpan { get; }
        IProtocolSetting CreateCopy();
    }
}
