/*
 * Builds analytics events as flat maps of string keys to string values and passes each, with an
 * event name, to the abstract TrackEvent that a subclass implements; SetCloudUser and SetEnabled
 * are also left to the subclass. The session-based methods return without sending when the session
 * is null, and TrackScreenView does the same for a null or empty name, while the cleanup and move
 * methods always send. Values come from the session, the current configuration and the service
 * locator, and every value is formatted as text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using CYMENIA.Cloud;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Translation;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.IO;
using CYMENIA.Util;

namespace CYMENIA.Analytics {
    public abstract class BaseAnalytics: IAnalytics {
        public abstract void SetCloudUser(UserAccountModel user);
        public abstract void SetEnabled(bool enabled);

        /// <summary>
        /// Each public Track method calls this with a dictionary built fresh for that call; the
        /// move events pass an empty one.
        /// </summary>
        protected abstract void TrackEvent(string eventId, IDictionary<string, string> parameters);

        public void TrackExportReport(Session session, TranslationLangID landId) {
            if (session == null) {
                return;
            }

            var config = ConfigurationManager.Current;
            // Passed through MathUtil.Clamp with the limits 1 and 3 * 60 = 180, so Average reports
            // that bounded figure rather than the raw setting.
            var averageDataInterval = MathUtil.Clamp(1, config.AverageDataIntervalSeconds, 3 * 60);

            // ProtocolPlan is read only when HasProtocolPlan is true, otherwise "None" is sent;
            // Elapsed casts total seconds to int, which truncates, so 125.9 s is sent as "125".
            TrackEvent("SessionExport", new Dictionary<string, string> {
                    { "Protocol", session.HasProtocolPlan ? session.ProtocolPlan.Type.ToString() : "None" },
                    { "Elapsed", ((int)session.ElapsedTime.TotalSeconds).ToString() },
                    { "Average", averageDataInterval.ToString() },
                    { "ReportLanguage", landId.ToString() }
                });
        }

        public void TrackScreenView(string viewName) {
            if (string.IsNullOrEmpty(viewName)) {
                return;
            }

            TrackEvent("ScreenView", new Dictionary<string, string> {
                    {"Name", viewName }
                });
        }

        public void TrackSessionFinish(Session session) {
            if (session == null) {
                return;
            }

            TrackEvent("SessionFinished", new Dictionary<string, string> {
                    { "Protocol", session.HasProtocolPlan ? session.ProtocolPlan.Type.ToString() : "None" },
                    { "Elapsed", ((int)session.ElapsedTime.TotalSeconds).ToString() },
                });
        }

        public void TrackSessionReview(Session session) {
            if (session == null) {
                return;
            }

            TrackEvent("SessionReview", new Dictionary<string, string> {
                    { "Protocol", session.HasProtocolPlan ? session.ProtocolPlan.Type.ToString() : "None" },
                    { "Elapsed", ((int)session.ElapsedTime.TotalSeconds).ToString() },
                });
        }

        public void TrackSessionStart(Session session) {
            if (session == null) {
                return;
            }

            var hasVO2 = false;
            var devices = new StringBuilder();
            var parameters = new Dictionary<string, string>();

            // Any exception inside this block is logged, and SessionStart is still sent with the
            // keys added so far, e.g. without HasCloud if the cloud manager lookup throws.
            try {

                var boundDevices = session.GetBoundDevices();
                if (boundDevices != null) {
                    foreach (var device in boundDevices) {
                        // Set when any bound device has a PeldeTix handler; nothing in the loop
                        // sets it back to false.
                        if (device.HasServiceHandler<IO.Devices.DeviceServices.PeldeTix.IPeldeTixHandler>()) {
                            hasVO2 = true;
                        }
                        // Each device appends "Name (T1 T2 ), " with short type names, so the
                        // final text ends in ", " and is empty when no device is bound.
                        devices.Append($"{device.DisplayName} (");
                        foreach (var type in device.GetEnabledMeasurementTypes()) {
                            devices.Append(Common.Data.TypeExtensions.MeasurementTypeNames.ShortDisplayName(type) + " ");
                        }
                        devices.Append("), ");
                        // Uses the indexer rather than Add, so two devices of the same type share
                        // one key instead of throwing on a duplicate.
                        parameters[$"Device-{device.GetDeviceType()}"] = "true";
                    }
                }

                parameters.Add("Protocol", session.HasProtocolPlan ? session.ProtocolPlan.Type.ToString() : "None");
                parameters.Add("HasVO2", hasVO2.ToString());
                parameters.Add("Devices", devices.ToString());

                var cloud = DefaultServiceLocator.Get<ICloudManager>();
                parameters.Add("HasCloud", cloud.IsLoggedIn.ToString());
            }
            catch(Exception ex) {
                Log.Error("Analytics Error", ex);
            }

            TrackEvent("SessionStart", parameters);
        }
        public void TrackSessionCleanup(string sessionId, bool isLongStale, bool isShortStale, bool isEndTimeStale) {
            // sessionId is sent as given, and string interpolation renders each flag as "True" or
            // "False".
            TrackEvent("CleanupStaleSession", new Dictionary<string, string> {
                    { "Id", sessionId },
                    { "long-stale", $"{isLongStale}" },
                    { "short-stale", $"{isShortStale}" },
                    { "end-time-stale", $"{isEndTimeStale}" },
                });
        }

        public void TrackMoveAthlete() {
            TrackEvent("MoveAthlete", new Dictionary<string, string> {
            });
        }

        public void TrackMoveSession() {
            TrackEvent("MoveSession", new Dictionary<string, string> {
            });
        }
    }
}
