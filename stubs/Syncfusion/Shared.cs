// Stand-in for Syncfusion.Windows.Shared controls: plain WPF controls with the members the program uses.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Shared")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Tools.Controls")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.TreeView")]
[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Controls")]

namespace Syncfusion.Windows.Shared
{
    /// <summary>
    /// A text box whose Value is the whole number typed; Value and Text follow each other.
    /// </summary>
    public class IntegerTextBox : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(nameof(Value), typeof(long?), typeof(IntegerTextBox),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((IntegerTextBox)d).ShowValue()));

        bool syncing;

        public long? Value
        {
            get { return (long?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        void ShowValue()
        {
            if (syncing)
                return;
            syncing = true;
            Text = Value?.ToString() ?? "";
            syncing = false;
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (syncing)
                return;
            syncing = true;
            if (string.IsNullOrEmpty(Text))
                Value = null;
            else if (long.TryParse(Text, out long value))
                Value = value;
            syncing = false;
        }
    }

    /// <summary>
    /// Shows each item as a tile: its header through HeaderTemplate, its body through ItemTemplate.
    /// </summary>
    public class TileViewControl : ItemsControl
    {
        public static readonly DependencyProperty HeaderTemplateProperty = DependencyProperty.Register(nameof(HeaderTemplate), typeof(DataTemplate), typeof(TileViewControl));

        public DataTemplate HeaderTemplate
        {
            get { return (DataTemplate)GetValue(HeaderTemplateProperty); }
            set { SetValue(HeaderTemplateProperty, value); }
        }

        public TileViewControl()
        {
            ItemsPanel = new ItemsPanelTemplate(new FrameworkElementFactory(typeof(WrapPanel)));
            var scroll = new FrameworkElementFactory(typeof(ScrollViewer));
            scroll.SetValue(ScrollViewer.HorizontalScrollBarVisibilityProperty, ScrollBarVisibility.Disabled);
            scroll.AppendChild(new FrameworkElementFactory(typeof(ItemsPresenter)));
            Template = new ControlTemplate(typeof(TileViewControl)) { VisualTree = scroll };
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new GroupBox { Margin = new Thickness(4) };
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            var tile = (GroupBox)element;
            tile.Header = item;
            tile.HeaderTemplate = HeaderTemplate;
            tile.Content = item;
            tile.ContentTemplate = ItemTemplate;
        }
    }
}
