/*
 * Appending with false keeps a single row. VO2 is overwritten by 42 and HR becomes a new column,
 * so the CSV holds one record.
 */
using System;
using System.IO;
using System.Text;
using CYMENIA.Common.Reporting.TableEncoding;
using CYMENIA.Common.Tables;
using Xunit;

namespace CYMENIA.Tests.Common
{
    public class TableTests
    {
        [Fact]
        public void SummaryValuesAppendedToTheLastRowEncodeAsOneCsvRecord()
        {
            var table = TableFactory.CreateSingleRowTable("Summary", new[] { Tuple.Create("name", (object)"Run, easy"), Tuple.Create("VO2", (object)41.23456) });
            TableFactory.AppendRowToTable(table, false, new[] { Tuple.Create("HR", (object)150), Tuple.Create("VO2", (object)42.0) });

            var stream = new MemoryStream();
            new CommaSeparatedTableEncoder().Encode(table, stream);

            Assert.Single(table.Rows);
            // The "name" key heads its column as Name, 42.0 prints as 42, and the value containing
            // a comma is quoted.
            Assert.Equal("Name,VO2,HR" + Environment.NewLine + "\"Run, easy\",42,150", Encoding.UTF8.GetString(stream.ToArray()));
        }
    }
}
