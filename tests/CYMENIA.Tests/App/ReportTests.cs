/*
 * Drives the app through its Sessions tab with scripted commands, on a fresh HostApp per test
 * after SessionFixtures has written three recorded sessions, and checks the files the report
 * actions leave behind. Element numbers of the report screens are read once into the lazy Taps
 * table and turned into tap or pick commands. Run puts the start-up commands in front of each
 * script and fails on any error line. PDFs are checked as Latin-1 text for title strings, values
 * and image sizes. The CSV and XLSX tables are checked by row count and power column, and the FIT
 * file by its CRC and the heart rates of its parsed records.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace CYMENIA.Tests.App
{
    /// <summary>Reports (PDF), data tables (CSV/XLSX), FIT file, share and e-mail.</summary>
    public class ReportTests
    {
        /// <summary>Element numbers of the report path, read once from the screens (the fixture is the same for every test).</summary>
        static readonly Lazy<Dictionary<string, string>> Taps = new Lazy<Dictionary<string, string>>(() =>
        {
            // Uses an app folder of its own, only to read screens; the numbers are then reused by
            // every test, whose app holds the same fixture.
            using (var app = new HostApp())
            {
                SessionFixtures.Write(app.AppDir);
                var taps = new Dictionary<string, string>();
                // A screen is indexed by the command that produced it: index 3 is the screen after
                // the third command, here the Sessions list after the start-up prompt is
                // cancelled.
                var feed = app.Run("wait 3", "answer Cancel", "tab Sessions")[3];
                foreach (var name in new[] { "Step Test", "Resting Test", "Free Ride" })
                    taps[name] = "tap " + HostApp.Number(feed, "label \"" + name + "\"");
                // The step test's review page gives the numbers of its View Report and Actions
                // elements.
                var review = app.Run("answer Cancel", "tab Sessions", taps["Step Test"])[3];
                taps["View Report"] = "tap " + HostApp.Number(review, "label \"View Report\"");
                taps["Actions"] = "tap " + HostApp.Number(review, "\"Actions\"");
                // Index 4, after View Report, is the share-options page with OK, the logo button
                // and both pickers.
                var options = app.Run("answer Cancel", "tab Sessions", taps["Step Test"], taps["View Report"])[4];
                taps["OK"] = "tap " + HostApp.Number(options, "\"OK\"");
                taps["Select Logo"] = "tap " + HostApp.Number(options, "button \"Select Logo\"");
                // Pickers are stored as pick commands without a value; tests append the option, as
                // in Tap("Report Style") + " Detailed".
                taps["Report Style"] = "pick " + HostApp.Number(options, "picker \"Report Style\"");
                taps["Table Format"] = "pick " + HostApp.Number(options, "picker \"Data Table Format\"");
                return taps;
            }
        });

        /// <summary>
        /// The first call triggers the one-time read; an unknown name throws KeyNotFoundException.
        /// </summary>
        static string Tap(string name) => Taps.Value[name];

        static string[] Run(HostApp app, params string[] commands)
        {
            // Every script starts with start-up wait, cancel and Sessions, so a test's own
            // commands produce the screens from index 4 on.
            var screens = app.Run(new[] { "wait 3", "answer Cancel", "tab Sessions" }.Concat(commands).ToArray());
            // Fails the test if the app's error output contains an entry marked "! ".
            Assert.DoesNotContain("! ", app.Errors);
            return screens.ToArray();
        }

        /// <summary>
        /// Searches subfolders too and sorts by full path, so indices are stable; a missing folder
        /// gives an empty array, which makes a following Single() fail instead of GetFiles
        /// throwing.
        /// </summary>
        static string[] Files(HostApp app, string folder, string pattern) =>
            Directory.Exists(Path.Combine(app.AppDir, folder)) ? Directory.GetFiles(Path.Combine(app.AppDir, folder), pattern, SearchOption.AllDirectories).OrderBy(f => f).ToArray() : new string[0];

        static string Pdf(string file)
        {
            // Latin-1 maps each byte to one character, so binary streams stay intact and PDF
            // operators and strings can be searched as text.
            var text = Encoding.Latin1.GetString(File.ReadAllBytes(file));
            // Only the header and end-of-file marker are checked, not the PDF's structure.
            Assert.StartsWith("%PDF-", text);
            Assert.Contains("%%EOF", text);
            return text;
        }

        // View Report on each kind of session: share options (a cancelled logo pick, then a picked
        // logo), the PDF the viewer shows carries the session's title, numbers and plots.
        [Fact]
        public void ViewReportMakesThePdfOfEachProtocol()
        {
            using (var app = new HostApp())
            {
                SessionFixtures.Write(app.AppDir);
                // Step test, View Report, Select Logo answered with OK while no picture exists,
                // then OK builds the report and the viewer gets time to open it.
                var screens = Run(app, Tap("Step Test"), Tap("View Report"), Tap("Select Logo"), "answer OK", Tap("OK"), "wait 2");
                // Index 7 is the screen after the answer to the logo pick: no picture was chosen
                // and the logo switch stays off.
                Assert.Contains("[media] no picture", screens[7]);
                Assert.Contains("switch off", screens[7]);
                var step = Pdf(Files(app, "viewer", "Report.pdf").Single());
                // PDF text strings are written in parentheses, so each expected value is searched
                // as "(value)".
                Assert.Contains("(Graded Exercise Test Report)", step);
                Assert.Contains("(Jason Old)", step);
                Assert.Contains("(49.3)", step);                // VO2max [mL/kg/min], as the review page shows it
                Assert.Contains("(325)", step);                 // maximal power [W]
                Assert.Contains("(108)", step);                 // heart rate at VT1 [bpm]
                // The page tree of the step-test report counts five pages.
                Assert.Contains("/Count 5", step);
                // No image of the logo's 60 x 20 size is embedded, since no logo was picked.
                Assert.DoesNotMatch(@"/Width 60\s+/Height 20", step);

                Directory.CreateDirectory(Path.Combine(app.AppDir, "Pictures"));
                // Puts the PNG where the logo picker finds it, so the next pick succeeds.
                File.WriteAllBytes(Path.Combine(app.AppDir, "Pictures", "logo.png"), Logo);
                // Two more reports in one script: the resting test with the logo picked, then back
                // to the list and the free ride without a new pick, whose report still carries the
                // logo.
                Run(app, Tap("Resting Test"), Tap("View Report"), Tap("Select Logo"), "answer OK", Tap("OK"), "wait 2",
                    "back", Tap("Free Ride"), Tap("View Report"), Tap("OK"), "wait 2");
                var reports = Files(app, "viewer", "Report.pdf");
                // With the step-test report from the first run there are three files; in path
                // order, index 1 and 2 are read as the resting and free-ride reports.
                Assert.Equal(3, reports.Length);
                var rmr = Pdf(reports[1]);
                Assert.Contains("(Metabolic Report)", rmr);
                Assert.Contains("(1735)", rmr);                 // resting energy expenditure [kcal/day], as the review page shows it
                Assert.Matches(@"/Width 60\s+/Height 20", rmr);  // the organization's logo
                var ride = Pdf(reports[2]);
                Assert.Contains("(Test Report)", ride);
                Assert.Contains("(Free Ride)", ride);
                Assert.Contains("(142)", ride);                 // maximal heart rate [bpm]
                Assert.Matches(@"/Width 60\s+/Height 20", ride);
                // plots: OxyPlot's curves as PDF paths (moveto/lineto) on the data pages
                Assert.True(Regex.Matches(ride, @" l\n").Count > 1000);
            }
        }

        // Share with the default options (CSV), then e-mail with Detailed and Excel XLSX: the
        // averaged data tables hold the session's 30 s rows.
        [Fact]
        public void SharedTablesHoldTheSessionData()
        {
            using (var app = new HostApp())
            {
                SessionFixtures.Write(app.AppDir);
                // The first share keeps the options as they open (CSV); the second, an e-mail,
                // sets the pickers to Detailed and Excel XLSX before OK.
                Run(app, Tap("Step Test"), Tap("Actions"), "answer Share Report", Tap("OK"), "wait 2",
                    Tap("Actions"), "answer Email Report", Tap("Report Style") + " Detailed", Tap("Table Format") + " Excel XLSX", Tap("OK"), "wait 2");

                // Exactly one DataAverage.csv must be in the outbox.
                var csv = File.ReadAllLines(Files(app, "outbox", "DataAverage.csv").Single());
                // The power column is found by its header name, so its position in the CSV may
                // change.
                var power = Array.IndexOf(csv[0].Split(','), "Power[W]");
                Assert.Equal(1 + 41, csv.Length);               // 0 .. 20 min in 30 s averages
                // The fixture's -4 to +4 W noise on the 325 W top step keeps the highest 30 s
                // average between 321 and 329.
                Assert.InRange(csv.Skip(1).Max(row => double.Parse(row.Split(',')[power], CultureInfo.InvariantCulture)), 321, 329);  // last step 325 W

                var xlsx = Files(app, "outbox", "*.xlsx");
                // The XLSX run writes several workbooks, the device data one among them; the
                // averaged table is then picked by name.
                Assert.Contains(xlsx, f => f.EndsWith("PeldeTixUnit-Data.xlsx"));
                using (var zip = ZipFile.OpenRead(xlsx.Single(f => f.EndsWith("DataAverage.xlsx"))))
                {
                    // An XLSX file is a zip of XML parts: the first sheet holds the cells,
                    // sharedStrings.xml the text values the cells refer to.
                    var sheet = new StreamReader(zip.GetEntry("xl/worksheets/sheet1.xml").Open()).ReadToEnd();
                    var strings = new StreamReader(zip.GetEntry("xl/sharedStrings.xml").Open()).ReadToEnd();
                    // Same 42 rows as the CSV, header plus 41 data rows.
                    Assert.Equal(1 + 41, Regex.Matches(sheet, "<row ").Count);
                    Assert.Contains("<t xml:space=\"preserve\">Power[W]</t>", strings);   // column I, as in the CSV
                    Assert.InRange(Regex.Matches(sheet, @"<c r=""I\d+"" s=""0""><v>([\d.]+)</v>").Max(m => double.Parse(m.Groups[1].Value, CultureInfo.InvariantCulture)), 321, 329);
                }
            }
        }

        // The Detailed report of a ride holds its FIT file: a record for each sample (every 3 s) with the heart rate.
        [Fact]
        public void DetailedReportHoldsTheFitFile()
        {
            using (var app = new HostApp())
            {
                SessionFixtures.Write(app.AppDir);
                // The Detailed style adds session.fit to the shared files of the free ride.
                Run(app, Tap("Free Ride"), Tap("Actions"), "answer Share Report", Tap("Report Style") + " Detailed", Tap("OK"), "wait 2");

                var heartRates = FitHeartRates(File.ReadAllBytes(Files(app, "outbox", "session.fit").Single()));
                // One sample every 3 s over 20 min, t = 0, 3, ..., 1200, gives 400 + 1 = 401
                // records.
                Assert.Equal(20 * 60 / 3 + 1, heartRates.Count);
                // The fixture's heart rate approaches 58 + 0.42 × 200 = 142 bpm at the ride's 200
                // W peak.
                Assert.Equal(142, heartRates.Max());            // as the report's HR max
            }
        }

        // E-mail: the message in the outbox has the report's subject, the session summary as body,
        // the addressee line and the report files.
        [Fact]
        public void EmailReportPutsTheMessageInTheOutbox()
        {
            using (var app = new HostApp())
            {
                SessionFixtures.Write(app.AppDir);
                // The resting test is e-mailed with the options as they open.
                var screens = Run(app, Tap("Resting Test"), Tap("Actions"), "answer Email Report", Tap("OK"), "wait 2");

                // One of the screens reports that the message went to the outbox.
                Assert.Contains(screens, s => s.Contains("[outbox] "));
                var message = File.ReadAllText(Files(app, "outbox", "message.txt").Single());
                // Attachments are looked up in the same folder as message.txt.
                var folder = Path.GetDirectoryName(Files(app, "outbox", "message.txt").Single());
                Assert.Matches(@"Subject: 04-Mar-2024 07:00 AM - Resting Test\n", message);
                // The addressee line is present but empty.
                Assert.Contains("To: \n", message);
                Assert.Contains("Workout Name: Resting Test", message);
                Assert.Contains("Athlete Name: Jason Old", message);
                // Each attachment must be both named in the message and present as a file.
                foreach (var file in new[] { "Details.txt", "DataAverage.csv", "Report.pdf" })
                {
                    Assert.Contains("Attachment: " + file, message);
                    Assert.True(File.Exists(Path.Combine(folder, file)), file);
                }
                Assert.Contains("(Metabolic Report)", Pdf(Path.Combine(folder, "Report.pdf")));
            }
        }

        /// <summary>A plain red 60 x 20 PNG.</summary>
        static readonly byte[] Logo = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAADwAAAAUCAIAAABeYcl+AAAAMUlEQVR4nO3OAQkAAAgDMKPYP42RjOGFwQKspvudOh9IB5OWlg4gLS0dQFpaOsDL9AL9mfs9D0iy9AAAAABJRU5ErkJggg==");

        /// <summary>The heart rates of a FIT file's record messages, after checking its header and CRC.</summary>
        static List<int> FitHeartRates(byte[] fit)
        {
            // Byte 0 is the header length and bytes 4 to 7 the length of the data records, so the
            // records end at header + size.
            int header = fit[0], size = BitConverter.ToInt32(fit, 4), end = header + size;
            Assert.Equal(".FIT", Encoding.ASCII.GetString(fit, 8, 4));
            // Exactly the two CRC bytes must follow the records.
            Assert.Equal(end + 2, fit.Length);
            // CRC-16 over header and records, bit by bit with the reflected polynomial 0xA001,
            // starting from 0.
            int crc = 0;
            foreach (var b in fit.Take(end))
            {
                crc ^= b;
                for (int i = 0; i < 8; i++) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xA001 : crc >> 1;
            }
            Assert.Equal(crc, BitConverter.ToUInt16(fit, end));

            // Kept per local message type: global message number, field numbers and sizes, and the
            // total size of developer fields, which are only skipped.
            var definitions = new Dictionary<int, (int Message, List<(int Field, int Size)> Fields, int DeveloperSize)>();
            var heartRates = new List<int>();
            for (int p = header; p < end;)
            {
                // Record header: bit 0x40 marks a definition, bit 0x20 developer fields, and the
                // low four bits the local type that data records refer to.
                int record = fit[p++];
                if ((record & 0x40) != 0)
                {
                    // After the header come a reserved byte, the architecture byte (0 for
                    // little-endian), the two-byte global message number in that byte order and
                    // the field count.
                    int message = fit[p + 1] == 0 ? fit[p + 2] | fit[p + 3] << 8 : fit[p + 2] << 8 | fit[p + 3], count = fit[p + 4];
                    p += 5;
                    // Each field definition is three bytes: field number, size in bytes, base
                    // type; the base type is not used here.
                    var fields = Enumerable.Range(0, count).Select(i => ((int)fit[p + 3 * i], (int)fit[p + 3 * i + 1])).ToList();
                    p += 3 * count;
                    int developerSize = 0;
                    if ((record & 0x20) != 0)
                    {
                        int developerCount = fit[p++];
                        // Of each three-byte developer field definition only the size byte is
                        // summed.
                        developerSize = Enumerable.Range(0, developerCount).Sum(i => fit[p + 3 * i + 1]);
                        p += 3 * developerCount;
                    }
                    // A new definition for the same local type replaces the earlier one.
                    definitions[record & 0x0F] = (message, fields, developerSize);
                }
                else
                {
                    // A data record follows the latest definition of its local type, field by
                    // field in defined order.
                    var definition = definitions[record & 0x0F];
                    foreach (var (field, fieldSize) in definition.Fields)
                    {
                        // Field 3 of global message 20 is taken as the heart rate of a record
                        // message, one byte.
                        if (definition.Message == 20 && field == 3) heartRates.Add(fit[p]);
                        p += fieldSize;
                    }
                    // Developer field bytes come after the defined fields and are skipped as a
                    // block.
                    p += definition.DeveloperSize;
                }
            }
            return heartRates;
        }
    }
}
