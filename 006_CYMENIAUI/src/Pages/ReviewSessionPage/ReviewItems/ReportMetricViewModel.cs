/*
 * Holds one labelled report metric with its units, raw value and display text, reformatting the
 * text whenever the numeric value changes.
 */
using CYMENIA.Common.Reporting.Reports.RmrReport;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{

    public class ReportMetricViewModel : ViewModel
    {
        private  string _label;

        private string _unitsLabel;

        private double _value;

        private string _formattedValue;

        private string _valueFormat;

        /// <summary>
        /// A new metric shows "-" until Value is set to something of at least 1.
        /// </summary>
        public ReportMetricViewModel(string label, string unitLabel = "", string format = "#.##")
        {
            _label = label;
            _unitsLabel = unitLabel;
            _value = 0;
            _formattedValue = "-";
            _valueFormat = format;
        }

        public string Label
        {
            get => _label;
            set => SetProperty(ref _label, value);
        }

        public string UnitsLabel
        {
            get => _unitsLabel;
            set => SetProperty(ref _unitsLabel, value);
        }

        public double Value
        {
            get => _value;
            set
            {
                var valueChanged = SetProperty(ref _value, value);
                if (valueChanged)
                {
                    // Values below 1, including 0 and negatives, display as "-"; otherwise the
                    // format applies, so 72.456 with "#.##" becomes "72.46".
                    FormattedValue = Value < 1 ? "-" : Value.ToString(_valueFormat);
                }
            }
        }

        public string FormattedValue
        {
            get => _formattedValue;
            set => SetProperty(ref _formattedValue, value);
        }

        public string ValueFormat
        {
            get => _valueFormat;
            // Changing the format does not reformat the current text; it only affects the next
            // value change.
            set => _valueFormat = value;
        }
    }

}
