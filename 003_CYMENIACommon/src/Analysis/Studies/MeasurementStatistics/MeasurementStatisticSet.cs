/*
 * Wraps a dictionary from measurement identifier to statistic, with lookups by identifier or by
 * type and channel. It also builds a filtered copy for UI display that drops hidden types,
 * all-zero statistics and raw values that have a by-weight counterpart. Add never stores null, so
 * stored values are never null.
 */
using System.Collections.Generic;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;

namespace CYMENIA.Common.Analysis.Studies.MeasurementStatistics
{
	public class MeasurementStatisticSet
	{
		private readonly Dictionary<MeasurementIdentifier, MeasurementStatistic> _data;

		public MeasurementStatisticSet()
		{
			_data = new Dictionary<MeasurementIdentifier, MeasurementStatistic>();
		}

		/// <summary>
		/// Get a reduced statistics set that has all the charts that are
		/// visible in UI. It also reduces extra zeros, for example.
		/// </summary>
		/// <returns>The reduced statistic set for ui.</returns>
		public MeasurementStatisticSet GetReducedStatisticSetForUi()
		{
			var set = new MeasurementStatisticSet();
			foreach (var item in _data)
			{
				// Hidden types are dropped first, before any zero check.
				if (!item.Key.Type.IsVisibleInReport())
				{
					continue;
				}

				// An all-zero statistic is kept only for types that accept zero values; any other
				// statistic is kept when at least one of min, max or average is non-zero.
				if (item.Key.Type.CanAcceptZeroValues() || !item.Value.IsZero())
				{
					// remove zero values; if it is in accept zero values, add it anyways
					if (item.Value == null)
					{
						set.Add(item.Key, null);
					}
					else
					{
						// Copy gives the new set its own statistic instances.
						set.Add(item.Key, item.Value.Copy());
					}
				}
			}

			// if has weighed values, remove originals (e.g. VO2ByWeight is in, remove original type VO2)
			if (set.Contains(MeasurementType.OxygenConsumptionByWeight))
			{
				set.Remove(MeasurementType.OxygenConsumption);
			}

			if (set.Contains(MeasurementType.CarbonDioxideProductionByWeight))
			{
				set.Remove(MeasurementType.CarbonDioxideProduction);
			}

			return set;
		}

		public bool IsEmpty
		{
			get { return _data.Count <= 0; }
		}

		/// <summary>
		/// Returns a new list, so the caller can change it, or change this set while walking it,
		/// without either side affecting the other.
		/// </summary>
		public List<MeasurementIdentifier> GetIdentifiers()
		{
			return new List<MeasurementIdentifier>(_data.Keys);
		}

		/// <summary>
		/// Lets foreach walk the statistics directly, in the dictionary's enumeration order.
		/// </summary>
		public IEnumerator<MeasurementStatistic> GetEnumerator()
		{
			return _data.Values.GetEnumerator();
		}

		/// <summary>
		/// Adding under an existing identifier replaces the old statistic, and passing null removes
		/// the entry instead of storing null.
		/// </summary>
		public void Add(MeasurementIdentifier identifier, MeasurementStatistic stats)
		{
			if (stats == null)
			{
				_data.Remove(identifier);
				return;
			}
			_data[identifier] = stats;
		}

		/// <summary>
		/// The type-only overloads of Find, Contains and Remove all use MeasurementChannel.Default,
		/// so data on any other channel needs the channel overload.
		/// </summary>
		public MeasurementStatistic Find(MeasurementType measurementType)
		{
			return Find(MeasurementIdentifier.Create(MeasurementChannel.Default, measurementType));
		}

		public MeasurementStatistic Find(MeasurementType measurementType, MeasurementChannel channel)
		{
			return Find(MeasurementIdentifier.Create(channel, measurementType));
		}

		public MeasurementStatistic Find(MeasurementIdentifier measurementId)
		{
			MeasurementStatistic stats;
			// Returns null when the identifier is absent.
			_data.TryGetValue(measurementId, out stats);
			return stats;
		}

		public bool Contains(MeasurementType measurementType)
		{
			return Contains(MeasurementIdentifier.Create(MeasurementChannel.Default, measurementType));
		}

		public bool Contains(MeasurementType measurementType, MeasurementChannel channel)
		{
			return Contains(MeasurementIdentifier.Create(channel, measurementType));
		}

		public bool Contains(MeasurementIdentifier measurementId)
		{
			return _data.ContainsKey(measurementId);
		}

		public bool Remove(MeasurementType measurementType)
		{
			return Remove(MeasurementIdentifier.Create(MeasurementChannel.Default, measurementType));
		}

		public bool Remove(MeasurementType measurementType, MeasurementChannel channel)
		{
			return Remove(MeasurementIdentifier.Create(channel, measurementType));
		}

		public bool Remove(MeasurementIdentifier measurementType)
		{
			return _data.Remove(measurementType);
		}

		/// <summary>
		/// Later items with the same identifier overwrite earlier ones.
		/// </summary>
		public static MeasurementStatisticSet Create(IEnumerable<MeasurementStatistic> value)
		{
			var set = new MeasurementStatisticSet();
			foreach (var item in value)
			{
				set.Add(item.MeasurementIdentifier, item);
			}
			return set;
		}
	}
}
