/*
 * Athlete record with change tracking. Each property setter stores a value and calls MarkModified
 * only when it differs from the current one. The main constructor assigns through those setters
 * and then calls ClearModified, so a newly built athlete carries no pending edits. Read-only
 * members derive metric height and weight, display strings and age from the stored values. Two
 * comparisons exist: IsSimular matches the same person by name and birth day, and Equals compares
 * the full profile.
 */
using System;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Data;

public class Athlete : BaseSyncEntity, IEquatable<Athlete>
{
    /// <summary>
    /// Used by the parameterless constructor as both the organization identifier and the entity
    /// identification.
    /// </summary>
    public const string INVALID_IDENTIFICATION = "-1";
    public const int MaxHeight = 500;
    public const int MinHeight = 1;
    public const float MaxWeight = 500.0f;
    public const float MinWeight = 1.0f;
    private string _name;
    private DateTime _birthDate;
    private float _weight;
    private WeightUnit _weightUnit;
    private int _height;
    private HeightUnit _heightUnit;
    private AthleteSex _sex;
    private string _notes;

    /// <summary>
    /// Defaults to an empty name, today's date, zero height and weight, metric units, and not
    /// deleted.
    /// </summary>
    public Athlete() : this(false, INVALID_IDENTIFICATION, INVALID_IDENTIFICATION, SyncEntityVersion.ZERO, string.Empty, DateTime.Now, 0, HeightUnit.Centimeter, 0f, WeightUnit.Kilogram, AthleteSex.Male, null) { }

    /// <summary>
    /// Setters run first and mark fields modified; the trailing ClearModified then resets that, so
    /// construction never counts as an edit.
    /// </summary>
    public Athlete(bool isDeleted, string organizationIdentifier, string identification, SyncEntityVersion version, string name, DateTime birthDate, int height, HeightUnit heightUnit, float weight, WeightUnit weightUnit, AthleteSex sex, string notes) : base(identification, version)
    {
        OrganizationIdentifier = organizationIdentifier;
        Name = name;
        // Only the calendar day is kept here, though the BirthDate setter itself keeps any time of
        // day.
        BirthDate = birthDate.Date;
        Height = height;
        HeightUnit = heightUnit;
        Weight = weight;
        WeightUnit = weightUnit;
        Sex = sex;
        Notes = notes;
        if (isDeleted) MarkDeleted();
        ClearModified();
    }

    /// <summary>
    /// Get-only and outside change tracking, so it can only be set at construction.
    /// </summary>
    public string OrganizationIdentifier { get; }

    public string Name
    {
        get
        {
            return _name;
        }
        set
        {
            // The compare-then-mark pattern, repeated in every setter, means assigning an equal
            // value leaves the entity unmodified.
            if (_name != value)
            {
                _name = value;
                MarkModified(nameof(Name));
            }
        }
    }

    public DateTime BirthDate
    {
        get
        {
            return _birthDate;
        }
        set
        {
            if (_birthDate != value)
            {
                _birthDate = value;
                MarkModified(nameof(BirthDate));
            }
        }
    }

    public AthleteSex Sex
    {
        get
        {
            return _sex;
        }
        set
        {
            if (_sex != value)
            {
                _sex = value;
                MarkModified(nameof(Sex));
            }
        }
    }

    public int Height
    {
        get
        {
            return _height;
        }
        set
        {
            if (_height != value)
            {
                _height = value;
                MarkModified(nameof(Height));
            }
        }
    }

    public HeightUnit HeightUnit
    {
        get
        {
            return _heightUnit;
        }
        set
        {
            if (_heightUnit != value)
            {
                _heightUnit = value;
                MarkModified(nameof(HeightUnit));
            }
        }
    }

    public float Weight
    {
        get
        {
            return _weight;
        }
        set
        {
            // Exact float comparison, so even a tiny change marks the weight modified, while
            // Equals tolerates small differences through MathUtil.FloatEquals.
            if (_weight != value)
            {
                _weight = value;
                MarkModified(nameof(Weight));
            }
        }
    }

    public WeightUnit WeightUnit
    {
        get
        {
            return _weightUnit;
        }
        set
        {
            if (_weightUnit != value)
            {
                _weightUnit = value;
                MarkModified(nameof(WeightUnit));
            }
        }
    }

