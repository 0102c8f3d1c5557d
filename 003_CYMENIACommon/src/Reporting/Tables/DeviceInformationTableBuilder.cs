/*
 * Builds device information tables for a measurement session. Each device gets one row holding its
 * display name and model details, the short names of the measurements that list it, and its user
 * description. Rows spill into continuation tables once a table holds the given maximum. At least
 * one table is always returned, and it is empty when the session has no devices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Util;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Reporting.Tables
{
    public class DeviceInformationTableBuilder
    {
        public static List<Table> Create(IMeasurementSession session, int maximumNumberOfRowsPerTable = Int32.MaxValue)
        {
            List<Table> tables = new List<Table>();
            Table table = new Table(new TranslatedText(TranslationID.Report_DeviceInfo_Title));
            TableColumn tableNameColumn = table.NewColumn(new TranslatedText(TranslationID.Report_DeviceInfo_Name));
            TableColumn tableValuesColumn = table.NewColumn(new TranslatedText(TranslationID.Report_DeviceInfo_Types));
            TableColumn tableSensorDescriptionColumn = table.NewColumn(new TranslatedText(TranslationID.Report_DeviceInfo_Description));

            foreach (IDeviceInfo device in session.Devices)
            {
                // A null identifier is treated as empty, so it matches only measurements that list
                // an empty identifier.
                string deviceIdentifier = device.Identifier ?? "";
                List<string> values = new List<string>();

                foreach (IMeasurementData measurement in session.Measurements)
                {
                    if (measurement.DeviceIdentifiers != null)
                    {
                        // Matching is case-insensitive and ordinal, and a measurement adds its
                        // name once however often it lists the device.
                        if (measurement.DeviceIdentifiers.Where(x => StringComparer.OrdinalIgnoreCase.Compare(deviceIdentifier, x) == 0).Any())
                        {
                            values.Add(MeasurementTypeNames.ShortDisplayName(measurement.MeasurementIdentifier));
                        }
                    }
                }

                // The limit is checked before a row is added, so a full table is closed only when
                // another device follows; with a limit of 2 and 5 devices this gives tables of 2,
                // 2 and 1 rows, the last two titled "(Continued 1)" and "(Continued 2)", each with
                // the same three columns.
                if (table.Rows.Count == maximumNumberOfRowsPerTable)
                {
                    tables.Add(table);
                    table = new Table(TranslatedText.UnTranslatedText($"(Continued {tables.Count})"));
                    tableNameColumn = table.NewColumn(new TranslatedText(TranslationID.Report_DeviceInfo_Name));
                    tableValuesColumn = table.NewColumn(new TranslatedText(TranslationID.Report_DeviceInfo_Types));
                    tableSensorDescriptionColumn = table.NewColumn(new TranslatedText(TranslationID.Report_DeviceInfo_Description));
                }
                TableRow row = table.NewRow();
                // Concatenating a null part yields empty text, so missing details leave extra
                // spaces inside the parentheses.
                string nameCellText = device.DisplayName + "   \n(" + device.ModelNumber + " " + device.SystemID + " " + device.Extra + " " + device.ManufacturerName + ")";
                string descriptionCellText = device.UserDescription ?? string.Empty;
                // Text with non-ASCII characters is transliterated to ASCII, so accented letters
                // lose their accents; pure ASCII text is left as is.
                if (AnyAscii.Transliteration.IsAscii(nameCellText) == false)
                {
                    nameCellText = AnyAscii.Transliteration.Transliterate(nameCellText);
                }
                if (AnyAscii.Transliteration.IsAscii(descriptionCellText) == false)
                {
                    descriptionCellText = AnyAscii.Transliteration.Transliterate(descriptionCellText);
                }
                row[tableNameColumn.Ordinal] = nameCellText;
                // A device that no measurement lists gets an empty cell here.
                row[tableValuesColumn.Ordinal] = String.Join(", ", values.ToArray());
                row[tableSensorDescriptionColumn.Ordinal] = descriptionCellText;
            }
            tables.Add(table);
            return tables;
        }
    }
}
