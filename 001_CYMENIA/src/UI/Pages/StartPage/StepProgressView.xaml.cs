/*
 * Rearranges a grid to suit the view's current shape, placing StepsStack beside the main area when
 * the view is wider than tall and below it otherwise. Fixed row and column layouts are built once
 * in the constructor and copied into MainGrid on every size change. The element positions are
 * reset at the same time.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace CYMENIA.UI.Pages.StartPage
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepProgressView : ContentView
    {
        /// <summary>
        /// Rows are a star-sized area above an auto-height row, and columns are a star-sized area
        /// beside an auto-width column.
        /// </summary>
        RowDefinitionCollection rowDefinitions;
        ColumnDefinitionCollection colDefinitions;

        RowDefinitionCollection rowEmptyDefs;
        ColumnDefinitionCollection colEmptyDefs;

        public StepProgressView()
        {
            rowDefinitions = new RowDefinitionCollection
            {
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star)
                },
                new RowDefinition 
                {
                    Height = new GridLength(1, GridUnitType.Auto)
                }
            };


            colDefinitions = new ColumnDefinitionCollection
            {
                new ColumnDefinition
                {
                    Width = new GridLength(1, GridUnitType.Star)
                },
                new ColumnDefinition 
                {
                    Width =  new GridLength(1, GridUnitType.Auto)
                }
            };

            rowEmptyDefs = new RowDefinitionCollection();
            colEmptyDefs = new ColumnDefinitionCollection();

            // This must run before the handler is attached and called, because MainGrid and
            // StepsStack are created by the XAML load.
            InitializeComponent();

            SizeChanged += OnSizeChanged;
            // This applies a layout at once rather than waiting for the first SizeChanged event.
            OnSizeChanged(null, null);
        }

        void OnSizeChanged(object sender, EventArgs e)
        {
            // A square size, where Width equals Height, falls into the portrait branch.
            if (Width > Height) // If we are in landscape
            {
                // Both collections are cleared first, so the other orientation's definitions don't
                // linger and the reused instances aren't added twice.
                MainGrid.ColumnDefinitions.Clear();
                MainGrid.RowDefinitions.Clear();

                foreach (ColumnDefinition def in colDefinitions)
                    MainGrid.ColumnDefinitions.Add(def);

                // Column 1 is the auto-width column, so the steps sit at the right, sized to their
                // content.
                Grid.SetRow(StepsStack, 0);
                Grid.SetColumn(StepsStack, 1);
            }
            else // If we are in portrait
            {
                MainGrid.RowDefinitions.Clear();
                MainGrid.ColumnDefinitions.Clear();

                foreach (RowDefinition def in rowDefinitions)
                    MainGrid.RowDefinitions.Add(def);

                // Row 1 is the auto-height row, which puts the steps below the star-sized area.
                Grid.SetRow(StepsStack, 1);
                Grid.SetColumn(StepsStack, 0);
            }
        }
    }
}
