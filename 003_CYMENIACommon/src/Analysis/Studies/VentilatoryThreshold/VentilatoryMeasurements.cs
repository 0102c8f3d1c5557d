/*
 * Holds time-value series as two parallel lists of seconds and values, optionally trimmed to a
 * time window, and groups three such series named raw, polynomial and derivative.
 */
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies.VentilatoryThreshold {

    public class VentilatoryDataSeries {
        public VentilatoryDataSeries(int count) {
            this.X = new List<double>(count);
            this.Y = new List<double>(count);
        }

        /// <summary>
        /// Keeps only points whose time in seconds lies between warmUpEnd and coolDownStart, both
        /// ends included: with 120 and 600, points at 120 s and 600 s stay and one at 601 s is
        /// dropped.
        /// </summary>
        public VentilatoryDataSeries(IMeasurementData rawData, double warmUpEnd, double coolDownStart) {
            this.X = new List<double>(rawData.Count);
            this.Y = new List<double>(rawData.Count);
            for (int i = 0; i < rawData.Count; i++) {
                MeasurementDataPoint point = rawData.GetAt(i);
                double x = point.Time.TotalSeconds;
                if (x >= warmUpEnd && x <= coolDownStart) {
                    AddPoint(x, point.Value);
                }
            }
        }

        public List<double> X { get; }
        public List<double> Y { get; }

        public void AddPoint(double x, double y) {
            X.Add(x);
            Y.Add(y);
        }

        /// <summary>
        /// True only when both lists exist, neither is empty and they have equal length.
        /// </summary>
        public bool IsValid() {
            return X != null && Y != null && X.Count > 0 && Y.Count > 0 && X.Count == Y.Count;
        }
    }


    public class VentilatoryDataSeriesSet {
        public VentilatoryDataSeries raw { get; set; }
        public VentilatoryDataSeries polynomial { get; set; }
        public VentilatoryDataSeries derivative { get; set; }
    }
}
