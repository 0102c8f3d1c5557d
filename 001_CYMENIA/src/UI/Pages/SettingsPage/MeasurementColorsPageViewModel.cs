/*
 * Builds one display row per measurement type, pairing its display name with the color assigned to
 * that type on the breath channel, converted to a Xamarin.Forms color for binding.
 */
using System;
using System.Collections.Generic;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.SettingsPage
{
	public class MeasurementColorsPageViewModel : BaseObservableObject
	{
		public MeasurementColorsPageViewModel()
		{
            Items = new List<ItemViewModel>();

			foreach(MeasurementType value in Enum.GetValues(typeof(MeasurementType)))
			{
				// The color is always looked up for the breath channel, whatever channels a type
				// also appears on.
				var color = MeasurementTypeColors.Color(MeasurementIdentifier.Create(MeasurementChannel.Breath, value));
				ItemViewModel vm = new ItemViewModel() {
					Name = MeasurementTypeNames.DisplayName(value),
					Color = Color.FromRgba((int)color.Red,(int)color.Green,(int)color.Blue,(int)color.Alpha),

				};

				Items.Add(vm);
			}
		}

		public List<ItemViewModel> Items { get; }

		public class ItemViewModel {
            public string Name { get; set; }
			public Color Color { get; set; }
		}
	}
}
