/*
 * Shows a summary table for one session: read-only rows for its times, athlete and VO2 settings,
 * bound activity-type and notes cells, and, when the session has a protocol plan, a plan section,
 * the plan's editable meta-field cells and one section per phase. Each time the page appears it
 * makes sure a view model is bound, reloads the session asynchronously and then runs Setup on the
 * main thread. Setup first removes every section and cell it added on an earlier run, which are
 * tracked in the two lists, and then rebuilds them from the reloaded session.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.IO;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using CYMENIA.UI.Tabs.Record.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
    public partial class FinishSessionPage : BasePage
    {
        // Track all created TableSection instances so we can remove them and avoid duplicates
        readonly List<TableSection> _dynamicSections = new List<TableSection>();
        /// <summary>
        /// Only the protocol field cells added to EditableTableSection are tracked here, so Setup
        /// removes just those instead of clearing that section the way it clears the read-only one.
        /// </summary>
        readonly List<Cell> _dynamicCells = new List<Cell>();
        /// <summary>
        /// Kept so OnAppearing can build a new view model after OnDisappearing has cleared the
        /// binding context.
        /// </summary>
        readonly string _sessionIdentifier;

        public FinishSessionPage(string sessionIdentifier)
            : base("Finish Session Page")
        {
            InitializeComponent();

            _sessionIdentifier = sessionIdentifier;
            BindingContext = new FinishSessionViewModel(sessionIdentifier);
        }

        protected override void OnAppearing()
        {
            // The view model disposes itself when the page disappears, so a page shown again gets
            // a new one, set before the base tells it the page appears.
            if (BindingContext == null)
            {
                BindingContext = new FinishSessionViewModel(_sessionIdentifier);
            }

            base.OnAppearing();

            var viewModel = BindingContext as FinishSessionViewModel;
            // The continuation runs whether the reload completed, faulted or was canceled, and it
            // is not bound to the UI thread, so Setup, which edits the table, is marshalled with
            // RunOnMainThread.
            viewModel?
                .ReLoadSessionAsync()
                    .ContinueWith(task =>
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            Setup();
                        });
                    });
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Clearing the binding context here releases the view model while away; OnAppearing
            // sets a new one before the reload and Setup.
            BindingContext = null;
        }

        void Setup()
        {
            Session? session = null;
            // Reads the binding context when Setup actually runs; if the page disappeared before
            // the reload finished, it is null and Setup stops at the logged error.
            FinishSessionViewModel? model = this.BindingContext as FinishSessionViewModel;
            if (model != null)
            {
                session = model.Model;
            }

            if(session == null)
            {
                Log.Error("session is null during finish session page setup.");
                return;
            }    

            // Remove cells we previously created from the editable section
            foreach (var cell in _dynamicCells)
            {
                if (EditableTableSection.Contains(cell))
                {
                    EditableTableSection.Remove(cell);
                }
            }

            // Remove protocol sections and fields we previously created
            foreach (var tableSection in _dynamicSections)
            {
                this.tableRoot.Remove(tableSection);
            }

            // The lists are cleared only after both removal loops, so the next Setup starts from
            // empty; without this every appearance would try to remove stale items again and the
            // lists would keep growing.
            _dynamicCells.Clear();
            _dynamicSections.Clear();

            // Clear removes every row in the read-only section, so all of its entries are added
            // again below.
            ReadOnlyTableSection.Clear();

            // "d" and "T" are the current culture's short date and long time patterns; a null
            // StartTime passes null and leaves the value label empty.
            AddReadonlyEntry(ReadOnlyTableSection, "Date", session.StartTime?.ToString("d"));
            AddReadonlyEntry(ReadOnlyTableSection, "Start Time", session.StartTime?.ToString("T"));
            // The escaped colons give output such as "01:05:09" for one hour, five minutes and
            // nine seconds.
            AddReadonlyEntry(ReadOnlyTableSection, "Elapsed Time", session.ElapsedTime.ToString(@"hh\:mm\:ss"));

            Athlete? athlete = session.AthleteForSession;
            if (athlete != null)
            {
                AddReadonlyEntry(ReadOnlyTableSection, "Athlete", athlete.NameWeightAndUnits);
                AddReadonlyEntry(ReadOnlyTableSection, "Age", $"{athlete.Age}yrs");
                AddReadonlyEntry(ReadOnlyTableSection, "Sex", $"{athlete.Sex}");
            }

            // Both cells are rebound on every Setup so they point at the freshly reloaded session.
            ActivityTypeViewCell.BindingContext = new SessionActivityTypeReviewItemViewModel(session);

            // The binding path is built from names as "Model.Notes", which matches
            // FinishSessionViewModel.Model; the maximum length comes from the session's meta.
            NotesViewCell.BindingContext = new ReviewActiveSessionMetaMultilineTextCellViewModel(
                                           session, nameof(session.Notes),
                                           new Binding(nameof(FinishSessionViewModel.Model) + @"."+ nameof(Session.Notes), BindingMode.TwoWay),
                                           canEdit: true, Keyboard.Default,
                                           session.Meta.NotesMaxLength);

            // These VO2 rows are added only when set, after the athlete rows, so the row order
            // follows the order of these calls.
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

            IProtocolPlan? protocolPlan = session.Meta.ProtocolPlan;
            if (protocolPlan != null)
            {
                // The plan section is tracked for removal on the next Setup and added to the table
                // at once, so it comes before the phase sections.
                TableSection tableSection = new TableSection("Testing Protocol");
                _dynamicSections.Add(tableSection);
                this.tableRoot.Add(tableSection);

                ProtocolIntensityType protocolIntensityType = protocolPlan.IntensityType;
                // Subtype None gives the plan type's general title, not a subtype-specific one.
                var planPlaceHolderText = ProtocolHelper.GetPlanTitle(protocolPlan.Type, ProtocolPlanSubType.None);

                var protocolPlanName = protocolPlan.Name;

                AddReadonlyEntry(tableSection, "Type", planPlaceHolderText);
                if (!string.IsNullOrEmpty(protocolPlanName))
                {
                    AddReadonlyEntry(tableSection, "Name", protocolPlanName);
                }

                foreach (var field in protocolPlan.MetaFields)
                {
                    // Meta fields go into the editable section, not the plan section;
                    // AddProtocolFieldEntry tracks each cell it adds.
                    AddProtocolFieldEntry(EditableTableSection, protocolIntensityType, field, session.Meta);
                }

                foreach (var phase in protocolPlan.Phases)
                {
                    // Each phase section is tracked, filled with its settings and then appended,
                    // so the sections appear in the order of protocolPlan.Phases.
                    var phaseSection = new TableSection(ProtocolHelper.GetPhaseTitle(phase.PhaseType));
                    _dynamicSections.Add(phaseSection);

                    foreach (var setting in phase.Settings)
                    {
                        var settingLabel = ProtocolHelper.GetSettingTitle(protocolIntensityType, phase.PhaseType, setting.Type);
                        var formattedDisplayValue = DisplayMeasurementUnitHelper.GetFormattedDisplayValue(setting, protocolIntensityType);

                        AddReadonlyEntry(phaseSection, settingLabel, formattedDisplayValue);
                    }

                    this.tableRoot.Add(phaseSection);
                }
            }
        }

        /// <summary>
        /// Builds a horizontal row with the label at the start and the value pushed to the end. The
        /// row itself is not tracked, so callers only pass the read-only section, which is cleared,
        /// or sections that are tracked for removal.
        /// </summary>
        void AddReadonlyEntry(TableSection section, string label, string value)
        {
            var layout = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(20, 8),
            };

            var labelLabel = new Label
            {
                Text = label,
                HorizontalTextAlignment = TextAlignment.Start,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
            };

            var valueLabel = new Label
            {
                Text = value,
                HorizontalTextAlignment = TextAlignment.End,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.Transparent,
            };

            layout.Children.Add(labelLabel);
            layout.Children.Add(valueLabel);

            var viewCell = new ViewCell { View = layout };
            section.Add(viewCell);
        }

        Cell? AddProtocolFieldEntry(TableSection section, ProtocolIntensityType intensityType, IProtocolMetaField field, SessionMeta meta)
        {
            // The factory may return no cell for a field; then nothing is added or tracked and
            // null is returned.
            var cell = ProtocolFieldEntryFactory.Create(intensityType, field, meta);
            if (cell != null)
            {
                section.Add(cell);
                _dynamicCells.Add(cell);
            }

            return cell;
        }
    }
}
