/*
 * Records one field's change on a synced entity as a read-only value: the field name with its new
 * and previous values; the constructor takes the new value before the previous one.
 */
namespace CYMENIA.Data.DataAccess.Sync
{
    public struct SyncEntityFieldChange
    {
        public SyncEntityFieldChange(string fieldName, object newValue, object previousValue)
        {
            FieldName = fieldName;
            NewValue = newValue;
            PreviousValue = previousValue;
        }

        public string FieldName { get; }
        public object PreviousValue { get; }
        public object NewValue { get; }
    }
}
