/*
 * Shows the devices reported by the device central as view models, narrows them by a search text,
 * and runs a scanner while the page is visible. Two reactive pipelines lead to Refresh:
 * device-change events batched over three seconds, and search-text edits batched over two seconds
 * or 100 edits. Refresh first brings a UUID-keyed map and Devices into line with the central, then
 * updates FilteredDevices in place. PageAppearing starts the scanner and refreshes,
 * PageDisappearing stops it, and disposal releases the subscription, scanner and view models.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Humanizer;
using CYMENIA.Common;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.CommunityToolkit.Helpers;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
	public class ManageDevicesPageModel : PageViewModel<object>
	{
		/// <summary>
		/// Keyed by device UUID so each device keeps one view model across refreshes; Refresh
		/// changes it together with Devices.
		/// </summary>
		private readonly Dictionary<Guid, DeviceViewModel> _deviceMap = new Dictionary<Guid, DeviceViewModel>();

		private IDisposable _devicesChangedObserver;

		private readonly Subject<string> _searchFilterChanged;
		private string _searchFilter = "";
		private readonly IDisposable _delaySearchRefresh;

		public ManageDevicesPageModel() :
			base(null)
		{
			_searchFilterChanged = new Subject<string>();
			// Buffer emits after two seconds or 100 values, whichever comes first, and empty
			// windows are dropped, so typing "abc" quickly gives one list of three strings and a
			// single Refresh.
			_delaySearchRefresh = _searchFilterChanged.Buffer(TimeSpan.FromSeconds(2), 100)
				.Where(a => a.Any())
				.ObserveOn(ThreadHelper.MainThreadContext)
				.Subscribe(OnSearchFilterChanged, (e) =>
				{
					Log.Error("Subscribe searchFilterChanged", e);
				});

			var dc = getDeviceCentral();
			if (dc != null)
			{
				DeviceScanner = dc.CreateScanner("Manage Devices Scanner");
				// Changes arriving within three seconds are handled as one batch, and only a
				// non-empty batch calls OnUpdateDevices, on the synchronization context current
				// when the constructor ran.
				_devicesChangedObserver = Observable
					.FromEventPattern(h => dc.DevicesChanged += h, h => dc.DevicesChanged -= h)
					.Buffer(TimeSpan.FromSeconds(3))
					.ObserveOn(SynchronizationContext.Current)
					.Subscribe(x =>
					{
						if (x.Any())
						{
							OnUpdateDevices();
						}
					}, (e) =>
					{
						Log.Error("Subscribe devicesChangedObserver", e);
					});
			}

			Devices = new ObservableCollection<DeviceViewModel>();
			FilteredDevices = new ObservableCollection<DeviceViewModel>();

			ActionsCommand = new AsyncCommand(ShowActionsMenu);
		}

		public IBaseCommand ActionsCommand { get; private set; }

		public ObservableCollection<DeviceViewModel> Devices { get; }

		public ObservableCollection<DeviceViewModel> FilteredDevices { get; }

		public string SearchFilter
		{
			get => _searchFilter;
			set
			{
				// Only an actual change is pushed into the pipeline, so assigning the same text
				// again triggers no refresh.
				if (SetProperty(ref _searchFilter, value))
				{
					_searchFilterChanged.OnNext(_searchFilter);
				}
			}
		}

		private bool _isEmptyNotificationVisible;
		public bool IsEmptyNotificationVisible
		{
			get => _isEmptyNotificationVisible;
			set => SetProperty(ref _isEmptyNotificationVisible, value);
		}

		public override void OnInvalidateIsBusy()
		{
			base.OnInvalidateIsBusy();
			InvalidateEmpty();
		}

		private void InvalidateEmpty()
		{
			// The notice appears only when a non-empty search has finished with no matches; an
			// empty filter with no devices leaves it hidden.
			IsEmptyNotificationVisible = !IsBusy && FilteredDevices.Count == 0 && !string.IsNullOrEmpty(SearchFilter);
		}

		private DeviceScanner _deviceScanner;
		public DeviceScanner DeviceScanner
		{
			get => _deviceScanner;
			private set
			{
				// Replacing or clearing the scanner stops the previous one, while assigning the
				// same instance leaves it running.
				if (_deviceScanner != null && _deviceScanner != value)
				{
					_deviceScanner.Stop();
				}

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
			await NavigationUtil.PushAsync(Navigation, new DeviceScanSettingsPage(), false);
		}

		public override void PageAppearing()
		{
			// Inverting first means at least one of the two assignments changes the stored value
			// on every appearance, even when the enabled device types are the same as before.
			IsAnyDeviceTypesEnabledForScanning =
				!IsAnyDeviceTypesEnabledForScanning;
			IsAnyDeviceTypesEnabledForScanning =
				ConfigurationManager.Current.GetEnabledDeviceTypes().Any();

			DeviceScanner?.Start();
			OnUpdateDevices();
		}

		public override void PageDisappearing()
		{
			DeviceScanner?.Stop();
		}

		private DeviceCentral getDeviceCentral()
		{
			return DefaultServiceLocator.Get<DeviceCentral>();
		}

		private void OnSearchFilterChanged(IList<string> values)
		{
			Refresh();
		}

		private void OnUpdateDevices()
		{
			// Device events are ignored unless a scanner exists and reports IsEnabled; search
			// edits call Refresh directly and skip this check.
			if (DeviceScanner?.IsEnabled != true)
			{
				return;
			}

			Refresh();
		}

		private void Refresh()
		{
			// All collection changes happen on the main thread inside a busy scope, so IsBusy
			// stays set while the lists are rebuilt.
			ThreadHelper.RunOnMainThread(() =>
			{
				using (BeginBusy())
				{
					var dc = getDeviceCentral();
					if (dc != null)
					{
						// Every key starts as a removal candidate; keys the central still reports
						// as valid, or already removed in the loop, are struck out, and whatever
						// remains after the loop is removed and disposed.
						var devicesLeftInList = _deviceMap.Keys.ToList();
						foreach (var d in dc.GetDevices())
						{
							if (_deviceMap.TryGetValue(d.UUID, out var vm))
							{
								// A device is kept only while both the central's object and the
								// view model's model are valid; otherwise its view model is
								// removed and disposed.
								if (d.IsValid && vm.Model.IsValid)
								{
									devicesLeftInList.Remove(d.UUID);
								}
								else
								{
									devicesLeftInList.Remove(d.UUID);
									_deviceMap.Remove(d.UUID);
									Devices.Remove(vm);
									vm?.Dispose();
								}
							}

							// If a device was dropped just above but the central's object is still
							// valid, it gets a fresh view model here.
							if (d.IsValid && !_deviceMap.ContainsKey(d.UUID))
							{
								var vm2 = new DeviceViewModel(d);
								_deviceMap[d.UUID] = vm2;
								Devices.Add(vm2);
							}
						}

						foreach (var uuid in devicesLeftInList)
						{
							var vm = _deviceMap[uuid];
							_deviceMap.Remove(uuid);
							Devices.Remove(vm);
							vm?.Dispose();
						}

						// A case-insensitive substring match on DisplayName, so "sen" matches
						// "Temp Sensor"; an empty filter keeps every device.
						var filter = SearchFilter;
						var filteredDevices = FilteredDevices.ToList();
						var filterDevices = Devices
							.Where(x =>
							{
								return string.IsNullOrEmpty(filter) ||
									   x.Model.DisplayName.ToLower().Contains(filter.ToLower());
							})
							.ToList();

						// FilteredDevices is edited in place, so only changed items raise
						// notifications; new matches are appended, so their order can differ from
						// Devices.
						foreach (var vm in filteredDevices)
						{
							if (!filterDevices.Contains(vm))
							{
								FilteredDevices.Remove(vm);
							}
						}

						foreach (var vm in filterDevices)
						{
							if (!filteredDevices.Contains(vm))
							{
								FilteredDevices.Add(vm);
							}
						}
					}
					else
					{
						CleanupDeviceList();
					}
				}
			});
		}

		protected override void OnDispose(bool disposing)
		{
			base.OnDispose(disposing);
			// The event subscription is released first, so no later device batch reaches
			// OnUpdateDevices during teardown.
			_devicesChangedObserver?.Dispose();
			_devicesChangedObserver = null;
			DeviceScanner?.Dispose();
			DeviceScanner = null;
			CleanupDeviceList();
		}

		private void CleanupDeviceList()
		{
			// Items are copied first so they can still be disposed after Devices is cleared.
			var arr = Devices.ToArray();
			Devices.Clear();
			foreach (var device in arr)
			{
				device?.Dispose();
			}
		}
	}
}
