/*
 * Builds four grids of title, value and unit rows from fixed lists of property paths, and enables
 * each grid only for users at or above a minimum access level. Initialize fills a grid and stores
 * that minimum in the grid's Tag. ApplyAccessLevel compares the current level against each Tag, so
 * it must run after all four grids are initialized. The constructor applies the current level once
 * and applies it again whenever a level change message arrives.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using GalaSoft.MvvmLight.Messaging;
using InstrumentManager.Core.Auth;
using InstrumentManager.Core.Messages;
using CYRORIX.AppSettings;

namespace CYRORIX.Views.MeterInformationViews
{
    /// <summary>
    /// Interaction logic for PtzInformationView.xaml
    /// </summary>
	public partial class PtzInformationView
	{
		public PtzInformationView()
		{
			this.InitializeComponent();

		    // PtInputGrid needs the SuperUser level and the other three grids need Service.
		    var protectedAccessLevel = UserAccessLevelType.SuperUser;
		    var expertAccessLevel = UserAccessLevelType.Service;

            Initialize(PtInputGrid, PtInput, protectedAccessLevel);
            Initialize(ConversionGrid, Conversion, expertAccessLevel);
		    Initialize(PtzLimitGrid, PtzLimits, expertAccessLevel);
		    Initialize(ConvertionInputGrid, ConversionInput, expertAccessLevel);

		    // a grid is editable from its access level (Tag) on
		    ApplyAccessLevel(AppConfig.Default.AccessSettings.Current.Level);
		    // This view is registered as the recipient, so every later level change re-enables or
		    // disables the grids.
		    Messenger.Default.Register<UserAccessLevelChangedMessage>(this, m => ApplyAccessLevel(m.AccessLevel.Level));
		}

	    /// <summary>
	    /// Compares the enum values numerically, so whether a Service user reaches a SuperUser grid
	    /// depends on the enum's order. Tag must hold a UserAccessLevelType, or the unboxing cast
	    /// throws.
	    /// </summary>
	    private void ApplyAccessLevel(UserAccessLevelType level)
	    {
	        foreach (var grid in new[] { PtInputGrid, ConversionGrid, PtzLimitGrid, ConvertionInputGrid })
	        {
	            grid.IsEnabled = level >= (UserAccessLevelType)grid.Tag;
	        }
	    }

        /// <summary>
        /// Clears the grid and gives it three Auto columns for title, value and unit plus a Star
        /// column for the remaining space. Each property adds one Auto row, and counter is that
        /// row's index.
        /// </summary>
        private void Initialize(Grid grid, PropertySettings[] properties, object minAccessLevel)
        {
            grid.Tag = minAccessLevel;
            grid.Children.Clear();
            grid.RowDefinitions.Clear();
            grid.ColumnDefinitions.Clear();

            // Shared size groups keep these columns the same width across grids only when an
            // ancestor sets Grid.IsSharedSizeScope.
            grid.ColumnDefinitions.Add(ColumnFactory(GridUnitType.Auto, TitleColumnSizeGroup));
            grid.ColumnDefinitions.Add(ColumnFactory(GridUnitType.Auto, ValueColumnSizeGroup));
            grid.ColumnDefinitions.Add(ColumnFactory(GridUnitType.Auto, UnitColumnSizeGroup));
            grid.ColumnDefinitions.Add(ColumnFactory(GridUnitType.Star));
            var counter = 0;
            foreach (var item in properties)
            {
                grid.RowDefinitions.Add(RowFactory());
                if (item.CustomView)
                    this.AddCustomView(grid, counter, item);
                else
                    this.AddDefaultView(grid, counter, item);
                counter++;
            }
        }

	    /// <summary>
	    /// A custom view spans every column of its row.
	    /// </summary>
	    private void AddCustomView(Grid grid, int row, PropertySettings item)
	    {
            var child = new ContentControl();
	        child.SetBinding(ContentControl.ContentProperty, new Binding(item.Path));
	        this.AddChild(grid, child, row, 0, grid.ColumnDefinitions.Count);
        }

	    private void AddDefaultView(Grid grid, int row, PropertySettings item)
	    {
	        // Title and unit are sub-properties of the item's path, and the value binds to the
	        // item itself. Example: "Tb" gives "Tb.Title", "Tb" and "Tb.MeasureUnit".
	        var titlePath = item.Path + ".Title";
	        var valuePath = item.Path;
	        var unitPath = item.Path + ".MeasureUnit";

            var title = new TextBlock();
            title.SetBinding(TextBlock.TextProperty, new Binding(titlePath));

            // Focusable is false so the wrapping ContentControl is not itself a focus target.
            var value = new ContentControl { Focusable = false };
            value.SetBinding(ContentControl.ContentProperty, new Binding(valuePath));

            var unit = new ContentControl { Focusable = false };
            unit.SetBinding(ContentControl.ContentProperty, new Binding(unitPath));

            this.AddChild(grid, title, row, 0, 1);
            this.AddChild(grid, value, row, 1, 1);
            this.AddChild(grid, unit, row, 2, 1);
        }

        /// <summary>
        /// Row 0, column 0 and span 1 are already Grid's defaults, so only other values are set.
        /// </summary>
        private void AddChild(Grid grid, FrameworkElement element, int row, int col, int colSpan = 1)
        {
            if (row > 0)
                Grid.SetRow(element, row);
            if (col > 0)
                Grid.SetColumn(element, col);
            if (colSpan > 1)
                Grid.SetColumnSpan(element, colSpan);
            grid.Children.Add(element);
        }

        /// <summary>
        /// For Auto the numeric part of GridLength is ignored.
        /// </summary>
        private ColumnDefinition ColumnFactory(GridUnitType gridUnitType = GridUnitType.Auto,
	        string sharedSizeGroup = null)
	    {
	        return new ColumnDefinition
	        {
	            Width = new GridLength(0, gridUnitType),
                SharedSizeGroup = sharedSizeGroup
	        };
	    }

        private RowDefinition RowFactory(GridUnitType gridUnitType = GridUnitType.Auto)
        {
            return new RowDefinition
            {
                Height = new GridLength(0, gridUnitType)
            };
        }
        public const string TitleColumnSizeGroup = "TitleColumnSizeGroup";
        public const string ValueColumnSizeGroup = "ValueColumnSizeGroup";
        public const string UnitColumnSizeGroup = "UnitColumnSizeGroup";

        /// <summary>
        /// Paths resolve against the view's DataContext, and the array order sets the row order.
        /// </summary>
        private static readonly PropertySettings[] Conversion =
        {
            new PropertySettings("PtzMode"),
            new PropertySettings("PtzErrorMode"),
            new PropertySettings("ConversionMethod"),
            new PropertySettings("BiogasMode"),
            new PropertySettings("Tb"),
            new PropertySettings("Pb"),
            new PropertySettings("Zb"),
        };

        private static readonly PropertySettings[] ConversionInput =
        {
            new PropertySettings("TemperatureInput"),
            new PropertySettings("PressureInput"),
        };

        private static readonly PropertySettings[] PtInput =
        {
            new PropertySettings("TemperatureSensor"),
            new PropertySettings("Kr"),
            new PropertySettings("Vosr"),
            new PropertySettings("Tos"),
            new PropertySettings("PressureSensor"),
            new PropertySettings("Mvv"),
            new PropertySettings("Pfs"),
            new PropertySettings("Vosp"),
            new PropertySettings("Kpv"),
            new PropertySettings("Kpp"),
            new PropertySettings("Pos"),
            new PropertySettings("Puos"),
            new PropertySettings("Puk"),
            new PropertySettings("Tuos"),
            new PropertySettings("Tuk"),
        };

        private static readonly PropertySettings[] PtzLimits =
        {
            new PropertySettings("Tmin"),
            new PropertySettings("Tmax"),
            new PropertySettings("Pmin"),
            new PropertySettings("Pmax"),
            new PropertySettings("TemperatureErrorValue"),
            new PropertySettings("PressureErrorValue"),
        };

	    /// <summary>
	    /// Pairs a binding path with a flag that chooses between a full-width custom view and the
	    /// three-column default layout; the constructor sets the flag to false.
	    /// </summary>
	    private class PropertySettings
	    {
	        public string Path { get; set; }
            public bool CustomView { get; set; }

	        public PropertySettings(string path)
	        {
	            Path = path;
	            CustomView = false;
	        }
	    }
    }
}
