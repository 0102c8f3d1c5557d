/*
 * Creates a plan for a type and subtype, then adjusts existing plans: switching the intensity
 * type, copying setting values from one plan to another, and assigning defaults from an athlete
 * weight.
 */
namespace CYMENIA.Common.Data.Protocols
{
    public interface IProtocolPlanFactory
    {
        IProtocolPlan Create(ProtocolPlanType type, ProtocolPlanSubType subtype);
        void SetIntensityType(IProtocolPlan plan, ProtocolIntensityType type);
        void CopySettingsValues(IProtocolPlan from, IProtocolPlan to);
        void AssignDefaultValues(IProtocolPlan plan, float athleteWeight);
    }
}