    public string Notes
    {
        get
        {
            return _notes;
        }
        set
        {
            if (_notes != value)
            {
                _notes = value;
                MarkModified(nameof(Notes));
            }
        }
    }

    /// <summary>
    /// Converts only when the unit is Inch and otherwise treats the stored value as centimetres,
    /// e.g. 180 with Centimeter returns 180.0.
    /// </summary>
    public double HeightCentimeters
    {
        get
        {
            float height = Height;
            if (HeightUnit == HeightUnit.Inch)
            {
                height = MeasurementUnitConverter.Inch.ToCentimeters(Height);
            }
            // The float is widened to double before rounding to three decimals.
            return Math.Round(height, 3);
        }
    }

    /// <summary>
    /// Converts only for Pound; any other unit is returned as kilograms, rounded to three decimals.
    /// </summary>
    public double WeightKilograms
    {
        get
        {
            float weight = Weight;
            if (WeightUnit == WeightUnit.Pound)
            {
                weight = MeasurementUnitConverter.Pound.ToKilograms(Weight);
            }
            return Math.Round(weight, 3);
        }
    }

    public string NameWeightAndUnits
    {
        get
        {
            // Weight is rounded to one decimal, e.g. 72.46 becomes 72.5, and formatted with the
            // current culture, so the decimal separator can vary.
            return $"{Name} {Math.Round(Weight, 1).ToString()}{WeightUnitHelper.ToShortString(WeightUnit, Weight)}";
        }
    }

    public string WeightAndUnits
    {
        get
        {
            return $"{Math.Round(Weight, 1).ToString()}{WeightUnitHelper.ToShortString(WeightUnit, Weight)}";
        }
    }

    public string HeightAndUnits
    {
        get
        {
            // Height is an integer, so it is shown without rounding.
            return $"{Height.ToString()}{HeightUnitHelper.ToShortString(HeightUnit)}";
        }
    }

    public int Age
    {
        get
        {
            return DateTimeUtil.CalculateAge(BirthDate);
        }
    }

    /// <summary>
    /// Writes fields directly, bypassing the setters, so only a single "Copy" change is recorded,
    /// even when every value already matches. Notes, identity and organization are not copied, and
    /// a null argument throws.
    /// </summary>
    public void CopyValuesFrom(Athlete other)
    {
        _name = other.Name;
        _height = other.Height;
        _heightUnit = other.HeightUnit;
        _weight = other.Weight;
        _weightUnit = other.WeightUnit;
        _sex = other.Sex;
        _birthDate = other.BirthDate;
        MarkModified("Copy");
    }

    /// <summary>
    /// True for null, empty or whitespace-only names.
    /// </summary>
    public bool NameIsEmpty => string.IsNullOrWhiteSpace(Name);

    /// <summary>
    /// The same person under another identity: equal trimmed name (case ignored) and birth day.
    /// </summary>
    public bool IsSimular(Athlete other)
    {
        // A null argument returns false, and two null names count as equal.
        return other != null && string.Equals(Name?.Trim(), other.Name?.Trim(), StringComparison.OrdinalIgnoreCase) &&
            BirthDate.Date == other.BirthDate.Date;
    }

    public bool Equals(Athlete other)
    {
        // Name comparison is case-sensitive and exact, and weight uses a tolerance. Sex and Notes
        // are not compared.
        return base.Equals(other) && string.Equals(Name, other.Name) && HeightUnit == other.HeightUnit &&
            WeightUnit == other.WeightUnit && Height == other.Height && MathUtil.FloatEquals(Weight, other.Weight) && DateTime.Equals(BirthDate.Date, other.BirthDate.Date);
    }

    public override bool Equals(object obj)
    {
        if (ReferenceEquals(null, obj))
            return false;
        if (ReferenceEquals(this, obj))
            return true;
        // A non-Athlete object reaches Equals(Athlete) as null.
        return Equals(obj as Athlete);
    }

    public override int GetHashCode()
    {
        // Uses the base hash only; this stays consistent because Equals requires base.Equals to
        // hold.
        return base.GetHashCode();
    }
}
