/*
 * Athlete type for the ventilatory threshold study; it adds nothing to BaseAthlete and passes
 * name, birth date, sex, height and weight, with their units, straight through.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.VentilatoryThreshold {
    public class VentilatoryAthlete : BaseAthlete {
        public VentilatoryAthlete(string name, DateTimeOffset birthDate, AthleteSex sex, int height, HeightUnit heightUnits, float weight, WeightUnit weightUnits)
            :base(name, birthDate, sex, height, heightUnits, weight, weightUnits) {
        }
    }
}
