/*
 * Turns a fitness machine status notification into a typed object. Parse reads the op code byte,
 * maps it to FitnessMachineStatusCode through EnumUtil.Convert, and picks a subclass that reads
 * the code's parameter from the same buffer, scaling speed and cadence to float. Codes with no
 * case of their own give a plain FitnessMachineStatusData carrying only the code. Each subclass
 * just holds its value and appends it to the base ToString text, as in "Status: TargetPowerChanged
 * Value: 200".
 */
using System;
using CYMENIA.Common.Util;
using CYMENIA.Util;
using CYMENIA.Util.IO;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

public class FitnessMachineStatusData
{
    /// <summary>
    /// The op code is read first, and the matching case then reads its parameter from the same
    /// buffer; the nameof string passed with each read names the field being read.
    /// </summary>
    public static FitnessMachineStatusData Parse(byte[] bytes)
    {
        var buffer = new BitConverterBuffer(bytes, 0, nameof(FitnessMachineStatusData));

        FitnessMachineStatusCode code = ParseCode(buffer.ToByte(0, ""));

        switch (code)
        {
            case FitnessMachineStatusCode.StopPauseByUser:
                // The parameter byte is cast directly to FitnessMachineStopPauseType.
                return new FitnessMachineStatusStopPause((FitnessMachineStopPauseType)buffer.ToByte(0, nameof(FitnessMachineStatusCode.StopPauseByUser)));
            case FitnessMachineStatusCode.TargetSpeedChanged:
                // The raw unsigned value is multiplied by 0.01; for example, 2500 becomes 25.0.
                return new FitnessMachineStatusTargetSpeed(buffer.ToUInt16(0, nameof(FitnessMachineStatusCode.TargetSpeedChanged)) * 0.01f);
            case FitnessMachineStatusCode.TargetInclineChanaged:
                // Incline and power are read as signed 16-bit values with no scaling, so negative
                // values are kept.
                return new FitnessMachineStatusTargetIncline(buffer.ToInt16(0, nameof(FitnessMachineStatusCode.TargetInclineChanaged)));
            case FitnessMachineStatusCode.TargetResistanceLevelChanged:
                // Resistance is read as a single byte and widened to the short the subclass
                // stores.
                return new FitnessMachineStatusTargetResistanceLevel(buffer.ToByte(0, nameof(FitnessMachineStatusCode.TargetResistanceLevelChanged)));
            case FitnessMachineStatusCode.TargetPowerChanged:
                return new FitnessMachineStatusTargetPower(buffer.ToInt16(0, nameof(FitnessMachineStatusCode.TargetPowerChanged)));
            case FitnessMachineStatusCode.TargetHeartRateChanged:
                return new FitnessMachineStatusTargetHeartRate(buffer.ToByte(0, nameof(FitnessMachineStatusCode.TargetHeartRateChanged)));
            case FitnessMachineStatusCode.TargetedExpendedEnergyChanged:
                return new FitnessMachineStatusTargetedExpendedEnergyChanged(buffer.ToUInt16(0, nameof(FitnessMachineStatusCode.TargetedExpendedEnergyChanged)));
            case FitnessMachineStatusCode.TargetedStepsChanged:
                return new FitnessMachineStatusTargetedSteps(buffer.ToUInt16(0, nameof(FitnessMachineStatusCode.TargetedStepsChanged)));
            case FitnessMachineStatusCode.TargetedStridesChanged:
                return new FitnessMachineStatusTargetedStrides(buffer.ToUInt16(0, nameof(FitnessMachineStatusCode.TargetedStridesChanged)));
            case FitnessMachineStatusCode.WheelCircumferenceChanged:
                return new FitnessMachineStatusWheelCircumference(buffer.ToUInt16(0, nameof(FitnessMachineStatusCode.WheelCircumferenceChanged)));
            case FitnessMachineStatusCode.TargetedCadenceChanged:
                // The raw unsigned value is multiplied by 0.05; for example, 1800 becomes 90.0.
                return new FitnessMachineStatusTargetedCadence(buffer.ToUInt16(0, nameof(FitnessMachineStatusCode.TargetedCadenceChanged)) * 0.05f);
            case FitnessMachineStatusCode.SpinDownStatus:
                // Spin-down status goes through EnumUtil.Convert with the enum default as the
                // fallback argument, the same way as the op code.
                return new FitnessMachineStatusSpinDown(EnumUtil.Convert((int)buffer.ToByte(0, nameof(FitnessMachineStatusCode.SpinDownStatus)), default(FitnessMachineSpinDownStatus)));
            default:
                // Every other code yields the base type with just the code, and nothing more is
                // read.
                return new FitnessMachineStatusData(code);
        }
    }

