/*
 * Exposes a numeric athlete property of the session as CurrentValue for an editable row and checks
 * the range before any write. Reads go to GetValue and writes go to SetValueAsync. The base
 * versions return 0 and do nothing, while the weight and height subclasses route both to the
 * session's athlete.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    public class ReviewSessionMetaNumberCellViewModel : ViewModel<Session>
    {
        private readonly float _min;

        private readonly float _max;

        public ReviewSessionMetaNumberCellViewModel(Session session, string label, float min, float max)
            : base(session)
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
            get
            {
                return (GetValue());
            }
            set
            {

                // Values within float.Epsilon of the stored one are ignored. An out-of-range value
                // shows an alert and is not saved: with min 30 and max 200, entering 250 shows
                // "between 30 and 200".
                float val = value;
                if 
                    (Math.Abs(GetValue() - val) > float.Epsilon)
                {
                   
                    if (val < MinValue || val > MaxValue)
                    {
                        string message = String.Format("Please enter a value between {0} and {1}", MinValue, MaxValue);
                        ThreadHelper.Forget(UIHelper.ShowAlertAsync("Invalid Value", message, "OK"));
                        return;
                    }
                    // PropertyChanged is raised once the write task ends, whether or not it
                    // succeeded, so the row reads GetValue again.
                    SetValueAsync(val).ContinueWith((t) => {
                        RaisePropertyChanged(() => CurrentValue);
                    });
                }

            }
        }

        public virtual float GetValue()
        {
            return 0;
        }
        protected virtual async Task SetValueAsync(float val)
        {
            await Task.FromResult(true);
        }


    }

    public class ReviewSessionMetaWeightViewModel : ReviewSessionMetaNumberCellViewModel
    {
        public ReviewSessionMetaWeightViewModel(Session session, string label, float min, float max)
            : base(session, label, min, max)
        {

        }

        public override float GetValue()
        {
            return Model.AthleteForSession.Weight;
        }
        protected override async Task SetValueAsync(float val)
        {

            // Skips the save when the weight is already equal under MathUtil.FloatEquals.
            if (!MathUtil.FloatEquals(Model.AthleteForSession.Weight, val))

                await Model.SetAthleteWeightAsync(val);

        }
    }



    public class ReviewSessionMetaHeightViewModel : ReviewSessionMetaNumberCellViewModel
    {
        public ReviewSessionMetaHeightViewModel(Session session, string label, float min, float max)
            : base(session, label, min, max)
        {

        }


        public override float GetValue()
        {
            return Model.AthleteForSession.Height;
        }
        protected override async Task SetValueAsync(float val)
        {
            // Height is passed on as a whole number by flooring, so 180.7 becomes 180.
            await Model.SetAthleteHeightAsync((int)Math.Floor(val));
        }



    }
}
