using System.Collections.Generic;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Data.Protocols;
using System;
using System.Linq;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data
{
  /// <summary>
  /// Points of one measurement with their unit and source devices.
  /// </summary>
  public class DefaultMeasurementData : IMeasurementData, IEquatable<DefaultMeasurementData>
  {
    public MeasurementIdentifier MeasurementIdentifier { get; }
    public MeasurementType MeasurementType => MeasurementIdentifier.Type;
    public MeasurementChannel MeasurementChannel => MeasurementIdentifier.Channel;
    public MeasurementUnit MeasurementUnit { get; set; }
    public IEnumerable<string> DeviceIdentifiers { get; set; } = new List<string>();
    public IList<MeasurementDataPoint> Points { get; set; } = new List<MeasurementDataPoint>();

    public DefaultMeasurementData(MeasurementIdentifier id, MeasurementUnit unit)
    {
      MeasurementIdentifier = id;
      MeasurementUnit = unit;
    }

    /// <summary>
    /// Null Points counts as empty, but GetAt, TryGetAt and enumeration all throw when Points is
    /// null.
    /// </summary>
    public bool IsEmpty => Points == null || !(Points.Count > 0);
    public int Count => Points?.Count ?? 0;

    public MeasurementDataPoint GetAt(int index) => Points[index];

    public bool TryGetAt(int index, out MeasurementDataPoint point)
    {
      if (index >= 0 && index < Points.Count)
      {
        point = Points[index];

        return true;
      }

      // On failure, point is set to MeasurementDataPoint.Zero and false is returned.
      point = MeasurementDataPoint.Zero;
      return false;
    }


    /// <summary>
    /// Returns the <see cref="MeasurementDataPoint" /> elements as a queryable sequence.
    /// </summary>
    /// <returns>A <see cref="IQueryable{T}" /> over the <see cref="MeasurementDataPoint" /> elements.</returns>
    public IQueryable<MeasurementDataPoint> AsQueryable() => Points.AsQueryable();

    /// <summary>
    /// Returns the last element of the <see cref="MeasurementDataPoint" /> otherwise returns <see cref="MeasurementDataPoint.Zero" />.
    /// </summary>
    /// <returns><see cref="MeasurementDataPoint" /> that represents the last element in the sequence.</returns>
    public MeasurementDataPoint LastOrDefault() => Points.LastOrDefault();

    #region IEnumerable<MeasurementDataPoint>

    /// <summary>
    /// Returns an enumerator that iterates through the <see cref="MeasurementDataPoint" />.
    /// </summary>
    /// <returns>A <see cref="IEnumerator{T}" /> object that can be used to iterate through the <see cref="MeasurementDataPoint" />.</returns>
    public IEnumerator<MeasurementDataPoint> GetEnumerator() => Points.GetEnumerator();

    /// <summary>
    /// Returns an enumerator that iterates through the <see cref="MeasurementDataPoint" />.
    /// </summary>
    /// <returns>A <see cref="IEnumerator" /> object that can be used to iterate through the <see cref="MeasurementDataPoint" />.</returns>
    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => Points.GetEnumerator();

    #endregion

    public void Add(MeasurementDataPoint dataPoint)
    {
      Points.Add(dataPoint);
    }

    /// <summary>
    /// Determines wheather the passed <see cref="CYMENIA.Common.Data.DefaultMeasurementData" /> is equal to this instance.
    /// </summary>
    /// <returns><c>true</c> if the objects are equal, <c>false</c> otherwise.</returns>
    /// <param name="other">The <see cref="CYMENIA.Common.Data.DefaultMeasurementData" /> to be compared.</param>
    public bool Equals(DefaultMeasurementData other) =>
      MeasurementType == other.MeasurementType
      && MeasurementUnit == other.MeasurementUnit
      && MeasurementChannel == other.MeasurementChannel
      && Count == other.Count
      && DeviceIdentifiers.SequenceEqual(other.DeviceIdentifiers)
      && Points.SequenceEqual(other.Points);

    /// <summary>
    /// Determines wheather the passed <see cref="System.Object" /> is equal to this instance.
    /// </summary>
    /// <returns><c>true</c> if the objects are equal, <c>false</c> otherwise.</returns>
    /// <param name="obj">The <see cref="System.Object" /> to be compared.</param>
    public override bool Equals(object obj) => obj is DefaultMeasurementData data && Equals(data);

    /// <summary>
    /// Serves as a hash function for the <see cref="CYMENIA.Common.Data.DefaultMeasurementData" /> type.
    /// </summary>
    /// <returns>A hashcode that is suitable for use in hashing algorithms and data structures such as a hash table.</returns>
    public override int GetHashCode() => HashCode.Combine(MeasurementChannel, MeasurementType, MeasurementUnit);
  }

  public class DefaultMeasurementFactory : IMeasurementFactory
  {

    public IMeasurementData Create(
      MeasurementIdentifier id,
      MeasurementUnit units,
      IEnumerable<MeasurementDataPoint> points = null,
      IEnumerable<String> deviceIdentifiers = null)
    {
      var result = new DefaultMeasurementData(id, units);

      // The inputs are copied into new lists, so later changes to the source collections do not
      // affect the result.
      if (points != null) { result.Points = new List<MeasurementDataPoint>(points); }
      if (deviceIdentifiers != null) { result.DeviceIdentifiers = new List<string>(deviceIdentifiers); }

      return result;
    }


    public MeasurementDataPoint CreateDataPoint(TimeSpan time,
      float value,
      bool isReal) => new MeasurementDataPoint(time, value, isReal);

    public IProtocolDataPoint CreateProtocolDataPoint(
      String phaseId,
      ProtocolPhaseType phaseType,
      ProtocolStepType stepType,
      TimeSpan expectedDuration,
      int stepNumber,
      TimeSpan time,
      float value,
      float inclineValue) => new Protocols.Default.DefaultProtocolDataPoint(phaseId, phaseType, stepType, expectedDuration, stepNumber, time, value, inclineValue);
  }
}