    /// <summary>
    /// Protected, so instances come only from Parse or from subclasses, which each pass their fixed
    /// code.
    /// </summary>
    protected FitnessMachineStatusData(FitnessMachineStatusCode code)
    {
        StatusCode = code;
    }

    /// <summary>
    /// Maps the raw byte with EnumUtil.Convert, passing default(FitnessMachineStatusCode) as the
    /// fallback argument.
    /// </summary>
    private static FitnessMachineStatusCode ParseCode(byte value)
    {
        return EnumUtil.Convert((int)value, default(FitnessMachineStatusCode));
    }

    public FitnessMachineStatusCode StatusCode { get; private set; }

    public override string ToString()
    {
        return $"Status: {StatusCode}";
    }
}

/// <summary>
/// Cadence arrives already scaled by Parse, unlike the integer subclasses, which keep raw values.
/// </summary>
public class FitnessMachineStatusTargetedCadence : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetedCadence(float cadence)
        : base(FitnessMachineStatusCode.TargetedCadenceChanged)
    {
        Cadence = cadence;
    }

    public float Cadence { get; }

    public override string ToString()
    {
        return base.ToString() +  $" Value: {Cadence}";
    }
}

public class FitnessMachineStatusWheelCircumference : FitnessMachineStatusData
{
    public FitnessMachineStatusWheelCircumference(ushort circumference)
        : base(FitnessMachineStatusCode.WheelCircumferenceChanged)
    {
        Circumference = circumference;
    }

    public ushort Circumference { get; }

    public override string ToString()
    {
        return base.ToString() +  $" Value: {Circumference}";
    }
}

public class FitnessMachineStatusTargetedStrides : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetedStrides(ushort strides)
        : base(FitnessMachineStatusCode.TargetedStridesChanged)
    {
        Strides = strides;
    }

    public ushort Strides { get; }

    public override string ToString()
    {
        return base.ToString() +  $" Value: {Strides}";
    }
}

public class FitnessMachineStatusTargetedSteps : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetedSteps(ushort steps)
        : base(FitnessMachineStatusCode.TargetedStepsChanged)
    {
        Steps = steps;
    }

    public ushort Steps { get; }

    public override string ToString()
    {
        return base.ToString() + $" Value: {Steps}";
    }
}

public class FitnessMachineStatusTargetedExpendedEnergyChanged : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetedExpendedEnergyChanged(ushort energy)
        : base(FitnessMachineStatusCode.TargetedExpendedEnergyChanged)
    {
        Energy = energy;
    }

    public ushort Energy { get; }

    public override string ToString()
    {
        return base.ToString() +  $" Value: {Energy}";
    }
}

public class FitnessMachineStatusTargetHeartRate : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetHeartRate(byte heartRate)
        : base(FitnessMachineStatusCode.TargetHeartRateChanged)
    {
        HeartRate = heartRate;
    }

    public byte HeartRate { get; }

    public override string ToString()
    {
        return base.ToString() +  $" Value: {HeartRate}";
    }
}

/// <summary>
/// The handler copies Power into its TargetPower value.
/// </summary>
public class FitnessMachineStatusTargetPower : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetPower(short power)
        :

        base(FitnessMachineStatusCode.TargetPowerChanged)
    {
        Power = power;
    }

    public short Power { get; }

    public override string ToString()
    {
        return base.ToString() +  $" Value: {Power}";
    }
}

/// <summary>
/// The value comes from a single byte in Parse even though it is stored as a short.
/// </summary>
public class FitnessMachineStatusTargetResistanceLevel : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetResistanceLevel(short resitance)
        :

        base(FitnessMachineStatusCode.TargetResistanceLevelChanged)
    {
        Resitance = resitance;
    }

    public short Resitance { get; }

    public override string ToString()
    {
        return base.ToString() + $" Value: {Resitance}";
    }
}

public class FitnessMachineStatusTargetIncline : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetIncline(short incline)
        : base(FitnessMachineStatusCode.TargetInclineChanaged)
    {
        Incline = incline;
    }

    public short Incline { get; }

    public override string ToString()
    {
        return base.ToString() +  $" Value: {Incline}";
    }
}

/// <summary>
/// Speed is the scaled value from Parse; the handler copies it into TargetSpeed.
/// </summary>
public class FitnessMachineStatusTargetSpeed : FitnessMachineStatusData
{
    public FitnessMachineStatusTargetSpeed(float speed)
        : base(FitnessMachineStatusCode.TargetSpeedChanged)
    {
        Speed = speed;
    }

    public float Speed { get; }

    public override string ToString()
    {
        return base.ToString() + $" Value: {Speed}";
    }
}
