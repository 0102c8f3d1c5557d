/*
 * Defines the athlete type for Rmr studies. It adds no members of its own and hands every
 * constructor argument unchanged to BaseAthlete.
 */
using System;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    public class RmrAthlete : BaseAthlete
    {
        public RmrAthlete(string name, DateTimeOffset birthDate, AthleteSex sex, int height, HeightUnit heightUnits, float weight, WeightUnit weightUnits) : base(name, birthDate, sex, height, heightUnits, weight, weightUnits)
        {
        }
    }
}
