/*
 * Returns a list holding a single table, with one row per translation identifier other than None
 * giving its numeric value, its enum name and its English text.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Reporting.Tables
{
    public class TranslationTableBuilder
    {
        public static List<Table> Create()
        {
            List<Table> tables = new List<Table>();
            Table table = new Table(TranslatedText.UnTranslatedText("ReportTranslation"));
            TableColumn measurmentsColumn = table.NewColumn(TranslatedText.UnTranslatedText("-"));
            TableColumn idColumn = table.NewColumn(TranslatedText.UnTranslatedText("ID"));
            TableColumn englishColumn = table.NewColumn(TranslatedText.UnTranslatedText("EN"));

            // Each enum name is parsed back with None as the second argument, and results equal to
            // None get no row; names that share a value each produce their own row, all with the
            // same numeric value.
            foreach (String name in Enum.GetNames(typeof(TranslationID)))
            {
                TranslationID id = EnumUtil.Parse(name, TranslationID.None);
                if (id != TranslationID.None)
                {
                    TableRow row = table.NewRow();
                    row[measurmentsColumn.Ordinal] = (int)id;
                    row[idColumn.Ordinal] = name;
                    row[englishColumn.Ordinal] = TranslationManager.Translate(id, TranslationLangID.EN);
                }
            }
            tables.Add(table);
            return tables;
        }
    }
}
