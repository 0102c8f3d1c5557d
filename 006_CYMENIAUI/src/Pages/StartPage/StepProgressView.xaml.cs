/*
 * Lays out the step view side by side when it is wider than tall and stacked otherwise. Two
 * prebuilt definition sets are swapped into MainGrid on every size change, and StepsStack is moved
 * into the Auto-sized second cell.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.StartPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepProgressView : ContentView
    {
        #region Variables
        RowDefinitionCollection rowDefinitions;
        ColumnDefinitionCollection colDefinitions;

        RowDefinitionCollection rowEmptyDefs;
        ColumnDefinitionCollection colEmptyDefs;       
        #endregion

        #region Constructor
        public StepProgressView()
        {
            // Star first, Auto second: the first cell fills whatever space the steps stack leaves
            // over.
            rowDefinitions = new RowDefinitionCollection()
                {
    
					new RowDefinition() { Height = new GridLength(1, GridUnitType.Star)},
                    new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto)} 
                };

            colDefinitions = new ColumnDefinitionCollection()
                {
					new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Auto)} 
                };

            rowEmptyDefs = new RowDefinitionCollection();

            colEmptyDefs = new ColumnDefinitionCollection();

            InitializeComponent();

            SizeChanged += OnSizeChanged;

            // Sets an initial layout before any resize; before layout Width and Height are equal,
            // so the stacked branch runs.
            OnSizeChanged(null, null);
        }

        private void OnSizeChanged(object sender, System.EventArgs e)
        {
            // For example, 400 wide by 300 high takes this branch and gives two columns; a square
            // view counts as stacked.
            if (this.Width > this.Height)
            {
                // Both collections are cleared so that no row or column from the other orientation
                // is left over.
                MainGrid.ColumnDefinitions.Clear();
                MainGrid.RowDefinitions.Clear();
                foreach (ColumnDefinition c in colDefinitions)
                {
                    MainGrid.ColumnDefinitions.Add(c);
                }
                StepsStack.SetValue(Grid.RowProperty, 0);
                StepsStack.SetValue(Grid.ColumnProperty, 1);
            }
            else
            {
                MainGrid.RowDefinitions.Clear();
                MainGrid.ColumnDefinitions.Clear();
                foreach (RowDefinition r in rowDefinitions)
                {
                    MainGrid.RowDefinitions.Add(r);
                }
                // Row 1 is the Auto row.
                StepsStack.SetValue(Grid.RowProperty, 1);
                StepsStack.SetValue(Grid.ColumnProperty, 0);
            }

        }
        #endregion
    }
}
