/*
 * Builds Xamarin.Forms table cells for editing protocol meta fields. CreateViewModel chooses an
 * editor view model from the field's value type: a float gets a numeric editor, an enum gets a
 * picker, and anything else, including a null ValueType, gets a text editor. Each editor's setter
 * writes the value back into the field and then marks the session's ProtocolPlan as modified.
 * Create builds the cell type that matches the view model's runtime type and binds the view model
 * to it, otherwise returning a read-only row with a name label and a value label.
 */
using System;
using System.Reflection;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.Protocols;
using CYMENIA.UI.ViewCells;
using Xamarin.Forms;
using CYMENIA.UI.ViewModels;
using CYMENIA.IO;
using System.Collections.Generic;
using System.Linq;
using Xamarin.CommunityToolkit.Effects;

namespace CYMENIA.UI.Pages.ProtocolPage
{
	public static class ProtocolFieldEntryFactory
	{
		public static Cell Create(ProtocolIntensityType intensityType, IProtocolMetaField field, CYMENIA.Data.Model.SessionMeta sessionMeta)
		{
			var viewModel = CreateViewModel(intensityType, field, sessionMeta);

			// The view model becomes the cell's BindingContext, so the cell's bindings read and
			// write through the getter and setter delegates built in CreateViewModel.
			if (viewModel is NumberViewCellViewModel numberViewModel)
			{
				var cell = new NumberViewCell();

				cell.BindingContext = viewModel;
				return cell;
			}
			else if (viewModel is ValuePickerViewCellViewModel pickerViewModel)
			{
				var cell = new ValuePickerViewCell();

				cell.BindingContext = viewModel;

				return cell;
			}
			else if (viewModel is TextViewCellViewModel textViewModel)
			{
				var cell = new TextViewCell();

				cell.BindingContext = viewModel;

				return cell;
			}

			// This fallback row only displays the field. The left label shows the field title
			// followed by a colon, and the right label shows the value's ToString, or an empty
			// string when the value is null.
			var layout = new StackLayout()
			{
				Orientation = StackOrientation.Horizontal,
				BackgroundColor = Color.Transparent,
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Padding = new Thickness(20, 8)
			};

			var nameLabel = new Label()
			{
				HorizontalTextAlignment = TextAlignment.Start,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.Start,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent,
				Text = ProtocolHelper.GetMetaFieldTitle(field.Type) + ":"
			};

			var fieldValue = field.Value;

			var valueLabel = new Label()
			{
				HorizontalTextAlignment = TextAlignment.End,
				VerticalTextAlignment = TextAlignment.Center,
				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				BackgroundColor = Color.Transparent,
				Text = string.Format("{0}", (fieldValue != null ? fieldValue.ToString() : ""))
			};

			layout.Children.Add(nameLabel);
			layout.Children.Add(valueLabel);

			return new ViewCell()
			{
				View = layout
			};
		}

		/// <summary>
		/// sessionMeta must be non-null here, because the unit lookup reads
		/// sessionMeta.AthleteForSession.WeightUnit before any editor is created.
		/// </summary>
		public static ViewModel CreateViewModel(ProtocolIntensityType intensityType, IProtocolMetaField field, CYMENIA.Data.Model.SessionMeta sessionMeta)
		{
			string labelText = ProtocolHelper.GetMetaFieldTitle(field.Type);

			var metaUnit = DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(intensityType, sessionMeta.AthleteForSession.WeightUnit, field.Type);
			var measureUnitLabel = CYMENIA.Common.Data.TypeExtensions.MeasurementUnitNames.GetShortLabel(metaUnit);

			// With title T and short unit label U, the label becomes "T (U)". A null or empty unit
			// label leaves the bare title.
			if (!string.IsNullOrEmpty(measureUnitLabel))
			{
				labelText += " (" + measureUnitLabel + ")";
			}

            if (field.ValueType != null)
            {
                if (typeof(float).Equals(field.ValueType))
                {
                    // The field type supplies the numeric editor's allowed range and decimal
                    // places. The getter falls back to 0 when the field holds no value.
                    ProtocolHelper.GetMetaFieldMinMax(field.Type, out float minValue, out float maxValue, out int decimals);

                    return new NumberViewCellViewModel(labelText, 
                                                       minValue,
                                                       maxValue,
                                                       decimals,
                        () => field.GetValueOrDefault<float>(0f),
                        (x)=> {
                            field.SetValue(x);
                            // MarkModified runs after SetValue, so the session is flagged only
                            // once the new value has been stored.
                            sessionMeta?.MarkModified(nameof(CYMENIA.Data.Model.SessionMeta.ProtocolPlan));

                        });
                }
                else if (field.ValueType.GetTypeInfo().IsEnum)
                {
                    // The generic accessors cannot be called with a type known only at runtime.
                    // They are therefore looked up by name and closed over field.ValueType.
                    // FirstOrDefault takes the first method with each name.
                    var setMethodRuntime = typeof(IProtocolMetaField).GetRuntimeMethods().Where(x => x.Name == "SetValue").FirstOrDefault();
                    var getMethodRuntime = typeof(IProtocolMetaField).GetRuntimeMethods().Where(x => x.Name == "GetValueOrDefault").FirstOrDefault();

                    AssertUtil.IsTrue(setMethodRuntime != null);
                    AssertUtil.IsTrue(getMethodRuntime != null);

                    // For an enum, Activator.CreateInstance yields the zero-valued member. It
                    // serves as the default passed to GetValueOrDefault.
                    var defVal = Activator.CreateInstance(field.ValueType);
                    var setMethod = setMethodRuntime.MakeGenericMethod(field.ValueType);
                    var getMethod = getMethodRuntime.MakeGenericMethod(field.ValueType);

                    var curValue = getMethod.Invoke(field, new object[] { defVal });

                    ValuePickerItem selectedItem = null;

                    var availableItems = ProtocolHelper.GetMetaFieldAvailableValues(field.Type, field.ValueType, sessionMeta.AthleteForSession.WeightUnit);

                    List<ValuePickerItem> items = new List<ValuePickerItem>();

                    foreach (var val in availableItems)
                    {
                        var item = new ValuePickerItem(ProtocolHelper.GetMetaFieldValueLabel(field.Type, val, sessionMeta.AthleteForSession.WeightUnit), val);

                        items.Add(item);

                        // Boxed values are compared with Equals, and only the first match is
                        // selected. If no available value equals the current one, the picker
                        // starts with no selection.
                        if (selectedItem == null && val.Equals(curValue))
                        {
                            selectedItem = item;
                        }
                    }

                    return new ValuePickerViewCellViewModel(labelText, items,
                        selectedItem,
                        (x) => {

                            // x is passed through reflection to SetValue<T>. MethodInfo.Invoke
                            // throws if x cannot be converted to field.ValueType.
                            setMethod.Invoke(field, new object[] { x });
                            sessionMeta?.MarkModified(nameof(CYMENIA.Data.Model.SessionMeta.ProtocolPlan));
                        });
                }
            }

            // Non-float, non-enum and untyped fields are edited as text, and an unset value reads
            // as an empty string.
            return new TextViewCellViewModel(labelText, 
                () => field.GetValueOrDefault<string>(string.Empty),
                (x) => {
                    field.SetValue(x);
                    sessionMeta?.MarkModified(nameof(CYMENIA.Data.Model.SessionMeta.ProtocolPlan));

                });
        }
	}
}
