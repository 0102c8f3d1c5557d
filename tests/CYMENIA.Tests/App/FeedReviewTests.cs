/*
 * Checks the sessions feed and session review by running the app over sessions that
 * SessionFixtures writes into its folder. Each Run restarts the app, so every step list replays
 * the start, the location prompt, the Sessions tab and the opened session, and element numbers
 * read from one run's screens are reused in the next.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace CYMENIA.Tests.App
{
    /// <summary>The feed of recorded sessions, and reviewing, editing and deleting one.</summary>
    public class FeedReviewTests
    {
        /// <summary>The number shown in the label right after the label TITLE (a metric's value).</summary>
        static double Metric(string screen, string title)
        {
            // The value must be the label on the line right after the title label, made only of
            // digits and dots.
            var match = Regex.Match(screen, "label \"" + Regex.Escape(title) + "\"\\n\\s*\\[\\d+\\] label \"([\\d.]+)\"");
            Assert.True(match.Success, title + " is not on the screen:\n" + screen);
            // The invariant culture keeps the dot as the decimal separator on any machine.
            return double.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture);
        }

        // "answer Cancel": the location-permission prompt at start, when it shows.
        static string Feed(HostApp app) => app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1").Last();

        /// <summary>Tap on the feed row (the tappable layout just before its name label) of session NAME.</summary>
        static string Open(string feed, string name) => "tap " + (HostApp.Number(feed, "label \"" + name + "\"") - 1);

        [Fact]
        public void FeedListsSessionsNewestFirstAndReviewShowsStepTestMetrics()
        {
            using (var app = new HostApp())
            {
                SessionFixtures.Write(app.AppDir);
                var feed = Feed(app);
                var order = new[] { "group \"Tuesday, 05 March 2024\"", "label \"Step Test\"", "group \"Monday, 04 March 2024\"", "label \"Free Ride\"", "label \"Resting Test\"" }
                    .Select(x => feed.IndexOf(x)).ToArray();
                // Every marker must be found and their indices must rise, so the newer day comes
                // first with its session under it.
                Assert.True(order.All(i => i >= 0) && order.SequenceEqual(order.OrderBy(i => i)), feed);

                var review = app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1", Open(feed, "Step Test"), "wait 3").Last();

                // The generated test: 10 steps of 1 min up to 325 W, VO2 = 250 mL/min + 10.5 mL/min per W, per kg of the 159.8 lb athlete.
                Assert.Contains("== Step Test ==", review);
                Assert.Equal(325, Metric(review, "Power max"));
                // From the model above: 250 + 10.5 × 325 = 3662.5 mL/min, and 159.8 lb is about
                // 72.5 kg, giving about 50.5 mL/min per kg, inside 48 to 52.
                Assert.InRange(Metric(review, "VO2 max"), 48, 52);
                Assert.InRange(Metric(review, "HR max"), 180, 196);
                // Only the order is pinned: VT1 is at least 90 and 10 below VT2, VT2 at least 120
                // and at most HR max, Endurance between the two thresholds.
                Assert.InRange(Metric(review, "VT1"), 90, Metric(review, "VT2") - 10);
                Assert.InRange(Metric(review, "VT2"), 120, Metric(review, "HR max"));
                Assert.InRange(Metric(review, "Endurance"), Metric(review, "VT1"), Metric(review, "VT2"));
                Assert.DoesNotContain("! ", app.Errors);
            }
        }

        [Fact]
        public void ReviewEditsAreSavedAndADeletedSessionComesBackWithUndo()
        {
            using (var app = new HostApp())
            {
                SessionFixtures.Write(app.AppDir);
                var feed = Feed(app);
                var review = app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1", Open(feed, "Step Test"), "wait 3").Last();
                // 22 characters repeated 8 times gives 176, longer than the 128 that are kept.
                var name = string.Concat(Enumerable.Repeat("Ramp test on the bike ", 8));

                app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1", Open(feed, "Step Test"), "wait 3",
                    "type " + HostApp.Number(review, "entry \"Step Test\"") + " " + name,
                    "pick " + HostApp.Number(review, "picker \"Select Value\" = (none) [Running") + " Cycling",
                    "pick " + HostApp.Number(review, "picker \"Select Value\" = \"Include\"") + " Exclude",
                    "type " + HostApp.Number(review, "editor \"\"") + " Felt strong", "back", "wait 2");

                // The session name is cut to its 128 characters as it is typed.
                Assert.Equal(new[] { name.Substring(0, 128) + "|Felt strong|Cycling|1" },
                    AthleteTests.Column(app, "select Name || '|' || Notes || '|' || ActivityType || '|' || SummaryExcluded from SessionMetaDTO where Id like ?", false, "%step1"));

                // The maximal heart rate is edited and saved; reopened and left unchanged, it asks nothing.
                var maximal = "tap " + (HostApp.Number(review, "label \"Maximal Metrics\"") - 1);
                // The edit page is read once for the entry and OK numbers; the next run repeats
                // its steps before using them.
                var edit = app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1", Open(feed, "Step Test"), "wait 3", maximal, "wait 2").Last();
                var screens = app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1", Open(feed, "Step Test"), "wait 3", maximal, "wait 2",
                    "type " + HostApp.Number(edit, "entry \"190\"") + " 195", "tap " + HostApp.Number(edit, "\"OK\""), "wait 2", maximal, "wait 2", "tap 1", "wait 2");
                // screens[^3] is the edit page reopened after OK, showing the saved 195; the last
                // two screens follow tapping 1 and its wait, back on the review page with no save
                // prompt.
                Assert.Contains("entry \"195\"", screens[^3]);
                Assert.DoesNotContain("Save Changes", screens[^2] + screens[^1]);
                Assert.Contains("[ReviewSessionPage]", screens[^1]);

                screens = app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1", Open(feed, "Free Ride"), "wait 3", "tap 1", "answer Delete", "answer Delete", "wait 1");
                // The deleted session keeps its row, with Deleted set to 1.
                Assert.Equal(new[] { "1" }, AthleteTests.Column(app, "select Deleted from SessionMetaDTO where Id like ?", false, "%free1"));

                screens = app.Run("wait 3", "answer Cancel", "tab Sessions", "wait 1", "tap 1", "answer Undo Delete", "wait 2");
                // screens[5] is the screen after tapping 1 on the feed, listing the actions
                // offered.
                Assert.Contains("items: Undo Delete | Cancel", screens[5]);
                Assert.Contains("The most recent deleted session was restored", screens.Last());
                // Undo clears the same flag back to 0.
                Assert.Equal(new[] { "0" }, AthleteTests.Column(app, "select Deleted from SessionMetaDTO where Id like ?", false, "%free1"));
                Assert.DoesNotContain("! ", app.Errors);
            }
        }
    }
}
