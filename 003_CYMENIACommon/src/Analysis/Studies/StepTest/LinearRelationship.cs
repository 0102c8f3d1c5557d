/*
 * Models a straight line y = Slope·x + YIntercept together with a fit coefficient R. Callers can
 * evaluate the line in either direction, measure a point's perpendicular distance to it, and
 * compare two lines either exactly or within a tolerance for each field.
 */
using System;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    public class LinearRelationship
    {
        public readonly double Slope;
        public readonly double YIntercept;
        public readonly double R;
        /// <summary>
        /// Tolerances read only by ApproximatelyEqual; slope, intercept and R each have their own.
        /// </summary>
        const double ApproxEpsilonSlope = 0.000001;
        const double ApproxEpsilonInt = 0.001;
        const double ApproxEpsilonR = 0.01;

        public LinearRelationship(double slope, double yIntercept, double r)
        {
            Slope = slope;
            YIntercept = yIntercept;
            R = r;
        }

        public LinearRelationship Copy()
        {
            return new LinearRelationship(Slope, YIntercept, R);
        }

        /// <summary>
        /// Inverts the line; with a zero Slope the division gives infinity or NaN instead of
        /// throwing.
        /// </summary>
        public double GetX(double y)
        {
            return (y - YIntercept) / Slope;
        }

        public double GetY(double x)
        {
            return Slope * x + YIntercept;
        }

        public override string ToString()
        {
            return $"y = {Math.Round(Slope, 6)}x + {Math.Round(YIntercept, 3)}  R = {Math.Round(R, 3)}";
        }

        public override bool Equals(object obj)
        {
            // For null or any other type this falls back to object reference equality, which is
            // false in both cases.
            var lr = obj as LinearRelationship;
            if (lr == null)
            {
                return base.Equals(obj);
            }

            // double.Epsilon is the smallest positive double, so each difference must be exactly
            // zero; ApproximatelyEqual is the tolerant comparison.
            return Math.Abs(Slope - lr.Slope) < double.Epsilon
                   && Math.Abs(YIntercept - lr.YIntercept) < double.Epsilon
                   && Math.Abs(R - lr.R) < double.Epsilon;
        }

        public bool ApproximatelyEqual(LinearRelationship otherLr)
        {
            // Null gives false through object.Equals.
            if (otherLr == null)
            {
                return base.Equals(otherLr);
            }

            return
                Math.Abs(Slope - otherLr.Slope) < ApproxEpsilonSlope
                && Math.Abs(YIntercept - otherLr.YIntercept) < ApproxEpsilonInt
                && Math.Abs(R - otherLr.R) < ApproxEpsilonR;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }


        /// <summary>
        /// Rewrites the line as -Slope·x + y - YIntercept = 0 and applies |B·x + A·y + C| / sqrt(B²
        /// + A²). Example: slope 2, intercept 1 and point (1, 5) give |-2 + 5 - 1| / √5 ≈ 0.894.
        /// </summary>
        public double DistanceFromLine(PointValue point)
        {
            var A = 1;
            var B = -Slope / A;
            var C = -YIntercept;

            return Math.Abs(B * point.X + A * point.Y + C) / Math.Sqrt(Math.Pow(B, 2.0) + Math.Pow(A, 2.0));
        }
    }

}
