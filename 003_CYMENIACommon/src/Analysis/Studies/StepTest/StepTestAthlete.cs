/*
 * Athlete type for step tests that adds nothing to BaseAthlete; its constructor passes every
 * argument through unchanged.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    public class StepTestAthlete : BaseAthlete
    {
        public StepTestAthlete(string name, DateTimeOffset birthDate, AthleteSex sex, int height, HeightUnit heightUnits, float weight, WeightUnit weightUnits) :
            base(name, birthDate, sex, height, heightUnits, weight, weightUnits)
        {

        }
    }
}
