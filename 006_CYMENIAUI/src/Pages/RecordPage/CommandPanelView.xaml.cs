/*
 * Arranges the record page's command panel, a grid holding a timer, a gas calibration indicator,
 * an athlete label and four command buttons, to suit the current screen orientation. The
 * constructor builds the XAML content, subscribes to LayoutOrientationEvent and then applies the
 * layout once, so the panel is right before any event arrives and is rearranged on each later
 * event. ChangeLayoutOrientation reads the orientation from the LayoutOrientationManager in the
 * service locator and rewrites column widths, row heights and every child's grid cell and span:
 * one vertical strip in landscape, a label row over a timer-and-buttons row otherwise.
 */
using CYMENIA.Core.Message;
using CYMENIA.UI.Controls;
using CYMENIA.Util;
using CYMENIA.UI.Orientation;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage
{
	public partial class CommandPanelView : ContentView
	{
		public CommandPanelView()
		{
			InitializeComponent();

            // Every event reapplies the whole layout from scratch rather than adjusting the
            // previous one.
            MessageHelper.Subscribe<LayoutOrientationEvent>(
                this,
                (sender, args) =>
                {
                    ChangeLayoutOrientation();
                });

            // Without this call the grid keeps its XAML definition until the first orientation
            // event.
            ChangeLayoutOrientation();
		}

	    private void ChangeLayoutOrientation()
	    {
	        LayoutOrientationManager orientService = DefaultServiceLocator.Get<LayoutOrientationManager>();
	        // With no registered manager the orientation is unknown, so the grid is left as it is.
	        if (orientService == null)
	            return;

	        if (orientService.CurrentLayoutOrientation == LayoutOrientation.Landscape)
	        {
	            // Landscape stacks everything in column 0: timer in row 0, indicator in row 1, the
	            // buttons in rows 2 to 5 and the athlete label in row 6; the indexers need at
	            // least five columns and seven rows in the XAML grid.
	            this.commandPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
	            this.commandPanel.VerticalOptions = LayoutOptions.StartAndExpand;
	            this.commandLayout.ColumnDefinitions[0].Width = GridLength.Auto;
	            this.commandLayout.ColumnDefinitions[1].Width = GridLength.Auto; 
	            this.commandLayout.ColumnDefinitions[2].Width = GridLength.Auto;
	            this.commandLayout.ColumnDefinitions[3].Width = GridLength.Auto;
	            this.commandLayout.ColumnDefinitions[4].Width = GridLength.Auto;

	            this.commandLayout.RowDefinitions[0].Height = GridLength.Auto;
	            this.commandLayout.RowDefinitions[1].Height = GridLength.Auto;
	            // The four button rows have equal 1.1 star weights, so they split the height left
	            // over by the Auto rows evenly.
	            this.commandLayout.RowDefinitions[2].Height = new GridLength(1.1, GridUnitType.Star);
	            this.commandLayout.RowDefinitions[3].Height = new GridLength(1.1, GridUnitType.Star);
	            this.commandLayout.RowDefinitions[4].Height = new GridLength(1.1, GridUnitType.Star);
	            this.commandLayout.RowDefinitions[5].Height = new GridLength(1.1, GridUnitType.Star);
                this.commandLayout.RowDefinitions[6].Height = GridLength.Auto;

	            Grid.SetColumnSpan(this.timeGrid, 1);
	            Grid.SetColumn(this.timeGrid, 0);
	            Grid.SetRow(this.timeGrid, 0);
	            Grid.SetRowSpan(this.timeGrid, 1);

	            Grid.SetColumnSpan(this.gasCalibrationIndicator, 1);
	            Grid.SetColumn(this.gasCalibrationIndicator, 0);
	            Grid.SetRow(this.gasCalibrationIndicator, 1);
	            Grid.SetRowSpan(this.gasCalibrationIndicator, 1);

	            Grid.SetColumnSpan(this.finishButton, 5);
	            Grid.SetColumn(this.finishButton, 0);
	            Grid.SetRow(this.finishButton, 2);
	            Grid.SetRowSpan(this.finishButton, 1);

	            Grid.SetColumnSpan(this.pauseButton, 5);
	            Grid.SetColumn(this.pauseButton, 0);
	            Grid.SetRow(this.pauseButton, 3);
	            Grid.SetRowSpan(this.pauseButton, 1);

            	Grid.SetColumnSpan(this.nextButton, 5);
	            Grid.SetColumn(this.nextButton, 0);
	            Grid.SetRow(this.nextButton, 4);
	            Grid.SetRowSpan(this.nextButton, 1);

	            Grid.SetColumnSpan(this.previousButton, 5);
	            Grid.SetColumn(this.previousButton, 0);
	            Grid.SetRow(this.previousButton, 5);
	            Grid.SetRowSpan(this.previousButton, 1);

	            Grid.SetColumnSpan(this.athleteInfoLabel, 1);
	            Grid.SetColumn(this.athleteInfoLabel, 0);
	            Grid.SetRow(this.athleteInfoLabel, 6);
	            Grid.SetRowSpan(this.athleteInfoLabel, 1);

	            // On anything but a tablet the captions are cleared so the buttons show without
	            // text in the landscape strip.
	            if (Device.Idiom != TargetIdiom.Tablet)
	            {
	                finishButton.Text = null;
	                previousButton.Text = null;
	                nextButton.Text = null;
	                pauseButton.Text = null;
	            }
	        }
	        else
	        {
	            // Rebinding restores the captions that landscape on a phone set to null; the paths
	            // need a BindingContext exposing these four commands with a Label.
	            this.finishButton.SetBinding(CustomImageButton.TextProperty, "FinishCommand.Label");
	            this.previousButton.SetBinding(CustomImageButton.TextProperty, "PreviousCommand.Label");
	            this.nextButton.SetBinding(CustomImageButton.TextProperty, "NextCommand.Label");
	            this.pauseButton.SetBinding(CustomImageButton.TextProperty, "PauseCommand.Label");

	            this.commandPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
	            this.commandPanel.VerticalOptions = LayoutOptions.FillAndExpand;
	            // On a phone the weights sum to 1+0.9+1.2+0.9+1 = 5.0, so column 2, holding the
	            // next button, gets 1.2/5 = 24% of the width; on a tablet they sum to 4.7 and each
	            // 0.9 column gets about 19%.
	            this.commandLayout.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
	            this.commandLayout.ColumnDefinitions[1].Width = new GridLength(0.9, GridUnitType.Star);
	            this.commandLayout.ColumnDefinitions[2].Width = new GridLength((Device.Idiom == TargetIdiom.Tablet) ? 0.9 : 1.2, GridUnitType.Star);
	            this.commandLayout.ColumnDefinitions[3].Width = new GridLength(0.9, GridUnitType.Star);
	            this.commandLayout.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);

                // Resets the star heights that landscape gave rows 2 to 5.
                foreach (var row in commandLayout.RowDefinitions)
                {
	                row.Height = GridLength.Auto;
	            }

	            // All four attached values are set for each child because the landscape branch
	            // leaves different ones, such as the five-column button spans.
	            Grid.SetColumnSpan(this.athleteInfoLabel, 5);
	            Grid.SetColumn(this.athleteInfoLabel, 0);
	            Grid.SetRow(this.athleteInfoLabel, 0);
	            Grid.SetRowSpan(this.athleteInfoLabel, 1);

	            Grid.SetColumnSpan(this.gasCalibrationIndicator, 1);
	            // Column 4 of row 0 is also covered by the athlete label's five-column span, so
	            // the two share that cell.
	            Grid.SetColumn(this.gasCalibrationIndicator, 4);
	            Grid.SetRow(this.gasCalibrationIndicator, 0);
	            Grid.SetRowSpan(this.gasCalibrationIndicator, 1);

	            Grid.SetColumnSpan(this.timeGrid, 1);
	            Grid.SetColumn(this.timeGrid, 0);
	            Grid.SetRow(this.timeGrid, 1);
	            // The timer fills rows 1 and 2 of column 0, beside row 2, which holds previous,
	            // next, pause and finish in columns 1 to 4.
	            Grid.SetRowSpan(this.timeGrid, 2);

	            Grid.SetColumnSpan(this.previousButton, 1);
	            Grid.SetColumn(this.previousButton, 1);
	            Grid.SetRow(this.previousButton, 2);
	            Grid.SetRowSpan(this.previousButton, 1);

	            Grid.SetColumnSpan(this.nextButton, 1);
	            Grid.SetColumn(this.nextButton, 2);
	            Grid.SetRow(this.nextButton, 2);
	            Grid.SetRowSpan(this.nextButton, 1);

	            Grid.SetColumnSpan(this.pauseButton, 1);
	            Grid.SetColumn(this.pauseButton, 3);
	            Grid.SetRow(this.pauseButton, 2);
	            Grid.SetRowSpan(this.pauseButton, 1);

	            Grid.SetColumnSpan(this.finishButton, 1);
	            Grid.SetColumn(this.finishButton, 4);
	            Grid.SetRow(this.finishButton, 2);
	            Grid.SetRowSpan(this.finishButton, 1);
	        }
	    }
    }
}
