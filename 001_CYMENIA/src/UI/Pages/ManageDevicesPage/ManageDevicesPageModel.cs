/*
 * Backs the device management page by keeping one DeviceViewModel per device UUID from the
 * application's DeviceCentral, plus a second collection filtered by the search text. Device-change
 * events and search edits both pass through Rx buffers, so a burst of changes collapses into one
 * Refresh on the main thread. Refresh reconciles the map and Devices against DeviceCentral,
 * disposing view models whose devices vanished or became invalid, then updates FilteredDevices in
 * place. The scanner runs only while the page is showing, and disposal tears down the
 * subscription, the scanner and the remaining view models.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    public class ManageDevicesPageModel : PageViewModel<object>
    {
        /// <summary>
        /// Indexes the view models in Devices by device UUID so Refresh can match them against
        /// DeviceCentral.
        /// </summary>
        private Dictionary<Guid, DeviceViewModel> _deviceMap;
        private IDisposable _devicesChangedObserver;

        public ManageDevicesPageModel()
            : base(null)
        {
            {
                _searchFilterChanged = new Subject<string>();
                // A buffer is emitted every 2 seconds, or sooner once it holds 100 values, and
                // empty buffers are dropped. For example, typing "abc" within two seconds gives
                // one buffer of three values and a single Refresh.
                _delaySearchRefresh = _searchFilterChanged.Buffer(TimeSpan.FromSeconds(2), 100)
                    .Where(a => a.Any())
                    .ObserveOn(ThreadHelper.MainThreadContext)
                    .Subscribe(OnSearchFilterChanged, 
                        e => Log.Error("Subscribe searchFilterChanged", e));

                _deviceMap = new Dictionary<Guid, DeviceViewModel>();

                var dc = getDeviceCentral();
                if (dc != null)
                {
                    DeviceScanner = dc.CreateScanner("Manage Devices Scanner");

                    // DevicesChanged events are collected in 3-second windows; a window with at
                    // least one event triggers OnUpdateDevices, and an empty window does nothing.
                    _devicesChangedObserver = Observable.FromEventPattern(h => dc.DevicesChanged += h, h => dc.DevicesChanged -= h)
                        .Buffer(TimeSpan.FromSeconds(3))
                        .ObserveOn(SynchronizationContext.Current)
                        .Subscribe(x =>
                        {
                            if (x.Any())
                                OnUpdateDevices();
                        },
                        e => Log.Error("Subscribe devicesChangedObserver", e));
                }
            }

            Devices = new ObservableCollection<DeviceViewModel>();
            FilteredDevices = new ObservableCollection<DeviceViewModel>();

            ActionsCommand = new AsyncCommand(ShowActionsMenu);
        }

        public IBaseCommand ActionsCommand { get; private set; }
        public ObservableCollection<DeviceViewModel> Devices { get; }
        public ObservableCollection<DeviceViewModel> FilteredDevices { get; }

        private string _searchFilter = "";
        public string SearchFilter
        {
            get => _searchFilter;
            set
            {
                if (SetProperty(ref _searchFilter, value))
                    _searchFilterChanged.OnNext(_searchFilter);
            }
        }

        private bool _isEmptyNotificationVisible;
        public bool IsEmptyNotificationVisible
        {
            get => _isEmptyNotificationVisible;
            set => SetProperty(ref _isEmptyNotificationVisible, value);
        }

        private void SetBusy(bool busy)
        {
            IsBusy = busy;
            InvalidateEmpty();
        }

        private void InvalidateEmpty()
        {
            // The empty notice appears only after a refresh has finished, a search text has been
            // entered and nothing matches it; an empty list with no filter shows no notice.
            IsEmptyNotificationVisible = !IsBusy && FilteredDevices.Count <= 0 && !string.IsNullOrEmpty(SearchFilter);
        }

        private DeviceScanner _deviceScanner;
        public DeviceScanner DeviceScanner
        {
            get => _deviceScanner;
            private set
            {
                // A scanner that is being replaced or cleared is stopped first.
                if (_deviceScanner != null && _deviceScanner != value)
                    _deviceScanner.Stop();

                SetProperty(ref _deviceScanner, value);
            }
        }

        private bool _isAnyDeviceTypesEnabledForScanning;
        public bool IsAnyDeviceTypesEnabledForScanning 
        {
            get => _isAnyDeviceTypesEnabledForScanning;
            private set => SetProperty(ref _isAnyDeviceTypesEnabledForScanning, value);
        }

        private async Task ShowActionsMenu()
        {
            await Navigation.PushAsync(new DeviceScanSettingsPage());
        }

        public override void PageAppearing()
        {
            // Flipping the value before assigning the configured result makes the property pass
            // through a change, so bindings re-read it even when the result equals the previous
            // value.
            IsAnyDeviceTypesEnabledForScanning = !IsAnyDeviceTypesEnabledForScanning;
            IsAnyDeviceTypesEnabledForScanning = ConfigurationManager.Current.GetEnabledDeviceTypes().Any();

            DeviceScanner?.Start();

            OnUpdateDevices();
        }

        public override void PageDisappearing()
        {
            DeviceScanner?.Stop();
        }

        private DeviceCentral getDeviceCentral()
        {
            return VO2Application.Current?.DeviceCentral;
        }

        private readonly Subject<string> _searchFilterChanged;
        private readonly IDisposable _delaySearchRefresh;
        private void OnSearchFilterChanged(IList<string> values)
        {
            Refresh();
        }

        private void OnUpdateDevices()
        {
            // A missing scanner counts as disabled, so in that case device changes do not refresh
            // the list.
            if (DeviceScanner?.IsEnabled != true) return;
            Refresh();
        }

        private void Refresh()
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                // Busy is raised for the whole reconciliation, and the finally block clears it
                // even if an exception is thrown.
                SetBusy(true);
                try
                {
                    var deviceCentral = getDeviceCentral();
                    if (deviceCentral != null)
                    {
                        var deviceCentralDevices = deviceCentral.GetDevices();
                        // Starts as every known UUID; UUIDs are struck off as DeviceCentral
                        // reports them, and whatever remains belongs to devices no longer
                        // reported.
                        var list = _deviceMap.Keys.ToList();

                        foreach (var device in deviceCentralDevices)
                        {
                            if (_deviceMap.TryGetValue(device.UUID, out var vm))
                            {
                                if (device.IsValid && vm.Model.IsValid)
                                {
                                    list.Remove(device.UUID);
                                }
                                else
                                {
                                    // Either side being invalid drops and disposes the old view
                                    // model. If the device itself is still valid, the check below
                                    // then builds a fresh view model for the same UUID.
                                    _deviceMap.Remove(device.UUID);
                                    list.Remove(device.UUID);
                                    Devices.Remove(vm);
                                    vm?.Dispose();
                                }
                            }

                            if (device.IsValid && !_deviceMap.ContainsKey(device.UUID))
                            {
                                var model = new DeviceViewModel(device);
                                _deviceMap[device.UUID] = model;
                                Devices.Add(model);
                            }
                        }

                        foreach (var uuid in list)
                        {
                            var model = _deviceMap[uuid];
                            _deviceMap.Remove(uuid);
                            Devices.Remove(model);
                            model?.Dispose();
                        }

                        var searchFilter = SearchFilter;
                        var oldFilteredList = FilteredDevices.ToList();
                        // Case-insensitive substring match on DisplayName; for example, the filter
                        // "h10" keeps a device shown as "Polar H10", and an empty filter keeps
                        // every device.
                        var newFiltered = Devices.Where(x => string.IsNullOrEmpty(searchFilter) || x.Model.DisplayName.ToLower().Contains(searchFilter.ToLower())).ToList();

                        // remove devices
                        foreach (var device in oldFilteredList)
                        {
                            // Updated item by item instead of being replaced, so unchanged entries
                            // stay in place and newly matching ones are appended at the end.
                            if (!newFiltered.Contains(device))
                                FilteredDevices.Remove(device);
                        }

                        // add devices
                        foreach (var device in newFiltered)
                        {
                            if (!oldFilteredList.Contains(device))
                                FilteredDevices.Add(device);
                        }
                    }
                    else
                    {
                        // Without a DeviceCentral, every view model in Devices is cleared and
                        // disposed.
                        CleanupDeviceList();
                    }
                }
                finally
                {
                    SetBusy(false);
                }
            });
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            // The DevicesChanged subscription is dropped before the scanner and device view models
            // are released.
            _devicesChangedObserver?.Dispose();
            _devicesChangedObserver = null;

            DeviceScanner?.Dispose();
            DeviceScanner = null;

            CleanupDeviceList();
        }

        private void CleanupDeviceList()
        {
            // Copied before Clear, so each view model is removed from the bound collection before
            // it is disposed.
            var devices = Devices.ToArray();
            Devices.Clear();
            foreach (var device in devices)
                device?.Dispose();
        }
    }
}
