/*
 * Wraps one device's metadata for display as a name and a detail text: identifying fields in
 * parentheses, the user's description, then a comma-separated list of the measurement types that
 * device recorded.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Data.Model;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewDevices
{
    public class DevceInfoViewModel
        : ViewModel<DeviceMeta>
    {
        private string _measurementTypes;

        public DevceInfoViewModel(DeviceMeta model, List<string> measurementTypes)
            : base(model)
        {
            // Joined once at construction, so later changes to the passed list don't show in
            // Detail; an empty list leaves the last line blank.
            _measurementTypes = String.Join(", ", measurementTypes.ToArray());
        }

        public String Name => Model.DisplayName.ToString();

        public String Detail =>
            $"({Model.ModelNumber} {Model.SystemID} {Model.Extra} {Model.ManufacturerName})\n" +
            $"{Model.UserDescription}\n\n" +
            $"{_measurementTypes}";
    }
}
