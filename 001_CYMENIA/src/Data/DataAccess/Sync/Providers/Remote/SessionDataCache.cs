/*
 * Cuts session measurement data down to the points added since the state last stored with Set.
 * Each measurement is keyed by organization, athlete, session, channel and type, and its cache
 * entry keeps the last point and the total point count. CalculateDelta checks the cached last
 * point against the current list and either turns the item into an append of only the new points
 * or drops the entry when the list no longer lines up. Set stores the last point and total of the
 * data given, Clear forgets one session's measurements and Reset forgets all of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO;

namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote
{
    class SessionDataCache
    {
        private class CacheRecord
        {
            public MeasurementDataPointDTO LastPoint { get; set; }
            public int LastPointCount { get; set; }
        }

        private Dictionary<string, CacheRecord> _cache = new Dictionary<string, CacheRecord>();

        public void CalculateDelta(AthleteSessionDataDTO data)
        {
            if (data == null || data.Data == null)
            {
                return;
            }

            var deltaList = new List<MeasurementDataDTO>();

            foreach(var item in data.Data)
            {
                if(item.Points == null || item.Points.Count < 1)
                {
                    //already in delta mode and has no changes
                    continue;
                }

                var key = this.GetKey(data, item);
                CacheRecord record = null;
                if (_cache.TryGetValue(key, out record))
                {
                    try
                    {
                        // Example: cached count 100 with last point p; if Points[99] is p and
                        // there are 100 points, the item becomes an empty append, and with 130
                        // points only the 30 after index 99 are kept.
                        if (item.Points[record.LastPointCount - 1] == record.LastPoint)
                        {
                            if(record.LastPointCount == item.Points.Count)
                            {
                                item.UpdateType = MeasurementUpdateType.Append;
                                item.Points.Clear();
                            }
                            else
                            {
                                item.UpdateType = MeasurementUpdateType.Append;
                                item.Points = item.Points.Skip(record.LastPointCount).ToList();
                            }
                        }
                        else
                        {
                            // The list no longer ends where the cache says, so the entry is
                            // dropped and the item keeps all its points and its UpdateType.
                            _cache.Remove(key);
                        }
                    }
                    catch(Exception exc)
                    {
                        Log.Error(" failed to calculate measurement delta from cache. " + exc.Message, exc);
                        _cache.Remove(key);
                    }
                }

                deltaList.Add(item);
            }

            // Items skipped for having no points are left out of the result.
            data.Data = deltaList;
        }

        public void Set(AthleteSessionDataDTO data)
        {
            if(data == null)
            {
                return;
            }

            foreach(var item in data.Data)
            {
                if(item.Points.Any())
                {
                    var record = new CacheRecord();
                    // TotalPoints rather than Points.Count, so after a delta item the count still
                    // covers every point; CalculateDelta indexes the next full list with it.
                    record.LastPointCount = item.TotalPoints;
                    record.LastPoint = item.Points[item.Points.Count - 1];
                    var key = this.GetKey(data, item);
                    _cache[key] = record;
                }
            }
        }

        public void Clear(AthleteSessionDataDTO data)
        {
            if (data == null)
            {
                return;
            }

            foreach (var item in data.Data)
            {
                var key = this.GetKey(data, item);
                _cache.Remove(key);
            }
        }

        public void Reset()
        {
            _cache.Clear();
        }

        private string GetKey(AthleteSessionDataDTO sessionData, MeasurementDataDTO measurementData)
        {
            // Set, Clear and CalculateDelta must build the same key for a measurement to find its
            // entry.
            return String.Format("{0}-{1}-{2}-{3}-{4}", sessionData.OrganizationId, sessionData.AthleteId, sessionData.SessionId, measurementData.Channel, measurementData.Type);
        }
    }
}
