/*
 * Converts measurement values between units. The two collection overloads copy each point through
 * the factory, convert only its value with the float Convert, and keep times and the other point
 * fields. The float Convert knows only the kilometer and mile pair, in both directions, and
 * returns the value unchanged for any other pair. The nested static classes are standalone
 * fixed-factor helpers; Convert uses only Kilometer.ToMile and Mile.ToKilometer.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Common.Data.Units;

public static class MeasurementUnitConverter
{
    /// <summary>
    /// Returns the same data instance when the units already match. Otherwise it builds a new data
    /// set through the factory with the same identifier and device identifiers, labelled with the
    /// target unit.
    /// </summary>
    public static IMeasurementData Convert(IMeasurementFactory factory, IMeasurementData data,
        MeasurementUnit targetUnit)
    {
        var fromUnit = data.MeasurementUnit;
        var toUnit = targetUnit;
        // None as a target means keep the source unit, so the data comes back unchanged.
        if (targetUnit == MeasurementUnit.None)
        {
            toUnit = fromUnit;
        }

        var convertData = data;
        // Equal units, including a None target, skip point copying entirely.
        if (fromUnit != toUnit)
        {
            var points = new List<MeasurementDataPoint>();
            foreach (var point in data)
            {
                // Each point keeps its time and IsReal flag; only the value is converted. Example:
                // 10 km/h to MilesPerHour becomes 6.213712.
                points.Add(factory.CreateDataPoint(point.Time, Convert(fromUnit, toUnit, point.Value),
                    point.IsReal));
            }

            convertData = factory.Create(data.MeasurementIdentifier, toUnit, points, data.DeviceIdentifiers);
        }

        return convertData;
    }

    public static class Kilometer
    {
        public static float ToMile(float kilometers)
        {
            // The same factor serves distance and speed: 5 km gives 3.106856 miles.
            return kilometers * 0.6213712f;
        }

        public static float PerHourToMetersPerSecond(float kilometerPerHour)
        {
            // 0.277778 approximates 1/3.6, so 36 km/h gives about 10.000008 m/s rather than
            // exactly 10.
            return kilometerPerHour * 0.277778f;
        }
    }

    public static class Meter
    {
        public static float ToKilometers(float meters)
        {
            return meters / 1000;
        }

        public static float ToMillimeters(float meters)
        {
            return meters * 1000;
        }

        public static float PerSecondToKilometersPerHour(float metersPerSecond)
        {
            return metersPerSecond * 3.6f;
        }

        public static double PerSecondToKilometersPerHour(double metersPerSecond)
        {
            return metersPerSecond * 3.6;
        }
    }

    public static class Centimeter
    {
        public static float ToMeters(float centimeters)
        {
            return centimeters / 100;
        }
    }

    public static class Millimeter
    {
        public static float ToMeters(float millimeters)
        {
            return millimeters / 1000;
        }
    }

    public static class Inch
    {
        public static float ToCentimeters(float inchs)
        {
            return inchs * 2.54f;
        }
    }

    public static class Mile
    {
        public static float ToKilometer(float miles)
        {
            return miles * 1.609344f;
        }

        public static double ToKilometer(double miles)
        {
            return miles * 1.609344d;
        }

        public static float ToMeters(float miles)
        {
            return miles * 1609.344f;
        }

        public static double ToMeters(double miles)
        {
            return miles * 1609.344d;
        }
    }

    public static class Pound
    {
        public static float ToKilograms(float pounds)
        {
            return pounds * 0.4535924f;
        }

        public static double ToKilograms(double pounds)
        {
            return pounds * 0.4535924;
        }
    }

    public static class Kilogram
    {
        public static float ToPounds(float kilograms)
        {
            return kilograms * 2.204623f;
        }

        public static double ToPounds(double kilograms)
        {
            return kilograms * 2.204623d;
        }
    }

    public static class Litre
    {
        public static float ToMillilitre(float litres)
        {
            return litres * 1000.0f;
        }
    }

    public static class Millilitre
    {
        public static float ToLitre(float millilitres)
        {
            return millilitres * 0.001f;
        }

        public static double ToLitre(double millilitres)
        {
            return millilitres * 0.001d;
        }
    }

    public static class Fahrenheit
    {
        public static float ToDegressCelsius(float fa)
        {
            // Computed in double before the cast back to float. Example: 212 °F gives (212 - 32) ×
            // 5/9 = 100.
            return (float)((fa - 32d) * (5.0d / 9.0d));
        }
    }

    /// <summary>
    /// Handles only distance and speed between metric and imperial units. Distance and speed share
    /// a factor, so either kilometer unit may convert to either mile unit.
    /// </summary>
    public static float Convert(MeasurementUnit from, MeasurementUnit to, float value)
    {
        if (from == to)
        {
            return value;
        }

        // None on either side has no scale, so the value is passed through as it is.
        if (from == MeasurementUnit.None || to == MeasurementUnit.None)
        {
            return value;
        }

        switch (from)
        {
            case MeasurementUnit.Kilometers:
            case MeasurementUnit.KilometersPerHour:
            {
                if (to == MeasurementUnit.Miles || to == MeasurementUnit.MilesPerHour)
                {
                    return Kilometer.ToMile(value);
                }

                // Unsupported targets return the value unchanged through InvalidConvert.
                return InvalidConvert(value);
            }

            case MeasurementUnit.Miles:
            case MeasurementUnit.MilesPerHour:
            {
                if (to == MeasurementUnit.Kilometers ||
                    to == MeasurementUnit.KilometersPerHour)
                {
                    return Mile.ToKilometer(value);
                }

                return InvalidConvert(value);
            }

            default:
            {
                // Every other source unit also returns the value unchanged.
                return InvalidConvert(value);
            }
        }
    }

    /// <summary>
    /// Converts each protocol point's value and copies the phase, step, duration, time and incline
    /// fields as they are; InclineValue is not converted.
    /// </summary>
    public static IEnumerable<IProtocolDataPoint> Convert(IMeasurementFactory factory,
        IEnumerable<IProtocolDataPoint> data, MeasurementUnit convertFrom,
        MeasurementUnit convertTo)
    {
        // None as a target means keep the source unit, so the input enumerable is returned as
        // it is.
        if (convertTo == MeasurementUnit.None)
        {
            convertTo = convertFrom;
        }

        var convertData = data;
        if (convertFrom != convertTo)
        {
            var points = new List<IProtocolDataPoint>();
            foreach (var point in data)
            {
                points.Add(factory.CreateProtocolDataPoint(point.PhaseId,
                    point.PhaseType, point.StepType,
                    point.ExpectedDuration, point.StepNumber,
                    point.Time,
                    Convert(convertFrom, convertTo, point.Value),
                    point.InclineValue));
            }

            // The result becomes a fully built list, while matching units hand back the caller's
            // original enumerable, which may be lazy.
            convertData = points;
        }

        return convertData;
    }

    /// <summary>
    /// Pass-through for unit pairs that have no conversion.
    /// </summary>
    private static float InvalidConvert(float value)
    {
        return value;
    }
}
