/*
 * Builds the list of session marks shown when a session is reviewed. When the page model changes,
 * the old list is dropped and UpdateModel filters the session's log data down to entries whose
 * type is a session mark, wrapping each one in a SessionMarkViewModel. Each row formats its time
 * and a detail line from the log item's type, value and detail text. The template selector created
 * in the constructor maps these rows to their cell.
 */
using System.Collections.Generic;
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using System.Linq;
using Xamarin.Forms;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewSessionMarks
{
    public class ReviewSessionMarksViewModel : PageViewModel<Session>
    {
        private IList<SessionMarkViewModel> _items;

        public ReviewSessionMarksViewModel(Session session)
            : base(session)
        {
            ItemTemplateSelector = new ReviewSessionMarksDataTemplateSelector();
        }

        public IList<SessionMarkViewModel> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public DataTemplateSelector ItemTemplateSelector { get; }

        /// <summary>
        /// Items is cleared only when there was a previous model. A null new model leaves the list
        /// cleared rather than rebuilt.
        /// </summary>
        protected override void OnModelChanged(Session newModel, Session oldModel)
        {
            if (oldModel != null)
            {
                Items = null;
            }

            base.OnModelChanged(newModel, oldModel);

            if(newModel != null)
            {
                UpdateModel(newModel);
            }
        }

        /// <summary>
        /// Expects model and its Data.LogData to be non-null. It always replaces Items with a new
        /// list that keeps the log's order.
        /// </summary>
        public void UpdateModel(Session model)
        {
            Items = model.Data.LogData.Where(x => x.Type.IsSessionMark())
                            .Select(x => new SessionMarkViewModel(x)).ToList();
        }
    }

    public class SessionMarkViewModel : ViewModel<CYMENIA.Data.Model.SessionLogItem>
    {
        public SessionMarkViewModel(CYMENIA.Data.Model.SessionLogItem model) :
            base(model)
        {

        }

        public string Time => Model.Time.ToString();

        /// <summary>
        /// Session-mark types show "name: value". A pause with a zero value shows only its detail
        /// text, or an empty string when that text is null. Every other type, including a pause
        /// with a value, shows "detail: value". For example, a lactate mark shows its type's
        /// display name, a colon and the formatted value.
        /// </summary>
        public string Detail
        {
            get
            {
                var dec = Model.Type.Decimals();
                string type = Model.Type.DisplayName();
                var val = Model.Type.FormattedValue(Model.Value);
                switch (Model.Type)
                {
                    case MeasurementRecordType.SessionMarkNumber:
                    case MeasurementRecordType.SessionMarkLactate:
                    case MeasurementRecordType.SessionMarkRPE:
                    case MeasurementRecordType.SessionMarkSPO2:
                        return $"{type}: {val}";
                    case MeasurementRecordType.SessionPause:
                        if (MathUtil.IsDoubleZero(Model.Value))
                            return Model.Detail ?? "";
                        return $"{Model.Detail}: {val}";
                    default:
                        return $"{Model.Detail}: {val}";
                }
            }
        }
    }
}
