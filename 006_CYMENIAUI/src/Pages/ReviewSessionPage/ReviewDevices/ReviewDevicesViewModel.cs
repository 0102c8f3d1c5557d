/*
 * Builds the device entries shown when reviewing a session. When the session model changes, the
 * old list is cleared and UpdateModel rebuilds it. For each device in the session metadata, it
 * gathers the short names of the measurements whose device identifiers include that device,
 * compared case-insensitively. It then wraps each device and its names in a DevceInfoViewModel.
 * The selector made in the constructor supplies the cell used for every entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewDevices
{
    public class ReviewDevicesViewModel : PageViewModel<Session>
    {
        private IList<DevceInfoViewModel> _items;

        public ReviewDevicesViewModel(Session session)
            : base(session)
        {
            ItemTemplateSelector = new ReviewDevicesDataTemplateSelector();
        }

        public IList<DevceInfoViewModel> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        public DataTemplateSelector ItemTemplateSelector { get; }

        protected override void OnModelChanged(Session newModel, Session oldModel)
        {
            if (oldModel != null)
            {
                Items = null;
            }

            base.OnModelChanged(newModel, oldModel);

            if (newModel != null)
            {
                UpdateModel(newModel);
            }
        }

        public void UpdateModel(Session model)
        {
            var list = new List<DevceInfoViewModel>();

            foreach (var item in model.Meta.Devices)
            {
                var measurementTypes = new List<string>();

                foreach (var datum in model.Data.Measurements)
                {
                    // Measurements with no identifier list are skipped rather than matched to any
                    // device.
                    if (datum.DeviceIdentifiers != null)
                    {
                        // A measurement naming the device twice adds its type once, but two
                        // measurements of the same type add that name twice.
                        if (datum.DeviceIdentifiers.Where(x => StringComparer.OrdinalIgnoreCase.Compare(item.Identifier, x) == 0).Any())
                        {
                            measurementTypes.Add(datum.MeasurementIdentifier.ShortDisplayName());
                        }
                    }
                }

                list.Add(new DevceInfoViewModel(item, measurementTypes));
            }

            // The list is built fully first and then set in one assignment, so Items is never seen
            // half-filled.
            Items = list;
        }
    }
}
