/*
 * Shows a session's summary as a table and rebuilds it each time the page appears. OnAppearing
 * asks the view model to reload the session, then runs Setup on the main thread with the loaded
 * model. Setup shows read-only rows for timing and VO2 settings, a refreshed Notes cell, editable
 * protocol meta-field cells, and one read-only section per protocol phase. Rows that Setup adds
 * outside the read-only section are tracked in two lists, so the next Setup can remove them first
 * and repeated appearances do not duplicate rows. OnDisappearing clears BindingContext, and
 * OnAppearing restores it from the stored view model.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.IO;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Pages.ReviewSessionPage;
using CYMENIA.UI.Tabs.Record.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
    [XamlFilePath("UI/Pages/RecordPage/Summary/FinishSessionPage.xaml")]
    public partial class FinishSessionPage : BasePage
    {
        #region [-----FIELDS-----]

        /// <summary>
        /// Sections that Setup added to tableRoot, so the next Setup can take them out again.
        /// </summary>
        private List<TableSection> _dynamicSections = new List<TableSection>();
        /// <summary>
        /// Protocol cells that Setup added to EditableTableSection. That section is not cleared as
        /// a whole, so only these tracked cells are removed on rebuild.
        /// </summary>
        private List<Cell> _dynamicCells = new List<Cell>();
        /// <summary>
        /// Kept apart from BindingContext because OnDisappearing sets BindingContext to null and
        /// OnAppearing needs the same instance back.
        /// </summary>
        private FinishSessionViewModel _viewModel;

        #endregion

        #region [-----CTOR-----]

        public FinishSessionPage(string sessionIdentifier)
        : base("Finish Session Page")
        {
            BindingContext = _viewModel = new FinishSessionViewModel(sessionIdentifier);

            InitializeComponent();
        }

        #endregion

        #region [-----OVERRIDES-----]

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // OnDisappearing clears BindingContext, so it is restored here before reloading.
            if (BindingContext == null)
            {
                BindingContext = _viewModel;
            }

            if (BindingContext is FinishSessionViewModel viewModel)
            {
                // ContinueWith runs whether the reload succeeded or faulted, and not necessarily
                // on the UI thread. That is why Setup is sent to the main thread, and why it must
                // accept a null Model.
                viewModel
                    .ReLoadSessionAsync()
                    .ContinueWith(task =>
                    {
                        ThreadHelper.RunOnMainThread(
                            () =>
                            {
                                Setup(viewModel.Model);
                            });
                    });
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            BindingContext = null;
        }

        #endregion

        #region [-----METHODS-----]

        /// <summary>
        /// Clears the previous dynamic rows before adding new ones. A null session leaves only the
        /// static rows, and the Notes cell's context is left as it was.
        /// </summary>
        private void Setup(Session session)
        {
            // Each tracked cell is removed only if the section still holds it.
            foreach (var cell in _dynamicCells)
            {
                if (EditableTableSection.Contains(cell))
                {
                    EditableTableSection.Remove(cell);
                }
            }

            foreach (var section in _dynamicSections)
            {
                tableRoot.Remove(section);
            }

            _dynamicCells.Clear();
            _dynamicSections.Clear();

            ReadOnlyTableSection.Clear();

            if (session == null)
            {
                return;
            }

            // "d" gives the short date and "T" the long time in the current culture. A null
            // StartTime passes null, which leaves the value label empty.
            AddReadonlyEntry(ReadOnlyTableSection, "Date", session.StartTime?.ToString("d"));
            AddReadonlyEntry(ReadOnlyTableSection, "StartTime", session.StartTime?.ToString("T"));
            // For example, 1 h 5 min 3 s is shown as 01:05:03.
            AddReadonlyEntry(ReadOnlyTableSection, "Elapsed Time", session.ElapsedTime.ToString(@"hh\:mm\:ss"));

            // A new cell view model is made on every rebuild. Its two-way binding to Model.Notes
            // writes edits back to the session, and the length limit comes from the session meta.
            NotesViewCell.BindingContext = new ReviewSessionMetaMultilineTextCellViewModel(
                session,
                "Notes",
                new Binding("Model.Notes", BindingMode.TwoWay),
                true,
                Keyboard.Default,
                session.Meta.NotesMaxLength);

            // Each VO2 row appears only when that meta value is set.
            if (session.Meta.VO2VenturiSize != null)
            {
                AddReadonlyEntry(ReadOnlyTableSection, "VO2 User Piece Size", session.Meta.VO2VenturiSize.ToString());
            }

            if (session.Meta.VO2MaskSize != null)
            {
                AddReadonlyEntry(ReadOnlyTableSection, "VO2 Mask Size", session.Meta.VO2MaskSize.ToString());
            }

            if (session.Meta.VO2VolumeCorrectionMode != null)
            {
                AddReadonlyEntry(ReadOnlyTableSection, "VO2 Volume Correction", session.Meta.VO2VolumeCorrectionMode.ToString());
            }

            if (session.HasProtocolPlan)
            {
                var planSection = new TableSection("Test Protocol");
                _dynamicSections.Add(planSection);

                // The plan section goes into the table before any phase section, so phases follow
                // it in plan order.
                tableRoot.Add(planSection);

                var planTitle = ProtocolHelper.GetPlanTitle(session.Meta.ProtocolPlan.Type);

                AddReadonlyEntry(planSection, "Type", planTitle);

                var intensityType = session.Meta.ProtocolPlan.IntensityType;
                foreach (var metaField in session.Meta.ProtocolPlan.MetaFields)
                {
                    // Meta fields go into the editable section, not the plan section, because they
                    // are meant to be changed here.
                    AddProtocolFieldEntry(EditableTableSection, intensityType, metaField, session.Meta);
                }

                foreach (var phase in session.Meta.ProtocolPlan.Phases)
                {
                    // Each phase gets its own section, filled with its settings before it joins
                    // the table.
                    var section = new TableSection(ProtocolHelper.GetPhaseTitle(phase.PhaseType));
                    _dynamicSections.Add(section);

                    foreach (var setting in phase.Settings)
                    {
                        var title = ProtocolHelper.GetSettingTitle(intensityType, phase.PhaseType, setting.Type);
                        var value = DisplayMeasurementUnitHelper.GetFormattedDisplayValue(setting, intensityType);

                        AddReadonlyEntry(section, title, value);
                    }

                    tableRoot.Add(section);
                }
            }
        }

        /// <summary>
        /// Adds one row with the label and a colon on the left and the value right-aligned.
        /// </summary>
        private void AddReadonlyEntry(TableSection section, string label, string value)
        {
            var container = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 8)
            };

            var titleLabel = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                Text = label + ":",
            };

            var valueLabel = new Label
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                Text = value
            };

            container.Children.Add(titleLabel);
            container.Children.Add(valueLabel);

            var cell = new ViewCell
            {
                View = container
            };

            section.Add(cell);
        }

        /// <summary>
        /// The factory may return null for a field. In that case nothing is added or tracked, and
        /// null is returned.
        /// </summary>
        private Cell AddProtocolFieldEntry(TableSection section, ProtocolIntensityType intensityType, IProtocolMetaField field, SessionMeta meta)
        {
            var cell = ProtocolFieldEntryFactory.Create(intensityType, field, meta);

            if (cell != null)
            {
                section.Add(cell);
                _dynamicCells.Add(cell);
            }

            return cell;
        }

        #endregion
    }
}
