/*
 * Turns a raw measurement data set into a list of tables, each built by
 * MeasurementDataSetTableBuilder.Create. By default, non-empty series are grouped into one table
 * per device type; otherwise each non-empty series gets its own table. Empty series are skipped in
 * both modes. The start offset and the formatting flag are passed on unchanged to every table.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Tables;

namespace CYMENIA.Common.Reporting.Reports.Tables
{
    public static class RawMeasurementTableBuilder
    {
        public static IEnumerable<Table> Create(RawMeasurementDataSet rawMeasurements
            , DateTimeOffset? startTimeOffset = null, bool groupedByDeviceType = true
            , bool formatDataValues = false)
        {
            var tables = new List<Table>();

            if (groupedByDeviceType)
            {
                // Each device type maps to one list of series. A list is created the first time
                // its device type is seen, so every stored list holds at least one series.
                var dates = new Dictionary<DeviceType, List<IMeasurementData>>();

                foreach (var dataRow in rawMeasurements.DataSet)
                {
                    if (!dataRow.IsEmpty)
                    {
                        var deviceType = dataRow.MeasurementType.DeviceType();
                        if (!dates.TryGetValue(deviceType, out var dateList))
                        {
                            dateList = new List<IMeasurementData>();
                            dates[deviceType] = dateList;
                        }
                        dateList.Add(dataRow);
                    }
                }

                // Generic and Unknown series are grouped but never turned into a table, so this
                // mode drops them while the ungrouped branch keeps them. Tables come out in the
                // dictionary's enumeration order.
                foreach (var deviceType in dates.Keys)
                {
                    if (deviceType != DeviceType.Generic && deviceType != DeviceType.Unknown)
                    {
                        var rawMeasurementsForDevice = dates[deviceType];
                        if (rawMeasurementsForDevice.Count >= 1)
                        {
                            // The caption is the device type's display name with "-Data" appended.
                            var table = MeasurementDataSetTableBuilder.Create(deviceType.DisplayName() + "-Data", formatDataValues
                                , rawMeasurementsForDevice, startTimeOffset: startTimeOffset);
                            tables.Add(table);
                        }
                    }
                }
            }
            else
            {
                foreach (var dataRow in rawMeasurements.DataSet)
                {
                    if (!dataRow.IsEmpty)
                    {
                        // Each table holds one series and takes its caption from that measurement
                        // type. Two series of the same type therefore give two tables with the
                        // same caption.
                        var table = MeasurementDataSetTableBuilder.Create(dataRow.MeasurementType.DisplayName() + "-Data", formatDataValues
                            , new[] { dataRow }, startTimeOffset: startTimeOffset);
                        tables.Add(table);
                    }
                }

            }
            return tables;
        }
    }
}
