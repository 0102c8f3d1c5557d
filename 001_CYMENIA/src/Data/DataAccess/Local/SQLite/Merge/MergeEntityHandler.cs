/*
 * Merges two versions of a DTO row, each carrying the set of field names it modified, and also
 * builds such a set by comparing two versions. When one side or both have no modified fields,
 * MergeEntity returns a whole side. Otherwise it starts from left and overlays right's changed
 * fields, taking each value from MergeEntityValue. Subclasses override MergeEntityValue to protect
 * particular fields. The merged field names are written into ModifiedFields, and a MergeResult
 * describes which side won. CalculateChangedFields compares every public property by reflection,
 * skipping those marked IgnoreModified.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using CYMENIA.Data.DataAccess.Local.SQLite.DTO;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Util;

namespace CYMENIA.Data.DataAccess.Local.SQLite.Merge
{
    class MergeEntityHandler<DTO> where DTO : EntityDTO, new()
    {
        public MergeResult MergeEntity(MergeSide prefer, DTO left, FieldNames leftModified, DTO right, FieldNames rightModified, out DTO result)
        {
            if (leftModified.IsEmpty && rightModified.IsEmpty)
            {
                // With no changes on either side, the preferred side is returned, and its
                // ModifiedFields becomes rightModified, which is empty.
                result = prefer == MergeSide.Left ? left : right;
                result.ModifiedFields = rightModified.ToString();
                return prefer == MergeSide.Left ? MergeResult.UseLeft : MergeResult.UseRight;
            }
            else if (leftModified.IsEmpty)
            {
                result = right;
                result.ModifiedFields = rightModified.ToString();
                return MergeResult.UseRight;
            }
            else if (rightModified.IsEmpty)
            {
                result = left;
                result.ModifiedFields = leftModified.ToString();
                return MergeResult.UseLeft;
            }
            else
            {
                var dtoType = typeof(DTO);
                // result is the left instance itself, so left is changed in place.
                result = left;

                var merged = FieldNames.From(leftModified.Values);
                MergeResult? mergeResult = null;
                foreach (var fieldName in rightModified.Values)
                {
                    // A field name with no public property of that name is ignored.
                    var prop = dtoType.GetProperty(fieldName);
                    if (prop != null)
                    {
                        var lval = prop.GetValue(left);
                        var rval = prop.GetValue(right);
                        if (!ValueEqualsHelper.ValueEquals(lval, rval))
                        {
                            var mres = MergeEntityValue(prefer, prop, left, lval, right, rval, out var mval);
                            // The first differing field sets the result, and any later field that
                            // disagrees turns it into Merge. For example, UseRight followed by
                            // UseLeft gives Merge.
                            if (mergeResult.HasValue)
                            {
                                if (mergeResult.Value != mres)
                                {
                                    mergeResult = MergeResult.Merge;
                                }
                            }
                            else
                            {
                                mergeResult = mres;
                            }

                            // This compares object references, so returning lval itself skips the
                            // write. Any other object is written and recorded as merged, even if
                            // it is equal by value.
                            if (lval != mval)
                            {
                                prop.SetValue(result, mval);
                                merged.Add(fieldName);
                            }
                        }
                    }
                }

                result.ModifiedFields = merged.ToString();

                // Different modified sets always give Merge. Equal sets give the combined
                // per-field result, or UseRight when no field differed.
                if (!leftModified.Equals(rightModified))
                {
                    return MergeResult.Merge;
                }
                return mergeResult ?? MergeResult.UseRight;
            }
        }


        /// <summary>
        /// By default the right-hand value wins for every field.
        /// </summary>
        public virtual MergeResult MergeEntityValue(MergeSide prefer, PropertyInfo property, DTO left, object lval, DTO right, object rval, out object mval)
        {
            mval = rval;
            return MergeResult.UseRight;
        }

        /// <summary>
        /// Returns the names of public properties whose values differ between current and updated.
        /// IgnoreModified is also looked for on inherited declarations.
        /// </summary>
        public HashSet<string> CalculateChangedFields(DTO current, DTO updated)
        {
            var result = new HashSet<string>();

            var dtoType = typeof(DTO);
            var properties = dtoType.GetProperties();

            // compare all the properties
            foreach (var prop in properties)
            {
                var at = prop.GetCustomAttribute<IgnoreModifiedAttribute>(true);
                if (at == null)
                {
                    // make sure it doesn't have the Ignore attribute
                    var currentVal = prop.GetValue(current);
                    var updatedVal = prop.GetValue(updated);
                    if (!ValueEqualsHelper.ValueEquals(currentVal, updatedVal))
                    {
                        result.Add(prop.Name);
                    }
                }
            }

            return result;
        }
    }
}
