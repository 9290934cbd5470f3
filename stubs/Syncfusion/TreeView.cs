// Stand-in for Syncfusion's SfTreeView: a WPF TreeView that takes each node's children from the
// ChildPropertyName property and raises a cancellable SelectionChanging before a node is selected,
// whether by its IsSelected, a click, the keyboard or focus. A cancelled node may take the focus but
// not the selection. When the tree itself moves the selection (to a node closed over its selected
// child) and the node is refused, the selection goes back to where it was.
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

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

        internal SfTreeViewItem selectedNode;

        object refused;

        bool restoring;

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
            if (restoring)
                return true;
            var args = new ItemSelectionChangingEventArgs(new[] { item });
            SelectionChanging?.Invoke(this, args);
            refused = args.Cancel ? item : null;
            return !args.Cancel;
        }

        protected override void OnSelectedItemChanged(RoutedPropertyChangedEventArgs<object> e)
        {
            if (restoring)
                return;
            if (e.NewValue != null && e.NewValue == refused)
            {
                // The tree selected a node on its own (one closed over the selected node) and the
                // node's IsSelected was refused: the last selected node takes the selection back
                // without a SelectionChanged
                restoring = true;
                if (selectedNode != null)
                    selectedNode.IsSelected = true;
                restoring = false;
                return;
            }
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

        /// <summary>
        /// Focus (a click, the keyboard) selects a node through the tree without asking its IsSelected,
        /// so IsSelected is set first. A refused node skips the base's selection but keeps the rest of
        /// its work: it is brought into view and GotFocus is raised.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            IsSelected = true;
            if (IsSelected)
            {
                base.OnGotFocus(e);
                return;
            }
            if (IsKeyboardFocused)
                BringIntoView();
            RaiseEvent(e);
        }

        /// <summary>
        /// A click on the focused node selects it without a new focus, so IsSelected is set first. A
        /// refused click is handled here, and a double click still opens or closes the node.
        /// </summary>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!e.Handled && IsEnabled && IsFocused && !IsSelected)
            {
                IsSelected = true;
                if (!IsSelected)
                {
                    if (e.ClickCount % 2 == 0)
                        SetCurrentValue(IsExpandedProperty, !IsExpanded);
                    e.Handled = true;
                }
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnSelected(RoutedEventArgs e)
        {
            tree.selectedNode = this;
            base.OnSelected(e);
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
