/*
 * Editable numeric cells for a session's athlete: a base view model validates and commits a float,
 * and two subclasses read and write the athlete's weight and height. The UI binds to CurrentValue.
 * Its getter calls the virtual GetValue. Its setter ignores unchanged values, rejects values
 * outside MinValue..MaxValue with an alert, and otherwise calls the virtual SetValueAsync, raising
 * a change notification once that task finishes.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewSessionMetaNumberCellViewModel : ViewModel<Session>
    {
        private readonly float _min;

        private readonly float _max;

        public ReviewSessionMetaNumberCellViewModel( Session session, string label, float min, float max ) : base( session )
        {
            _min = min;
            _max = max;
            Label = label;

            Label = label;
            MinValue = min;
            MaxValue = max;
        }

        public string Label { get; }

        public float MinValue { get; }

        public float MaxValue { get; }

        public float CurrentValue
        {
            get => GetValue();
            set
            {
                var val = value;

                // Writes that equal the current value within float.Epsilon do nothing, so
                // rebinding the same value neither alerts nor saves.
                if( Math.Abs( GetValue() - val ) > float.Epsilon )
                {
                    // Bounds are inclusive: with min 30 and max 250, 250 is accepted, while 300
                    // shows the alert and returns, so nothing is saved and no change notification
                    // is raised.
                    if( val < MinValue || val > MaxValue )
                    {
                        var message = $"Please enter a value between {MinValue} and {MaxValue}";
                        ThreadHelper.Forget(
                            UIHelper.ShowAlertAsync( "Invalid Value", message ) );
                        return;
                    }

                    // ContinueWith runs whether the save succeeds or fails, so the view rereads
                    // GetValue either way; the setter does not await the save.
                    SetValueAsync( val ).ContinueWith(
                        _ => RaisePropertyChanged( nameof(CurrentValue) )
                    );
                }
            }
        }

        /// <summary>
        /// The base cell reads as 0 and saves nothing; subclasses supply the real value and
        /// storage.
        /// </summary>
        public virtual float GetValue() => 0;

        protected virtual async Task SetValueAsync( float val )
        {
            await NoOp.Task();
        }
    }

    public class ReviewSessionMetaWeightViewModel : ReviewSessionMetaNumberCellViewModel
    {
        public ReviewSessionMetaWeightViewModel( Session session, string label, float min, float max ) : base( session,
            label, min, max )
        {
        }

        public override float GetValue( ) => Model.AthleteForSession.Weight;

        protected override async Task SetValueAsync( float val )
        {
            if( !CYMENIA.Common.Util.MathUtil.FloatEquals( Model.AthleteForSession.Weight, val ) )
            {
                await Model.SetAthleteWeightAsync( val );
            }
        }
    }

    public class ReviewSessionMetaHeightViewModel : ReviewSessionMetaNumberCellViewModel
    {
        public ReviewSessionMetaHeightViewModel( Session session, string label, float min, float max ) : base( session,
            label, min, max )
        {
        }

        public override float GetValue( ) => Model.AthleteForSession.Height;

        protected override async Task SetValueAsync( float val )
        {
            // Height is stored as an integer, so Math.Floor turns an entry of 180.7 into 180.
            await Model.SetAthleteHeightAsync( (int)Math.Floor( val ) );
        }
    }
}
