/*
 * Holds a target unit for each measurement type. Add sets or replaces a type's unit, and Get
 * returns it or null when the type is unset. CreateDefault fills a table with kilometers per hour
 * for the three speed types.
 */
using System.Collections.Generic;

namespace CYMENIA.Common.Data.Units;

public class MeasurementUnitConvertTable
{
    private readonly Dictionary<MeasurementType, MeasurementUnit> _table;

    public MeasurementUnitConvertTable()
    {
        _table = new Dictionary<MeasurementType, MeasurementUnit>();
    }

    public void Add(MeasurementType type, MeasurementUnit to)
    {
        // Indexer assignment, so adding a type twice keeps the last unit instead of throwing.
        _table[type] = to;
    }

    public MeasurementUnit? Get(MeasurementType type)
    {
        if (_table.TryGetValue(type, out var found))
        {
            return found;
        }

        return null;
    }

    public static MeasurementUnitConvertTable CreateDefault()
    {
        var result = new MeasurementUnitConvertTable();

        var speed = MeasurementUnit.KilometersPerHour;
        result.Add(MeasurementType.Speed, speed);
        result.Add(MeasurementType.StepSpeedIntensity, speed);
        result.Add(MeasurementType.FutureStepSpeedIntensity, speed);

        return result;
    }
}
