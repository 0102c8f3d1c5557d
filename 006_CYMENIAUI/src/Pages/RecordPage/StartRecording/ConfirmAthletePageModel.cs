/*
 * Shows the current athlete's profile before recording starts, filling display strings from
 * AthleteProfileManager each time the page is shown and notifying the bindings. Moving forward
 * warns when the athlete's weight is zero, and the change command cancels the flow and opens the
 * athletes tab.
 */
using System.Threading.Tasks;
using Humanizer;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
	internal class ConfirmAthletePageModel : BaseStartRecordingPageModel
	{
		public ConfirmAthletePageModel() : base("Confirm Athlete")
		{
			ChangeCommand = new AsyncCommand(OnChangeCommandAsync);
		}

		public IBaseCommand ChangeCommand { get; }
		public string AthleteName { get; private set; }
		public string HeightValue { get; private set; }
		public string WeightValue { get; private set; }
		public string SexValue { get; private set; }
		public string AgeValue { get; private set; }

		public override async Task ShowAsync()
		{
			await base.ShowAsync();
			// Runs after the base show, so the values are re-read on every show and pick up edits
			// made elsewhere.
			UpdateData();
		}

		public override async Task<bool> PrepareToHideAsync(bool navigateBack)
		{
			// Only forward navigation gets the alert, and the alert never stops the page from
			// hiding.
			if (!navigateBack)
			{
				var athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
				if (athlete != null && MathUtil.IsZero(athlete.Weight))
				{
					await UIHelper.ShowAlertAsync("Athlete Weight", "For accurate calculations please enter the athletes weight in the athlete details.", "OK");
				}
			}
			return await base.PrepareToHideAsync(navigateBack);
		}

		void UpdateData()
		{
			var athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
			AthleteName = ValidateValue(athlete?.Name);
			HeightValue = ValidateValue(athlete?.HeightAndUnits);
			WeightValue = ValidateValue(athlete?.WeightAndUnits);
			SexValue = ValidateValue(athlete?.Sex.ToString());
			AgeValue = ValidateValue(athlete?.Age);
			RaisePropertyChanged(nameof(AthleteName));
			RaisePropertyChanged(nameof(HeightValue));
			RaisePropertyChanged(nameof(WeightValue));
			RaisePropertyChanged(nameof(SexValue));
			RaisePropertyChanged(nameof(AgeValue));
		}

		string ValidateValue(string value)
		{
			// A null or empty value is shown as "-".
			return string.IsNullOrEmpty(value) ? "-" : value;
		}

		string ValidateValue(int? value)
		{
			// A null, zero or negative value fails the lifted comparison, so it shows "-".
			return value > 0 ? value.ToString() : "-";
		}

		async Task OnChangeCommandAsync()
		{
			GoCancel();
			// If the main page is not a RootPage, the flow is only cancelled.
			if (Xamarin.Forms.Application.Current.MainPage is RootPage.RootPage rootPage)
				await rootPage.ShowAthletesTabAsync();
		}
	}
}
