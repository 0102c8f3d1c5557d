/*
 * Lists every ActivityType value in a fixed display order. Order maps each activity to a rank from
 * 0 to 24, starting with running and its outdoor variant and ending with resting. All sorts the
 * enum's values by that rank, so a rank change in Order changes the sequence All returns.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.Common.Data.TypeExtensions;

public static class ActivityTypeOrder
{
    public static IEnumerable<ActivityType> All()
    {
        // Enum.GetValues returns values ordered by their underlying numbers, and OrderBy is a
        // stable sort, so activities sharing a rank keep that numeric order among themselves.
        return Enum.GetValues(typeof(ActivityType)).Cast<ActivityType>().OrderBy(x => x.Order());
    }

    public static int Order(this ActivityType type)
    {
        switch (type)
        {
            case ActivityType.Running:
                return 0;
            case ActivityType.RunningOutdoors:
                return 1;
            case ActivityType.Cycling:
                return 2;
            case ActivityType.CyclingOutdoors:
                return 3;
            case ActivityType.Walking:
                return 4;
            case ActivityType.Rowing:
                return 5;
            case ActivityType.Swimming:
                return 6;
            case ActivityType.Hockey:
                return 7;
            case ActivityType.Football:
                return 8;
            case ActivityType.Soccer:
                return 9;
            case ActivityType.AmericanFootball:
                return 10;
            case ActivityType.Basketball:
                return 11;
            case ActivityType.Tennis:
                return 12;
            case ActivityType.Golf:
                return 13;
            case ActivityType.MartialArts:
                return 14;
            case ActivityType.Crossfit:
                return 15;
            case ActivityType.Baseball:
                return 16;
            case ActivityType.Volleyball:
                return 17;
            case ActivityType.Climbing:
                return 18;
            case ActivityType.AfterWorkoutRecovery:
                return 19;
            case ActivityType.TraditionalWeightLifting:
                return 20;
            case ActivityType.HIIT:
                return 21;
            case ActivityType.Yoga:
                return 22;
            case ActivityType.Dancing:
                return 23;
            case ActivityType.Resting:
                return 24;
            // Unknown and any value missing from this switch share rank 100, above the highest
            // listed rank of 24, so they always sort after the listed activities.
            case ActivityType.Unknown:
            default:
                return 100;
        }
    }
}
