/*
 * Replaces the columns a DataGrid generates automatically with columns suited to each property
 * type. Unit view-model properties become read-only content columns. Parameter item properties
 * become template columns with a fixed display template and an edit template chosen per item type.
 * All other columns only get a minimum width. Templates are found by resource key through
 * TryFindResource. The selector and the display template are built on first use and then shared by
 * every column.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using InstrumentManager.Core.Auth;
using CYRORIX.ViewModels.ParameterItemViewModels;

namespace CYRORIX.Views.MeterInformationViews
{
    /// <summary>
    /// Логика взаимодействия для ParameterTableGrid.xaml
    /// </summary>
    public partial class ParameterTableGrid : UserControl
    {
        /// <summary>
        /// Resource keys of the DataTemplates used for cells; a key that is not found gives a null
        /// template.
        /// </summary>
        public const string TextBlockColumn = "TextBlockColumn";
        public const string TextBoxColumn = "TextBoxColumn";
        public const string ComboBoxColumn = "ComboBoxColumn";
        public const string CommInterfaceModeColumn = "CommInterfaceModeColumn";

        private readonly Lazy<DataTemplateSelector> _templateSelector;
        private readonly Lazy<DataTemplate> _previewTemplate;

        public ParameterTableGrid()
        {
            InitializeComponent();
            // Resource lookup waits until the first column needs it. PublicationOnly lets racing
            // first calls each build a value, but all of them receive the first value published.
            _templateSelector = new Lazy<DataTemplateSelector>(CreateParameterItemViewModelDataTemplateSelector, LazyThreadSafetyMode.PublicationOnly);
            _previewTemplate = new Lazy<DataTemplate>(() => TryFindResource(TextBlockColumn) as DataTemplate, LazyThreadSafetyMode.PublicationOnly);
        }

        /// <summary>
        /// Handles AutoGeneratingColumn. The unit check runs first, so a property type that matches
        /// both branches gets the read-only unit column.
        /// </summary>
        private void DataGrid_OnAutoGeneratingColumn(object sender, DataGridAutoGeneratingColumnEventArgs e)
        {
            if (typeof(ParameterUnitViewModel).IsAssignableFrom(e.PropertyType))
            {
                var unitView = new FrameworkElementFactory(typeof(ContentControl), "unit");
                unitView.SetBinding(ContentControl.ContentProperty, new Binding(e.PropertyName));
                // MinWidth 130 outweighs Width 40, so the column is still at least 130 wide.
                var unitTemplateColumn = new DataGridTemplateColumn
                {
                    Header = e.Column.Header,
                    CellTemplate = new DataTemplate { VisualTree = unitView },
                    MinWidth = 130,
                    IsReadOnly = true,
                    Width = 40
                };
                // Sealing makes the template immutable before the grid starts creating cells from
                // it.
                unitTemplateColumn.CellTemplate.Seal();
                e.Column = unitTemplateColumn;
            }
            else if (typeof(ParameterItemViewModel).IsAssignableFrom(e.PropertyType))
            {
                // In a Binding path a "/" refers to the current item of a collection view, so such
                // names are wrapped as an indexer. Example: "Gas/Air" becomes "[Gas/Air]".
                var bindingPath = e.PropertyName.Contains("/")
                    ? $"[{e.PropertyName}]"
                    : e.PropertyName;

                var editor = new FrameworkElementFactory(typeof(ContentControl), "editor");
                editor.SetBinding(ContentControl.ContentProperty, new Binding(bindingPath));
                // The editor's template is chosen per item by the selector, while the preview
                // always uses the TextBlockColumn template.
                editor.SetValue(ContentControl.ContentTemplateSelectorProperty, _templateSelector.Value);
                var preview = new FrameworkElementFactory(typeof(ContentControl), "preview");

                preview.SetBinding(ContentControl.ContentProperty, new Binding(bindingPath));
                preview.SetValue(ContentControl.ContentTemplateProperty, _previewTemplate.Value);

                var templateColumn = new DataGridTemplateColumn
                {
                    Header = e.Column.Header,
                    CellEditingTemplate = new DataTemplate
                    {
                        VisualTree = editor
                    },
                    CellTemplate = new DataTemplate
                    {
                        VisualTree = preview
                    },
                    MinWidth =  130
                };
                templateColumn.CellTemplate.Seal();
                templateColumn.CellEditingTemplate.Seal();
                e.Column = templateColumn;
            }
            else
            {
                // Other generated columns are kept as they are and only get the same 130 minimum
                // width.
                e.Column.MinWidth = 130;
            }
        }

        /// <summary>
        /// If a resource is missing, the selector receives null for that template.
        /// </summary>
        private DataTemplateSelector CreateParameterItemViewModelDataTemplateSelector()
        {
            var simpleTextTemplate = TryFindResource(TextBoxColumn) as DataTemplate;
            var selectorTemplate = TryFindResource(ComboBoxColumn) as DataTemplate;
            var commInterface = TryFindResource(CommInterfaceModeColumn) as DataTemplate;
            return new ParameterItemViewModelTemplateSelector(
                simpleTextTemplate, 
                selectorTemplate,
                commInterface);
        }

        private class ParameterItemViewModelTemplateSelector : DataTemplateSelector
        {
            private readonly DataTemplate _simpleTextTemplate;
            private readonly DataTemplate _selectorTemplate;
            private readonly DataTemplate _commInterface;

            public ParameterItemViewModelTemplateSelector(DataTemplate simpleTextTemplate,
                DataTemplate selectorTemplate, DataTemplate commInterface)
            {
                _simpleTextTemplate = simpleTextTemplate;
                _selectorTemplate = selectorTemplate;
                _commInterface = commInterface;
            }

            /// <summary>
            /// Checks types in order: selector items get the combo box template, communication
            /// interface mode items get their own template, and everything else, null included,
            /// gets the text box template.
            /// </summary>
            public override DataTemplate SelectTemplate(object item, DependencyObject container)
            {
                if (item is ParameterItemSelectorViewModel)
                {
                    return _selectorTemplate;
                }
                else if (item is CYRORIX.ViewModels.MeterInformationViewModels.CommInterfaceModeItemViewModel)
                {
                    return _commInterface;
                }
                return _simpleTextTemplate;
            }
        }
    }
}
