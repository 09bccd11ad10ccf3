/*
 * Builds a correction chart and its editable grids from a CorrectionViewModel set as the view's
 * DataContext. When the DataContext changes, the view subscribes to the model's point collections
 * and its Recalculated event, and mirrors each collection into a chart-value list. The adjusted
 * forward and reverse series are the measured points shifted by offsets the model calculates. The
 * text boxes are created in code and bound through the view itself, so they follow DataContext
 * changes. UpdageGridLines draws separator lines between grid cells and leaves gaps where an
 * element spans several rows or columns.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using InstrumentManager.Contracts;
using InstrumentManager.Core.Utilities;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;
using CYRORIX.ViewModels.MeterInformationViewModels;

namespace CYRORIX.Views.MeterInformationViews
{
    /// <summary>
    /// Interaction logic for CorrectionView.xaml
    /// </summary>
    public partial class CorrectionView
    {
        /// <summary>
        /// Binding path prefix that reaches CalibrationMode through the view's own DataContext.
        /// Bindings in this class use Source = this, so they resolve again whenever the DataContext
        /// changes.
        /// </summary>
        private static readonly string CalibrationModePath = $"{"DataContext"}.{nameof(CorrectionViewModel.CalibrationMode)}";

        /// <summary>
        /// One path per ReyConst row; InitializeReyConstGrid appends an index such as "[1]" to
        /// reach a single element.
        /// </summary>
        private static readonly string[] _reyConstPaths = { $"{CalibrationModePath}.{nameof(CalibrationModeViewModel.ReyConst1)}", $"{CalibrationModePath}.{nameof(CalibrationModeViewModel.ReyConst2)}", $"{CalibrationModePath}.{nameof(CalibrationModeViewModel.ReyConst3)}" };

        /// <summary>
        /// The model the event handlers are attached to. It is kept so the handlers can be detached
        /// when the DataContext changes.
        /// </summary>
        private CorrectionViewModel _dataContext;

        /// <summary>
        /// Point collections currently observed. Each is null when no model is set or when the
        /// model exposes none.
        /// </summary>
        private CorrectionViewModel.ErrorPointCollection _forwardPoints;
        private CorrectionViewModel.ErrorPointCollection _reversePoints;
        private CorrectionViewModel.ErrorPointCollection _upperPoints;
        private CorrectionViewModel.ErrorPointCollection _lowerPoints;
        
        /// <summary>
        /// Lines added by UpdageGridLines for each grid. Keeping them lets a later call remove
        /// exactly these lines before drawing new ones.
        /// </summary>
        private readonly List<Line> _qlinePointsLines = new List<Line>();
        private readonly List<Line> _meterFactorLines = new List<Line>();
        private readonly List<Line> _reyConstLines = new List<Line>();
        private readonly List<Line> _calibrationLines = new List<Line>();

        /// <summary>
        /// Values the chart series draw. These instances stay fixed for the view's lifetime; only
        /// their contents are replaced by Copy.
        /// </summary>
        private readonly ChartValues<CorrectionViewModel.ErrorPoint> _forwardValues = new ChartValues<CorrectionViewModel.ErrorPoint>();
        private readonly ChartValues<CorrectionViewModel.ErrorPoint> _reverseValues = new ChartValues<CorrectionViewModel.ErrorPoint>();
        private readonly ChartValues<CorrectionViewModel.ErrorPoint> _adjustedForwardValues = new ChartValues<CorrectionViewModel.ErrorPoint>();
        private readonly ChartValues<CorrectionViewModel.ErrorPoint> _adjustedReverseValues = new ChartValues<CorrectionViewModel.ErrorPoint>();
        private readonly ChartValues<CorrectionViewModel.ErrorPoint> _upperErrorLimitValues = new ChartValues<CorrectionViewModel.ErrorPoint>();
        private readonly ChartValues<CorrectionViewModel.ErrorPoint> _lowerErrorLimitValues = new ChartValues<CorrectionViewModel.ErrorPoint>();

        public SeriesCollection SeriesCollection { get; } = new SeriesCollection();

        public ChartValues<CorrectionViewModel.ErrorPoint> UpperErrorLimitValues => _upperErrorLimitValues;
        public ChartValues<CorrectionViewModel.ErrorPoint> LowerErrorLimitValues => _lowerErrorLimitValues;

        public ChartValues<CorrectionViewModel.ErrorPoint> ForwardValues => _forwardValues;
        public ChartValues<CorrectionViewModel.ErrorPoint> ReverseValues => _reverseValues;

        /// <summary>
        /// Maps ErrorPoint.X and ErrorPoint.Y to chart coordinates, the same mapping as _config.
        /// </summary>
        public static CartesianMapper<CorrectionViewModel.ErrorPoint> ChartConfiguration = new CartesianMapper<CorrectionViewModel.ErrorPoint>()
            .X(point => point.X)
            .Y(point => point.Y);

        /// <summary>
        /// "F2" always shows two decimals (0.5 becomes "0.50"). "0.##" shows at most two and drops
        /// trailing zeros (0.5 becomes "0.5", 3 becomes "3"). Both use the current culture.
        /// </summary>
        public static Func<double, string> ErrorLabelFormatter = value => value.ToString("F2");
        public static Func<double, string> XLabelFormatter = value => value.ToString("0.##");

        public CorrectionView()
        {
            InitializeComponent();
            // _config and both adjusted series must exist before InitializeSeries, which puts them
            // into SeriesCollection.
            _config = new CartesianMapper<CorrectionViewModel.ErrorPoint>()
                .X(point => point.X)
                .Y(point => point.Y);
            _adjustedForwardLine = new LiveCharts.Wpf.LineSeries
            {
                Configuration = _config,
                Stroke = Brushes.Green,
                StrokeDashArray = _strokeDoubleCollection,
                Fill = Brushes.Transparent,
                Title = "Adjusted forward",
                Values = _adjustedForwardValues,
                PointGeometry = DefaultGeometries.Triangle
            };

            _adjustedReverseLine = new LiveCharts.Wpf.LineSeries
            {
                Configuration = _config,
                Stroke = Brushes.Blue,
                StrokeDashArray = _strokeDoubleCollection,
                Fill = Brushes.Transparent,
                Title = "Adjusted reverse",
                Values = _adjustedReverseValues,
                PointGeometry = DefaultGeometries.Triangle
            };

            // The grids are filled first so that UpdageGridLines can read each child's row, column
            // and spans. QlinePoints gets its lines later, in QlinePoints_OnDataContextChanged.
            InitializeSeries();
            InitializeQlinePointsGrid();
            InitializeReyConstGrid();
            InitializeCalibrationGrid();

            UpdageGridLines(MeterFactorGrid, _meterFactorLines);
            UpdageGridLines(ReyConstGrid, _reyConstLines);
            UpdageGridLines(CalibrationGrid, _calibrationLines);
        }
        
        /// <summary>
        /// Dash pattern of one unit drawn and one unit gap, shared by both adjusted series. It is a
        /// static initializer, so it is set before any constructor runs.
        /// </summary>
        private static DoubleCollection _strokeDoubleCollection = new DoubleCollection(new[] { 1.0, 1.0, });

        private Style _transparentTextBoxStyle;

        /// <summary>
        /// Caches the style after the first successful lookup. If the resource is not found, the
        /// cache stays null and the lookup runs again on the next call.
        /// </summary>
        private Style GetTransparentTextBox()
        {
            return _transparentTextBoxStyle ?? (_transparentTextBoxStyle = TryFindResource("TransparentTextBox") as Style);
        }

        /// <summary>
        /// Fills a 3x3 block. Row j holds ReyConst1, ReyConst2 or ReyConst3, and columns 1 to 3
        /// hold elements 0 to 2. Column 0 is not filled here.
        /// </summary>
        private void InitializeReyConstGrid()
        {
            var style = GetTransparentTextBox();
            var grid = ReyConstGrid;
            for (int j = 0; j < 3; j++)
            {
                for (int i = 0; i < 3; i++)
                {
                    var textbox = new TextBox { Style = style };
                    textbox.LostFocus += TextBoxOnLostFocus;
                    BindingOperations.SetBinding(textbox, TextBox.TextProperty, new Binding($"{_reyConstPaths[j]}[{i}]")
                    {
                        Source = this
                    });
                    Grid.SetColumn(textbox, i + 1);
                    Grid.SetRow(textbox, j);
                    grid.Children.Add(textbox);
                }
            }
        }

        /// <summary>
        /// Rewrites a numeric entry in the UI culture's format when the box loses focus. Text that
        /// does not parse is left unchanged.
        /// </summary>
        private void TextBoxOnLostFocus(object sender, RoutedEventArgs e)
        {
            if (sender is TextBox textbox && StringFormatter.TryParseNumeric(textbox.Text, out double temp))
            {
                textbox.Text = temp.ToString(Conventions.Formatting.UiCulture);
            }
        }

        /// <summary>
        /// Places value boxes at rows 1 and 2, columns 1 and 2, and unit labels in column 3. Row 0
        /// and column 0 are not filled here.
        /// </summary>
        private void InitializeCalibrationGrid()
        {
            InitializeCalibrationGridTextBox($"{nameof(CalibrationModeViewModel.Density)}[0]", 1, 1);
            InitializeCalibrationGridTextBox($"{nameof(CalibrationModeViewModel.Viscosity)}[0]", 2, 1);
            InitializeCalibrationGridTextBox($"{nameof(CalibrationModeViewModel.CalibrationMode)}[0]", 1, 2);
            InitializeCalibrationGridTextBox($"{nameof(CalibrationModeViewModel.CalibrationMode)}[1]", 2, 2);
            InitializeCalibrationGridUnit(nameof(CalibrationModeViewModel.DensityUnit), 1, 3);
            InitializeCalibrationGridUnit(nameof(CalibrationModeViewModel.ViscosityUnit), 2, 3);
        }

        /// <summary>
        /// Binds to CalibrationModePath plus the given relative path, so a path of "Density[0]"
        /// binds to DataContext.CalibrationMode.Density[0].
        /// </summary>
        private void InitializeCalibrationGridTextBox(string path, int row, int col)
        {
            var style = GetTransparentTextBox();
            var grid = CalibrationGrid;
            var textbox = new TextBox { Style = style };
            textbox.LostFocus += TextBoxOnLostFocus;
            BindingOperations.SetBinding(textbox, TextBox.TextProperty, new Binding($"{CalibrationModePath}.{path}")
            {
                Source = this
            });
            Grid.SetColumn(textbox, col);
            Grid.SetRow(textbox, row);
            grid.Children.Add(textbox);
        }

        /// <summary>
        /// Shows a unit as the content of a ContentControl, offset two units from the left of its
        /// cell. The binding is read-only because there is no editor.
        /// </summary>
        private void InitializeCalibrationGridUnit(string path, int row, int col)
        {
            var grid = CalibrationGrid;
            var textblock = new ContentControl { Margin = new Thickness(2, 0, 0, 0) };
            BindingOperations.SetBinding(textblock, ContentControl.ContentProperty, new Binding($"{CalibrationModePath}.{path}")
            {
                Source = this
            });
            Grid.SetColumn(textblock, col);
            Grid.SetRow(textblock, row);
            grid.Children.Add(textblock);
        }

        /// <summary>
        /// Builds ten rows starting at grid row 2, so index 0 goes to row 2 and index 9 to row 11.
        /// Column 0 shows the 1-based number. Columns 1 to 4 hold the forward, forward-error,
        /// reverse and reverse-error values for that index. Tag keeps the 0-based index.
        /// </summary>
        private void InitializeQlinePointsGrid()
        {
            var style = GetTransparentTextBox();
            var grid = QlinePoints;
            for (var i = 0; i < 10; i++)
            {
                var t = i + 1;
                var k = i + 2;
                var textblock = new TextBlock { Text = t.ToString() };
                Grid.SetRow(textblock, k);
                grid.Children.Add(textblock);
                var textbox1 = new TextBox { Style = style, Tag = i };
                textbox1.LostFocus += TextBoxOnLostFocus;
                BindingOperations.SetBinding(textbox1, TextBox.TextProperty, new Binding($"DataContext.{nameof(ForwardValues)}[{i}]")
                {
                    Source = this
                });
                Grid.SetColumn(textbox1, 1);
                Grid.SetRow(textbox1, k);
                grid.Children.Add(textbox1);
                var textbox2 = new TextBox { Style = style, Tag = i };
                textbox2.LostFocus += TextBoxOnLostFocus;
                BindingOperations.SetBinding(textbox2, TextBox.TextProperty, new Binding($"DataContext.{nameof(CorrectionViewModel.ForwardErrorTableValues)}[{i}]")
                {
                    Source = this
                });
                Grid.SetColumn(textbox2, 2);
                Grid.SetRow(textbox2, k);
                grid.Children.Add(textbox2);
                var textbox3 = new TextBox { Style = style, Tag = i };
                textbox3.LostFocus += TextBoxOnLostFocus;
                BindingOperations.SetBinding(textbox3, TextBox.TextProperty, new Binding($"DataContext.{nameof(ReverseValues)}[{i}]")
                {
                    Source = this
                });
                Grid.SetColumn(textbox3, 3);
                Grid.SetRow(textbox3, k);
                grid.Children.Add(textbox3);
                var textbox4 = new TextBox { Style = style, Tag = i };
                textbox4.LostFocus += TextBoxOnLostFocus;
                BindingOperations.SetBinding(textbox4, TextBox.TextProperty, new Binding($"DataContext.{nameof(CorrectionViewModel.ReverseErrorTableValues)}[{i}]")
                {
                    Source = this
                });
                Grid.SetColumn(textbox4, 4);
                Grid.SetRow(textbox4, k);
                grid.Children.Add(textbox4);
            }
        }

        private void InitializeSeries()
        {
            // Clears first so the collection holds exactly these six series. Limits come first,
            // then the as-found points, then the adjusted series.
            SeriesCollection.Clear();
            SeriesCollection.Add(new LineSeries
            {
                Configuration = _config,
                Stroke = Brushes.DarkOrange,
                Fill = Brushes.Transparent,
                Title = "Upper limit",
                Values = _upperErrorLimitValues,
                LineSmoothness = 0,
                PointGeometry = null,
            });
            SeriesCollection.Add(new LineSeries
            {
                Configuration = _config,
                Stroke = Brushes.IndianRed,
                Fill = Brushes.Transparent,
                Title = "Lower limit",
                Values = _lowerErrorLimitValues,
                LineSmoothness = 0,
                PointGeometry = null
            });
            SeriesCollection.Add(new LineSeries
            {
                Configuration = _config,
                Stroke = Brushes.DarkGreen,
                Fill = Brushes.Transparent,
                Title = "As found forward",
                Values = _forwardValues,
                PointGeometry = DefaultGeometries.Circle
            });
            SeriesCollection.Add(new LineSeries
            {
                Configuration = _config,
                Stroke = Brushes.DarkBlue,
                Fill = Brushes.Transparent,
                Title = "As found reverse",
                Values = _reverseValues,
                PointGeometry = DefaultGeometries.Circle
            });

            SeriesCollection.Add(_adjustedForwardLine);
            SeriesCollection.Add(_adjustedReverseLine);
        }

        private LiveCharts.Wpf.LineSeries _adjustedForwardLine, _adjustedReverseLine;
        private static CartesianMapper<CorrectionViewModel.ErrorPoint> _config;

        /// <summary>
        /// Draws the grid lines again whenever this grid's DataContext changes, using
        /// _qlinePointsLines as the list of lines to replace.
        /// </summary>
        private void QlinePoints_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (sender is Grid grid)
                UpdageGridLines(grid, _qlinePointsLines);
        }
        /// <summary>
        /// First pass: records where spanning elements occur. topMaxLineDict maps a row to the
        /// columns whose lines below it must be skipped. leftMaxLineDict maps a column to the rows
        /// whose lines beside it must be skipped. An element at column 1 spanning 3 columns marks
        /// columns 1 and 2 for its row.
        /// </summary>
        private void UpdageGridLines(Grid grid, List<Line> lines)
        {
            var topMaxLineDict = new Dictionary<int, HashSet<int>>();
            var leftMaxLineDict = new Dictionary<int, HashSet<int>>();
            var rowsContains = new HashSet<int>();
            var columnsContains = new HashSet<int>();
            foreach (var element in grid.Children)
            {
                // Lines are skipped so the separators drawn earlier are not treated as content.
                if (element is Line)
                {
                    continue;
                }

                if (element is FrameworkElement fe)
                {
                    var column = Grid.GetColumn(fe);
                    var lcolumn = Grid.GetColumnSpan(fe);
                    var row = Grid.GetRow(fe);
                    var lrow = Grid.GetRowSpan(fe);

                    rowsContains.Add(row);
                    columnsContains.Add(column);
                    if (lcolumn > 1)
                    {
                        for (int i = 0; i < lcolumn - 1; i++)
                        {
                            var cur = column + i;
                            if (!leftMaxLineDict.TryGetValue(cur, out var set))
                            {
                                set = new HashSet<int>();
                                leftMaxLineDict[cur] = set;
                            }

                            set.Add(row);
                        }
                    }

                    if (lrow > 1)
                    {
                        for (int i = 0; i < lrow - 1; i++)
                        {
                            var cur = row + i;
                            if (!topMaxLineDict.TryGetValue(cur, out var set))
                            {
                                set = new HashSet<int>();
                                topMaxLineDict[cur] = set;
                            }

                            set.Add(column);
                        }
                    }
                }
            }

            // Old separators are removed before new ones are added, so repeated calls do not stack
            // duplicate lines.
            foreach (var line in lines)
            {
                grid.Children.Remove(line);
            }

            lines.Clear();

            var horizontalLineStyle = grid.TryFindResource("HorizontalLineStyleKey") as Style;
            var verticalLineStyle = grid.TryFindResource("VerticalLineStyleKey") as Style;

            var colCount = grid.ColumnDefinitions.Count;
            // Horizontal pass over every row except the last, and only over rows where some
            // element starts. Columns in the row's skip set split the line. With skip set {2} and
            // 5 columns, the loop adds a line over columns 0 to 1 and sets lc to 3. The tail block
            // then adds a line over columns 3 to 4.
            for (int i = 0; i < grid.RowDefinitions.Count - 1; i++)
            {
                if (!rowsContains.Contains(i))
                {
                    continue;
                }

                var lc = 0;
                if(topMaxLineDict.TryGetValue(i, out var hashSet))
                {
                    foreach (var j in hashSet.OrderBy(x => x))
                    {
                        // A skipped column that sits right at the cursor only moves the cursor, so
                        // no zero-width line is made.
                        if (j == lc)
                        {
                            lc++;
                        }
                        else if (j >= lc)
                        {
                            var line = new Line()
                            {
                                Style = horizontalLineStyle
                            };
                            Grid.SetRow(line, i);
                            Grid.SetColumn(line, lc);
                            var k = j - lc;
                            // A span of 1 is the default, so it is set only when the segment
                            // covers more than one column.
                            if (k > 1)
                            {
                                Grid.SetColumnSpan(line, k);
                            }

                            lines.Add(line);
                            lc = j + 1;
                        }
                    }
                }

                {
                    // Tail segment from the cursor to the last column. It is left out when the
                    // cursor has passed the final column.
                    var k = colCount - lc;
                    if (k > 0)
                    {
                        var line = new Line()
                        {
                            Style = horizontalLineStyle
                        };
                        Grid.SetRow(line, i);
                        if (lc > 0)
                        {
                            Grid.SetColumn(line, lc);
                        }
                        Grid.SetColumnSpan(line, k);
                        lines.Add(line);
                    }
                }
            }

            var rowCount = grid.RowDefinitions.Count;
            // Vertical pass over every column except the last. Unlike the horizontal pass, a
            // column is handled even if no element starts in it. Rows in the column's skip set
            // split the line the same way.
            for (int i = 0; i < grid.ColumnDefinitions.Count - 1; i++)
            {
                var lc = 0;
                if (leftMaxLineDict.TryGetValue(i, out var hashSet))
                {
                    foreach (var j in hashSet.OrderBy(x => x))
                    {
                        if (j == lc)
                        {
                            lc++;
                        }
                        else
                        {
                            var line = new Line()
                            {
                                Style = verticalLineStyle
                            };
                            Grid.SetColumn(line, i);
                            Grid.SetRow(line, lc);
                            var k = j - lc;
                            if (k > 1)
                            {
                                Grid.SetRowSpan(line, k);
                            }

                            lines.Add(line);
                            lc = j + 1;
                        }
                    }
                }

                {
                    var k = rowCount - lc;
                    if (k > 0)
                    {
                        var line = new Line()
                        {
                            Style = verticalLineStyle
                        };
                        Grid.SetColumn(line, i);
                        if (lc > 0)
                        {
                            Grid.SetRow(line, lc);
                        }
                        Grid.SetRowSpan(line, k);
                        lines.Add(line);
                    }
                }
            }

            // Lines are added after all other children, so with equal ZIndex they are drawn on top
            // of the cells.
            foreach (var line in lines)
            {
                grid.Children.Add(line);
            }
        }

        /// <summary>
        /// Runs when the model recalculates. Builds each adjusted series by subtracting the model's
        /// offset from every measured Y. With fwd = 0.1, the point (10, 0.3) becomes (10, 0.2). A
        /// missing collection empties its adjusted series.
        /// </summary>
        private void DataContextRecalculated(object sender, EventArgs eventArgs)
        {
            _dataContext.GetCalculatedForwardAndReverse(out var fwd, out var rev);
            if (_forwardPoints == null)
            {
                _adjustedForwardValues.Clear();
            }
            else
            {
                Copy(_forwardPoints.Select(x => new CorrectionViewModel.ErrorPoint(x.X, x.Y - fwd)), _adjustedForwardValues);
            }

            if (_reversePoints == null)
            {
                _adjustedReverseValues.Clear();
            }
            else
            {
                Copy(_reversePoints.Select(x => new CorrectionViewModel.ErrorPoint(x.X, x.Y - rev)), _adjustedReverseValues);
            }
        }

        /// <summary>
        /// Mirrors the reverse points into the chart and rebuilds the adjusted reverse series with
        /// the current offset. _dataContext is non-null here because _reversePoints is only taken
        /// from it.
        /// </summary>
        private void ReversePointsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_reversePoints == null)
            {
                _reverseValues.Clear();
                return;
            }

            Copy(_reversePoints, _reverseValues);
            _dataContext.GetCalculatedForwardAndReverse(out _, out var rev);
            Copy(_reversePoints.Select(x => new CorrectionViewModel.ErrorPoint(x.X, x.Y - rev)), _adjustedReverseValues);
        }

        /// <summary>
        /// Forward counterpart of ReversePointsOnCollectionChanged. It refreshes both the as-found
        /// forward series and the adjusted forward series.
        /// </summary>
        private void ForwardPointsOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (_forwardPoints == null)
            {
                _forwardValues.Clear();
                return;
            }

            Copy(_forwardPoints, _forwardValues);
            _dataContext.GetCalculatedForwardAndReverse(out var fwd, out _);
            Copy(_forwardPoints.Select(x => new CorrectionViewModel.ErrorPoint(x.X, x.Y - fwd)), _adjustedForwardValues);
        }

        /// <summary>
        /// Copy empties the chart list when _upperPoints is null, so no null check is needed here.
        /// </summary>
        private void UpperErrorLimitOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Copy(_upperPoints, _upperErrorLimitValues);
        }

        private void LowerErrorLimitOnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Copy(_lowerPoints, _lowerErrorLimitValues);
        }

        /// <summary>
        /// Replaces the contents of dst with those of src. A null src leaves dst empty. Clearing in
        /// place keeps the same instance that the series hold.
        /// </summary>
        private static void Copy(IEnumerable<CorrectionViewModel.ErrorPoint> src, ChartValues<CorrectionViewModel.ErrorPoint> dst)
        {
            dst.Clear();
            if (src != null)
            {
                dst.AddRange(src);
            }
        }

        /// <summary>
        /// Moves every subscription from the old model to the new one. Old handlers are detached
        /// first, so the previous model stops updating this view and no handler fires twice.
        /// </summary>
        private void CorrectionView_OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var dataContext = DataContext as CorrectionViewModel;
            if (_dataContext != null)
            {
                _dataContext.Recalculated -= DataContextRecalculated;
            }

            _dataContext = dataContext;

            if (_dataContext != null)
            {
                _dataContext.Recalculated += DataContextRecalculated;
            }

            // The binding Source is a fixed object, not a path, so it is rebuilt for each new
            // model. Both adjusted series are visible only while IsLinearizationOff is true.
            BindingOperations.ClearBinding(_adjustedForwardLine, VisibilityProperty);
            BindingOperations.ClearBinding(_adjustedReverseLine, VisibilityProperty);
            var binding = new Binding(nameof(CorrectionViewModel.IsLinearizationOff))
            {
                Converter = new System.Windows.Controls.BooleanToVisibilityConverter(),
                Source = dataContext,
                Mode= BindingMode.OneWay,
            };
            BindingOperations.SetBinding(_adjustedForwardLine, VisibilityProperty, binding);
            BindingOperations.SetBinding(_adjustedReverseLine, VisibilityProperty, binding);

            if (_forwardPoints != null)
            {
                _forwardPoints.CollectionChanged -= ForwardPointsOnCollectionChanged;
            }

            _forwardPoints = dataContext?.ForwardPoints;

            if (_forwardPoints != null)
            {
                _forwardPoints.CollectionChanged += ForwardPointsOnCollectionChanged;
            }

            if (_reversePoints != null)
            {
                _reversePoints.CollectionChanged -= ReversePointsOnCollectionChanged;
            }

            _reversePoints = dataContext?.ReversePoints;

            if (_reversePoints != null)
            {
                _reversePoints.CollectionChanged += ReversePointsOnCollectionChanged;
            }

            if (_upperPoints != null)
            {
                _upperPoints.CollectionChanged -= UpperErrorLimitOnCollectionChanged;
            }

            _upperPoints = dataContext?.UpperErrorLimit;

            if (_upperPoints != null)
            {
                _upperPoints.CollectionChanged += UpperErrorLimitOnCollectionChanged;
            }

            if (_lowerPoints != null)
            {
                _lowerPoints.CollectionChanged -= LowerErrorLimitOnCollectionChanged;
            }

            _lowerPoints = dataContext?.LowerErrorLimit;

            if (_lowerPoints != null)
            {
                _lowerPoints.CollectionChanged += LowerErrorLimitOnCollectionChanged;
            }

            // Calling the handlers directly brings all chart values in line with the new model
            // right away. When the model is null, every series is cleared.
            ForwardPointsOnCollectionChanged(null, null);
            ReversePointsOnCollectionChanged(null, null);
            UpperErrorLimitOnCollectionChanged(null, null);
            LowerErrorLimitOnCollectionChanged(null, null);
        }
    }
}
