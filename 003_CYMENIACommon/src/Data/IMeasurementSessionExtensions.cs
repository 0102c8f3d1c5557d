/*
 * Reads protocol and athlete details from a measurement session, converting the stored height and
 * weight to metric units.
 */
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Common.Data
{
    public static class IMeasurementSessionExtensions
    {
        public static bool CheckProtcolPlanType(this IMeasurementSession session, ProtocolPlanType type)
        {
            // Short-circuits so ProtocolPlan is read only when HasProtocolPlan is true.
            return session.HasProtocolPlan && session.ProtocolPlan.Type == type;
        }

        public static float AthleteHeightMeters(this IMeasurementSession session)
        {
            var height = session.AthleteHeight;
            // Convert to centimeters.
            if (session.AthleteHeightUnit == Units.HeightUnit.Inch)
            {
                // Only inches are converted; any other height unit is taken as centimeters before
                // the final step to meters.
                height = Units.MeasurementUnitConverter.Inch.ToCentimeters(height);
            }

            return Units.MeasurementUnitConverter.Centimeter.ToMeters(height);
        }

        public static float AthleteWeightKilograms(this IMeasurementSession session)
        {
            // Convert to kilograms.
            if (session.AthleteWeightUnit == Units.WeightUnit.Pound)
            {
                // Any unit other than pounds is returned unchanged, as if it were already in
                // kilograms.
                return Units.MeasurementUnitConverter.Pound.ToKilograms(session.AthleteWeight);
            }

            return session.AthleteWeight;
        }
    }
}
