// Stand-in for Syncfusion's SfTreeView: a WPF TreeView that takes each node's children from the
// ChildPropertyName property and raises a cancellable SelectionChanging before a node is selected.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Syncfusion.UI.Xaml.TreeView
{
    public class ItemSelectionChangingEventArgs : EventArgs
    {
        public ItemSelectionChangingEventArgs(IList addedItems)
        {
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }

        public bool Cancel { get; set; }
    }

    public class ItemSelectionChangedEventArgs : EventArgs
    {
        public ItemSelectionChangedEventArgs(IList addedItems)
        {
            AddedItems = addedItems;
        }

        public IList AddedItems { get; }
    }

    public class SfTreeView : System.Windows.Controls.TreeView
    {
        public string ChildPropertyName { get; set; }

        public event EventHandler<ItemSelectionChangingEventArgs> SelectionChanging;

        public event EventHandler<ItemSelectionChangedEventArgs> SelectionChanged;

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SfTreeViewItem(this);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            ShowChildren((TreeViewItem)element);
        }

        internal void ShowChildren(TreeViewItem node)
        {
            node.ItemTemplate = ItemTemplate;
            node.SetBinding(ItemsSourceProperty, new Binding(ChildPropertyName));
        }

        /// <summary>
        /// Asked before a node is selected; false keeps the current selection.
        /// </summary>
        internal bool AllowSelection(object item)
        {
            var args = new ItemSelectionChangingEventArgs(new[] { item });
            SelectionChanging?.Invoke(this, args);
            return !args.Cancel;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            base.OnSelectedItemChanged(e);
            if (e.NewValue != null)
                SelectionChanged?.Invoke(this, new ItemSelectionChangedEventArgs(new[] { e.NewValue }));
        }
    }

    public class SfTreeViewItem : TreeViewItem
    {
        readonly SfTreeView tree;

        static SfTreeViewItem()
        {
            IsSelectedProperty.OverrideMetadata(typeof(SfTreeViewItem), new FrameworkPropertyMetadata(false, null, CoerceIsSelected));
        }

        public SfTreeViewItem(SfTreeView tree)
        {
            this.tree = tree;
        }

        static object CoerceIsSelected(DependencyObject d, object value)
        {
            var node = (SfTreeViewItem)d;
            if ((bool)value && !node.IsSelected && !node.tree.AllowSelection(node.DataContext))
                return false;
            return value;
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new SfTreeViewItem(tree);
        }

        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            base.PrepareContainerForItemOverride(element, item);
            tree.ShowChildren((TreeViewItem)element);
        }
    }
}
