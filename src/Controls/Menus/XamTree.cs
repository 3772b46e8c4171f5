using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using System.Windows.Threading;
using Infragistics.AutomationPeers;
using Infragistics.Controls.Primitives;
using Infragistics.Windows.Helpers;


namespace Infragistics.Controls.Menus
{
    #region CheckBoxMode

    /// <summary>
    /// Manual and Auto are the two checkbox modes.
    /// </summary>
    public enum CheckBoxMode
    {
        Manual, Auto
    }

    #endregion CheckBoxMode
    #region DragAction

    /// <summary>
    /// The action a drag performs. Invalid is the first member, so it is the default value.
    /// </summary>
    public enum DragAction
    {
        Invalid, Move, Copy
    }

    #endregion DragAction
    #region DropPosition

    /// <summary>
    /// Where a dropped item goes relative to the target item: before it, after it, or onto it.
    /// </summary>
    public enum DropPosition
    {
        DropBefore, DropAfter, DropOnto
    }

    #endregion DropPosition
    #region ItemSelectionType

    public enum ItemSelectionType
    {
        Single,
        Extended,
        None
    }

    #endregion // ItemSelectionType

    #region ItemExpansionEventArgs

    /// <summary>
    /// Event data of <see cref="XamTree.ItemExpansionChanging"/> and <see cref="XamTree.ItemExpansionChanged"/>.
    /// </summary>
    public class ItemExpansionEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ItemExpansionEventArgs class.
        /// </summary>
        public ItemExpansionEventArgs(XamTreeItem item, bool isExpanded)
        {
            this.Item = item;
            this.IsExpanded = isExpanded;
        }

        /// <summary>
        /// Gets the item that expands or collapses.
        /// </summary>
        public XamTreeItem Item { get; private set; }

        /// <summary>
        /// Gets the new expansion state.
        /// </summary>
        public bool IsExpanded { get; private set; }
    }

    #endregion // ItemExpansionEventArgs
    #region ItemCheckEventArgs

    /// <summary>
    /// Event data of <see cref="XamTree.ItemCheckChanging"/> and <see cref="XamTree.ItemCheckChanged"/>.
    /// </summary>
    public class ItemCheckEventArgs : CancelEventArgs
    {
        /// <summary>
        /// Initializes a new instance of the ItemCheckEventArgs class.
        /// </summary>
        public ItemCheckEventArgs(XamTreeItem item, bool? isChecked)
        {
            this.Item = item;
            this.IsChecked = isChecked;
        }

        /// <summary>
        /// Gets the item whose check state changes.
        /// </summary>
        public XamTreeItem Item { get; private set; }

        /// <summary>
        /// Gets the new check state.
        /// </summary>
        public bool? IsChecked { get; private set; }
    }

    #endregion // ItemCheckEventArgs
    #region XamTree

    /// <summary>
    /// A tree of <see cref="XamTreeItem"/>s, declared as its items or made for the data of its ItemsSource.
    /// </summary>
    public class XamTree : ItemsControl
    {
        #region Members

        private Dictionary<object, XamTreeItem> _nodes = new Dictionary<object, XamTreeItem>();
        private List<object> _selectedItems = new List<object>();
        private XamTreeItemsCollection _xamTreeItems;
        private XamTreeItem _draggedItem;
        private XamTreeItem _dropTarget;

        #endregion // Members

        #region Constructor

        static XamTree()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(XamTree), new FrameworkPropertyMetadata(typeof(XamTree)));
        }

        /// <summary>
        /// Initializes a new instance of the XamTree class.
        /// </summary>
        public XamTree()
        {
            this.AllowDrop = true;
        }

        #endregion // Constructor

        #region Events

        /// <summary>
        /// Occurs before an item expands or collapses; a handler can cancel it.
        /// </summary>
        public event EventHandler<ItemExpansionEventArgs> ItemExpansionChanging;

        /// <summary>
        /// Occurs after an item has expanded or collapsed.
        /// </summary>
        public event EventHandler<ItemExpansionEventArgs> ItemExpansionChanged;

        /// <summary>
        /// Occurs before an item's check state changes; a handler can cancel it.
        /// </summary>
        public event EventHandler<ItemCheckEventArgs> ItemCheckChanging;

        /// <summary>
        /// Occurs after an item's check state has changed.
        /// </summary>
        public event EventHandler<ItemCheckEventArgs> ItemCheckChanged;

        #endregion // Events

        #region Public Properties

        #region SelectionType

        /// <summary>
        /// Gets/sets how many items can be selected: none, one, or several.
        /// </summary>
        public ItemSelectionType SelectionType
        {
            get { return (ItemSelectionType)this.GetValue(SelectionTypeProperty); }
            set { this.SetValue(SelectionTypeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.SelectionType"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty SelectionTypeProperty = DependencyProperty.Register(
            "SelectionType",
            typeof(ItemSelectionType),
            typeof(XamTree),
            new PropertyMetadata(ItemSelectionType.Single));

        #endregion // SelectionType

        #region CheckBoxMode

        /// <summary>
        /// Gets/sets whether a check reaches the item's relatives (Auto) or stays on the item (Manual).
        /// </summary>
        public CheckBoxMode CheckBoxMode
        {
            get { return (CheckBoxMode)this.GetValue(CheckBoxModeProperty); }
            set { this.SetValue(CheckBoxModeProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.CheckBoxMode"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckBoxModeProperty = DependencyProperty.Register(
            "CheckBoxMode",
            typeof(CheckBoxMode),
            typeof(XamTree),
            new PropertyMetadata(CheckBoxMode.Manual));

        #endregion // CheckBoxMode

        #region CheckBoxVisibility

        /// <summary>
        /// Gets/sets the checkbox visibility of the items that set none of their own.
        /// </summary>
        public ExtendedVisibility CheckBoxVisibility
        {
            get { return (ExtendedVisibility)this.GetValue(CheckBoxVisibilityProperty); }
            set { this.SetValue(CheckBoxVisibilityProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.CheckBoxVisibility"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckBoxVisibilityProperty = DependencyProperty.Register(
            "CheckBoxVisibility",
            typeof(ExtendedVisibility),
            typeof(XamTree),
            new PropertyMetadata(ExtendedVisibility.Collapsed, new PropertyChangedCallback(CheckBoxVisibilityChanged)));

        private static void CheckBoxVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            foreach (XamTreeItem node in ((XamTree)obj)._nodes.Values)
            {
                node.UpdateCheckBoxVisiblity();
            }
        }

        #endregion // CheckBoxVisibility

        #region IsCheckBoxThreeState

        /// <summary>
        /// Gets/sets whether a click can put the items' checkboxes into the indeterminate state.
        /// </summary>
        public bool IsCheckBoxThreeState
        {
            get { return (bool)this.GetValue(IsCheckBoxThreeStateProperty); }
            set { this.SetValue(IsCheckBoxThreeStateProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.IsCheckBoxThreeState"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsCheckBoxThreeStateProperty = DependencyProperty.Register(
            "IsCheckBoxThreeState",
            typeof(bool),
            typeof(XamTree),
            new PropertyMetadata(false, new PropertyChangedCallback(IsCheckBoxThreeStateChanged)));

        private static void IsCheckBoxThreeStateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            foreach (XamTreeItem node in ((XamTree)obj)._nodes.Values)
            {
                node.UpdateCheckBoxIsThreeState((bool)e.NewValue);
            }
        }

        #endregion // IsCheckBoxThreeState

        #region CheckBoxStyle

        /// <summary>
        /// Gets/sets the checkbox style of the items that set none of their own.
        /// </summary>
        public Style CheckBoxStyle
        {
            get { return (Style)this.GetValue(CheckBoxStyleProperty); }
            set { this.SetValue(CheckBoxStyleProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.CheckBoxStyle"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CheckBoxStyleProperty = DependencyProperty.Register(
            "CheckBoxStyle",
            typeof(Style),
            typeof(XamTree),
            new PropertyMetadata(new PropertyChangedCallback(CheckBoxStyleChanged)));

        private static void CheckBoxStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            foreach (XamTreeItem node in ((XamTree)obj)._nodes.Values)
            {
                if (node.CheckBox != null && node.CheckBoxStyleResolved != null)
                {
                    node.CheckBox.Style = node.CheckBoxStyleResolved;
                }
            }
        }

        #endregion // CheckBoxStyle

        #region IsDraggable

        /// <summary>
        /// Gets/sets whether the items that set none of their own can be dragged.
        /// </summary>
        public bool IsDraggable
        {
            get { return (bool)this.GetValue(IsDraggableProperty); }
            set { this.SetValue(IsDraggableProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.IsDraggable"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.Register(
            "IsDraggable",
            typeof(bool),
            typeof(XamTree),
            new PropertyMetadata(false));

        #endregion // IsDraggable

        #region ExpandedIconTemplate

        /// <summary>
        /// Gets/sets the template of the icon that an expanded item shows.
        /// </summary>
        public DataTemplate ExpandedIconTemplate
        {
            get { return (DataTemplate)this.GetValue(ExpandedIconTemplateProperty); }
            set { this.SetValue(ExpandedIconTemplateProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.ExpandedIconTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ExpandedIconTemplateProperty = DependencyProperty.Register(
            "ExpandedIconTemplate",
            typeof(DataTemplate),
            typeof(XamTree),
            new PropertyMetadata(new PropertyChangedCallback(ExpandedIconTemplateChanged)));

        private static void ExpandedIconTemplateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            foreach (XamTreeItem node in ((XamTree)obj)._nodes.Values)
            {
                node.UpdateExpandedTemplate((DataTemplate)e.NewValue);
            }
        }

        #endregion // ExpandedIconTemplate

        #region CollapsedIconTemplate

        /// <summary>
        /// Gets/sets the template of the icon that a collapsed item shows.
        /// </summary>
        public DataTemplate CollapsedIconTemplate
        {
            get { return (DataTemplate)this.GetValue(CollapsedIconTemplateProperty); }
            set { this.SetValue(CollapsedIconTemplateProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.CollapsedIconTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty CollapsedIconTemplateProperty = DependencyProperty.Register(
            "CollapsedIconTemplate",
            typeof(DataTemplate),
            typeof(XamTree),
            new PropertyMetadata(new PropertyChangedCallback(CollapsedIconTemplateChanged)));

        private static void CollapsedIconTemplateChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            foreach (XamTreeItem node in ((XamTree)obj)._nodes.Values)
            {
                node.UpdateCollapsedTemplate((DataTemplate)e.NewValue);
            }
        }

        #endregion // CollapsedIconTemplate

        #region DefaultItemsContainer

        /// <summary>
        /// Gets/sets the <see cref="DataTemplate"/> that makes the item containers, at every level
        /// whose item sets none of its own.
        /// </summary>
        public DataTemplate DefaultItemsContainer
        {
            get { return (DataTemplate)this.GetValue(DefaultItemsContainerProperty); }
            set { this.SetValue(DefaultItemsContainerProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.DefaultItemsContainer"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty DefaultItemsContainerProperty = DependencyProperty.Register(
            "DefaultItemsContainer",
            typeof(DataTemplate),
            typeof(XamTree),
            null);

        #endregion // DefaultItemsContainer

        #region HierarchicalItemTemplate

        /// <summary>
        /// Gets/sets the <see cref="HierarchicalDataTemplate"/> of the root items.
        /// </summary>
        public HierarchicalDataTemplate HierarchicalItemTemplate
        {
            get { return (HierarchicalDataTemplate)this.GetValue(HierarchicalItemTemplateProperty); }
            set { this.SetValue(HierarchicalItemTemplateProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.HierarchicalItemTemplate"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty HierarchicalItemTemplateProperty = DependencyProperty.Register(
            "HierarchicalItemTemplate",
            typeof(HierarchicalDataTemplate),
            typeof(XamTree),
            null);

        #endregion // HierarchicalItemTemplate

        #region ActiveItem

        /// <summary>
        /// Gets/sets the data of the active item, the one that the keys act on.
        /// </summary>
        public object ActiveItem
        {
            get { return this.GetValue(ActiveItemProperty); }
            set { this.SetValue(ActiveItemProperty, value); }
        }

        /// <summary>
        /// Identifies the <see cref="XamTree.ActiveItem"/> dependency property.
        /// </summary>
        public static readonly DependencyProperty ActiveItemProperty = DependencyProperty.Register(
            "ActiveItem",
            typeof(object),
            typeof(XamTree),
            new PropertyMetadata(new PropertyChangedCallback(ActiveItemChanged)));

        private static void ActiveItemChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            XamTree tree = (XamTree)obj;
            XamTreeItem oldItem = tree.ResolveItem(e.OldValue);
            XamTreeItem newItem = tree.ResolveItem(e.NewValue);

            if (oldItem != null)
            {
                VisualStateManager.GoToState(oldItem, "InActive", true);
            }

            if (newItem != null)
            {
                VisualStateManager.GoToState(newItem, "Active", true);
            }
        }

        #endregion // ActiveItem

        #region XamTreeItems

        /// <summary>
        /// Gets the root <see cref="XamTreeItem"/>s.
        /// </summary>
        public XamTreeItemsCollection XamTreeItems
        {
            get
            {
                if (this._xamTreeItems == null)
                {
                    this._xamTreeItems = new XamTreeItemsCollection(this, null);
                }

                return this._xamTreeItems;
            }
        }

        #endregion // XamTreeItems

        #endregion // Public Properties

        #region Public Methods

        /// <summary>
        /// Unselects every selected item.
        /// </summary>
        public void ClearSelection()
        {
            foreach (object item in this._selectedItems.ToArray())
            {
                this.UnselectItem(item);
            }
        }

        /// <summary>
        /// Returns the containers of the selected items.
        /// </summary>
        public List<XamTreeItem> GetSelectedXamTreeItems()
        {
            List<XamTreeItem> nodes = new List<XamTreeItem>();

            foreach (object item in this._selectedItems)
            {
                XamTreeItem node = this.ResolveItem(item);

                if (node != null)
                {
                    nodes.Add(node);
                }
            }

            return nodes;
        }

        #endregion // Public Methods

        #region Base Class Overrides

        /// <summary>
        /// Returns a new root container, made from <see cref="DefaultItemsContainer"/> where it gives a <see cref="XamTreeItem"/>.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            XamTreeItem item = null;

            if (this.DefaultItemsContainer != null)
            {
                item = this.DefaultItemsContainer.LoadContent() as XamTreeItem;
            }

            if (item != null)
            {
                item.IsGenerated = true;
                return item;
            }

            return new XamTreeItem(true);
        }

        /// <summary>
        /// Determines if an item is a container item.
        /// </summary>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is XamTreeItem;
        }

        /// <summary>
        /// Prepares a root container for its item; containers prepared here are real items.
        /// </summary>
        protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
        {
            XamTreeItem itemContainer = element as XamTreeItem;

            if (itemContainer != null)
            {
                itemContainer.IsTempItem = false;
            }

            this.HandlePrepareContainerForItemOverride(element, item);
        }

        /// <summary>
        /// Acts on a key that the items have not handled.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (!e.Handled)
            {
                this.InternalOnKeyDown(e);
            }
        }

        /// <summary>
        /// Shows where a drop would go and sets the effects of the drag.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            base.OnDragOver(e);

            DropPosition position;
            XamTreeItem target = this.GetDropTarget(e, out position);
            DragAction action = this.GetDragAction(target, position, e);

            XamTreeItem dropTarget = action == DragAction.Invalid ? null : target;

            if (this._dropTarget != null && this._dropTarget != dropTarget)
            {
                VisualStateManager.GoToState(this._dropTarget, "NoDrop", true);
            }

            this._dropTarget = dropTarget;

            if (dropTarget != null)
            {
                VisualStateManager.GoToState(dropTarget, position.ToString(), true);
            }

            e.Effects = GetEffects(action);
            e.Handled = true;
        }

        /// <summary>
        /// Moves or copies the dragged item's data to where it is dropped.
        /// </summary>
        protected override void OnDrop(DragEventArgs e)
        {
            base.OnDrop(e);

            DropPosition position;
            XamTreeItem target = this.GetDropTarget(e, out position);
            DragAction action = this.GetDragAction(target, position, e);

            if (action != DragAction.Invalid)
            {
                object data = this._draggedItem.Data;

                if (action == DragAction.Move)
                {
                    GetEditableList(this.GetParentControl(this._draggedItem)).Remove(data);
                }

                if (position == DropPosition.DropOnto)
                {
                    GetEditableList(target).Add(data);
                    target.SetCurrentValue(XamTreeItem.IsExpandedProperty, true);
                }
                else
                {
                    IList list = GetEditableList(this.GetParentControl(target));
                    int index = list.IndexOf(target.Data);

                    list.Insert(position == DropPosition.DropAfter ? index + 1 : index, data);
                }
            }

            e.Effects = GetEffects(action);
            e.Handled = true;
        }

        /// <summary>
        /// Returns a <see cref="XamTreeAutomationPeer"/> for the tree.
        /// </summary>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new XamTreeAutomationPeer(this);
        }

        #endregion // Base Class Overrides

        #region Internal

        #region MouseOverItem

        /// <summary>
        /// Gets/sets the item under the mouse.
        /// </summary>
        internal XamTreeItem MouseOverItem { get; set; }

        #endregion // MouseOverItem

        #region Containers

        /// <summary>
        /// Maps the item to a real container and returns the container to prepare: a temporary
        /// node is never mapped and gives way to the real container of its item.
        /// </summary>
        internal XamTreeItem RegisterXamTreeNode(XamTreeItem node, object item, DataTemplate defaultItemsContainer)
        {
            XamTreeItem registered;

            if (node.IsTempItem)
            {
                if (item != null && this._nodes.TryGetValue(item, out registered))
                {
                    node = registered;
                }
            }
            else if (item != null)
            {
                this._nodes[item] = node;
            }

            if (node.DefaultItemsContainer == null && defaultItemsContainer != null)
            {
                node.DefaultItemsContainer = defaultItemsContainer;
            }

            return node;
        }

        /// <summary>
        /// Returns the container of an item: the item itself when it is a <see cref="XamTreeItem"/>,
        /// else its registered container, else null.
        /// </summary>
        internal XamTreeItem ResolveItem(object item)
        {
            if (item == null)
            {
                return null;
            }

            XamTreeItem node = item as XamTreeItem;

            if (node == null)
            {
                this._nodes.TryGetValue(item, out node);
            }

            return node;
        }

        /// <summary>
        /// Returns the panel that holds the owner's child containers (the tree's for a null owner),
        /// or null while it has none.
        /// </summary>
        internal Panel ResolveItemItemsPanel(XamTreeItem owner)
        {
            Control control = owner != null ? (Control)owner : this;

            if (control.Template == null)
            {
                return null;
            }

            ItemsPresenter presenter = control.Template.FindName("ItemsPresenter", control) as ItemsPresenter;

            if (presenter == null || VisualTreeHelper.GetChildrenCount(presenter) == 0)
            {
                return null;
            }

            return VisualTreeHelper.GetChild(presenter, 0) as Panel;
        }

        /// <summary>
        /// Unlike PrepareContainerForItemOverride, this path leaves IsTempItem as it is.
        /// </summary>
        internal void CallPrepareContainerForItemOverride(DependencyObject element, object item)
        {
            this.HandlePrepareContainerForItemOverride(element, item);
        }

        private void HandlePrepareContainerForItemOverride(DependencyObject element, object item)
        {
            XamTreeItem node = element as XamTreeItem;

            if (node != null)
            {
                node = this.RegisterXamTreeNode(node, item, this.DefaultItemsContainer);
                node.PrepareContent(this, null, item, this.ItemTemplate, this.HierarchicalItemTemplate, null, this.DisplayMemberPath);
            }
            else
            {
                base.PrepareContainerForItemOverride(element, item);
            }
        }

        #endregion // Containers

        #region Selection

        internal bool IsItemSelected(object item)
        {
            return this._selectedItems.Contains(item);
        }

        /// <summary>
        /// Selects an item by its DataResolved key. With useModifiers (a click or a key) an Extended
        /// tree reads Ctrl and Shift, and an item with a TargetUri is navigated to.
        /// </summary>
        internal void SelectItem(object item, bool useModifiers)
        {
            XamTreeItem node = this.ResolveItem(item);

            if (this.SelectionType == ItemSelectionType.None)
            {
                if (node != null && node.IsSelected)
                {
                    node.SetCurrentValue(XamTreeItem.IsSelectedProperty, false);
                    node.EnsureCommonVisualState();
                }

                return;
            }

            bool extended = this.SelectionType == ItemSelectionType.Extended;
            ModifierKeys modifiers = useModifiers ? Keyboard.Modifiers : ModifierKeys.None;

            if (extended && (modifiers & ModifierKeys.Control) != 0)
            {
                if (this.IsItemSelected(item))
                {
                    this.UnselectItem(item);
                    return;
                }

                this.AddToSelection(item);
            }
            else if (extended && (modifiers & ModifierKeys.Shift) != 0)
            {
                List<XamTreeItem> visibleItems = this.GetVisibleItems();
                int from = IndexOfKey(visibleItems, this.ActiveItem);
                int to = IndexOfKey(visibleItems, item);

                for (int i = Math.Min(from, to); from >= 0 && to >= 0 && i <= Math.Max(from, to); i++)
                {
                    this.AddToSelection(visibleItems[i].DataResolved);
                }

                this.AddToSelection(item);
            }
            else
            {
                if (!extended || useModifiers)
                {
                    foreach (object selected in this._selectedItems.ToArray())
                    {
                        if (!object.Equals(selected, item))
                        {
                            this.UnselectItem(selected);
                        }
                    }
                }

                this.AddToSelection(item);
            }

            if (useModifiers && node != null && node.TargetUri != null)
            {
                this.Navigate(node);
            }
        }

        internal void UnselectItem(object item)
        {
            this._selectedItems.Remove(item);

            XamTreeItem node = this.ResolveItem(item);

            if (node != null)
            {
                node.SetCurrentValue(XamTreeItem.IsSelectedProperty, false);
                node.EnsureCommonVisualState();
            }
        }

        private void AddToSelection(object item)
        {
            if (!this._selectedItems.Contains(item))
            {
                this._selectedItems.Add(item);
            }

            XamTreeItem node = this.ResolveItem(item);

            if (node != null)
            {
                node.SetCurrentValue(XamTreeItem.IsSelectedProperty, true);
                node.EnsureCommonVisualState();
            }
        }

        private void Navigate(XamTreeItem node)
        {
            Window window = Window.GetWindow(this);
            Frame frame = null;

            if (window != null && !string.IsNullOrEmpty(node.TargetFrame))
            {
                frame = window.FindName(node.TargetFrame) as Frame;
            }

            if (frame != null)
            {
                frame.Navigate(node.TargetUri);
                return;
            }

            NavigationService service = NavigationService.GetNavigationService(this);

            if (service != null)
            {
                service.Navigate(node.TargetUri);
            }
        }

        #endregion // Selection

        #region Events

        internal bool OnItemExpansionChanging(XamTreeItem item, bool isExpanded)
        {
            ItemExpansionEventArgs args = new ItemExpansionEventArgs(item, isExpanded);

            if (this.ItemExpansionChanging != null)
            {
                this.ItemExpansionChanging(this, args);
            }

            return args.Cancel;
        }

        internal void OnItemExpansionChanged(XamTreeItem item, bool isExpanded)
        {
            if (this.ItemExpansionChanged != null)
            {
                this.ItemExpansionChanged(this, new ItemExpansionEventArgs(item, isExpanded));
            }
        }

        internal bool OnItemCheckChanging(object item, bool? isChecked)
        {
            ItemCheckEventArgs args = new ItemCheckEventArgs(this.ResolveItem(item), isChecked);

            if (this.ItemCheckChanging != null)
            {
                this.ItemCheckChanging(this, args);
            }

            return args.Cancel;
        }

        internal void OnItemCheckChanged(object item, bool? isChecked)
        {
            if (this.ItemCheckChanged != null)
            {
                this.ItemCheckChanged(this, new ItemCheckEventArgs(this.ResolveItem(item), isChecked));
            }
        }

        #endregion // Events

        #region Keys

        /// <summary>
        /// Down and Up move through the visible items, Right expands or goes to the first child,
        /// Left collapses or goes to the parent, Space toggles a visible checkbox.
        /// </summary>
        internal void InternalOnKeyDown(KeyEventArgs e)
        {
            XamTreeItem active = this.ResolveItem(this.ActiveItem);
            XamTreeItem target = null;

            switch (e.Key)
            {
                case Key.Down:
                case Key.Up:
                    {
                        List<XamTreeItem> visibleItems = this.GetVisibleItems();
                        int index = active == null ? -1 : IndexOfKey(visibleItems, this.ActiveItem);

                        if (index < 0)
                        {
                            index = 0;
                        }
                        else
                        {
                            index += e.Key == Key.Down ? 1 : -1;
                        }

                        if (index >= 0 && index < visibleItems.Count)
                        {
                            target = visibleItems[index];
                        }

                        break;
                    }

                case Key.Right:
                    if (active != null && active.HasChildren)
                    {
                        if (active.IsExpanded)
                        {
                            target = active.XamTreeItems[0];
                        }
                        else
                        {
                            active.SetCurrentValue(XamTreeItem.IsExpandedProperty, true);
                        }
                    }

                    break;

                case Key.Left:
                    if (active != null)
                    {
                        if (active.IsExpanded)
                        {
                            active.SetCurrentValue(XamTreeItem.IsExpandedProperty, false);
                        }
                        else
                        {
                            target = this.ResolveItem(active.ParentItem);
                        }
                    }

                    break;

                case Key.Space:
                    if (active != null && active.CheckBoxVisibilityResolved == ExtendedVisibility.Visible)
                    {
                        active.SetCurrentValue(XamTreeItem.IsCheckedProperty, active.IsChecked != true);
                    }

                    break;

                default:
                    return;
            }

            if (target != null)
            {
                this.SelectItem(target.DataResolved, true);
                this.ActiveItem = target.DataResolved;
                target.ScrollItemIntoView();
            }

            e.Handled = true;
        }

        /// <summary>
        /// Returns the root items and, under each expanded item, its children, in order.
        /// </summary>
        private List<XamTreeItem> GetVisibleItems()
        {
            List<XamTreeItem> visibleItems = new List<XamTreeItem>();

            AddVisibleItems(this.XamTreeItems, visibleItems);

            return visibleItems;
        }

        private static void AddVisibleItems(XamTreeItemsCollection items, List<XamTreeItem> visibleItems)
        {
            foreach (XamTreeItem item in items)
            {
                if (item != null)
                {
                    visibleItems.Add(item);

                    if (item.IsExpanded)
                    {
                        AddVisibleItems(item.XamTreeItems, visibleItems);
                    }
                }
            }
        }

        private static int IndexOfKey(List<XamTreeItem> items, object key)
        {
            return items.FindIndex(item => object.Equals(item.DataResolved, key));
        }

        #endregion // Keys

        #region Drag and drop

        /// <summary>
        /// Drags the item: a drop on this tree moves it, or copies it with Ctrl held.
        /// </summary>
        internal void StartDrag(XamTreeItem item)
        {
            this._draggedItem = item;

            DragDrop.DoDragDrop(item, item, DragDropEffects.Move | DragDropEffects.Copy);

            if (this._dropTarget != null)
            {
                VisualStateManager.GoToState(this._dropTarget, "NoDrop", true);
            }

            this._dropTarget = null;
            this._draggedItem = null;
        }

        /// <summary>
        /// Returns the item under the mouse, and where in its header the mouse is.
        /// </summary>
        private XamTreeItem GetDropTarget(DragEventArgs e, out DropPosition position)
        {
            XamTreeItem target = VisualTreeUtilities.GetAncestor<XamTreeItem>(e.OriginalSource as DependencyObject);

            position = DropPosition.DropOnto;

            if (target != null)
            {
                FrameworkElement header = target.HeaderElement != null ? (FrameworkElement)target.HeaderElement : target;
                double y = e.GetPosition(header).Y;

                if (y < header.ActualHeight / 4)
                {
                    position = DropPosition.DropBefore;
                }
                else if (y > header.ActualHeight * 3 / 4)
                {
                    position = DropPosition.DropAfter;
                }
            }

            return target;
        }

        private DragAction GetDragAction(XamTreeItem target, DropPosition position, DragEventArgs e)
        {
            if (this._draggedItem == null || target == null)
            {
                return DragAction.Invalid;
            }

            for (XamTreeItem node = target; node != null; node = this.ResolveItem(node.ParentItem))
            {
                if (node == this._draggedItem)
                {
                    return DragAction.Invalid;
                }
            }

            DragAction action = (e.KeyStates & DragDropKeyStates.ControlKey) != 0 ? DragAction.Copy : DragAction.Move;
            ItemsControl targetControl = position == DropPosition.DropOnto ? target : this.GetParentControl(target);

            if (GetEditableList(targetControl) == null ||
                (action == DragAction.Move && GetEditableList(this.GetParentControl(this._draggedItem)) == null) ||
                (action == DragAction.Copy && this._draggedItem.Data is UIElement))
            {
                return DragAction.Invalid;
            }

            return action;
        }

        private ItemsControl GetParentControl(XamTreeItem item)
        {
            XamTreeItem parent = this.ResolveItem(item.ParentItem);

            return parent != null ? (ItemsControl)parent : this;
        }

        /// <summary>
        /// Returns the list that holds the control's items, or null where it cannot be changed.
        /// </summary>
        private static IList GetEditableList(ItemsControl control)
        {
            if (control.ItemsSource == null)
            {
                return control.Items;
            }

            IList list = control.ItemsSource as IList;

            if (list == null || list.IsReadOnly || list.IsFixedSize || !(list is INotifyCollectionChanged))
            {
                return null;
            }

            return list;
        }

        private static DragDropEffects GetEffects(DragAction action)
        {
            if (action == DragAction.Move)
            {
                return DragDropEffects.Move;
            }

            return action == DragAction.Copy ? DragDropEffects.Copy : DragDropEffects.None;
        }

        #endregion // Drag and drop

        #region Scrolling

        /// <summary>
        /// Expands the item's ancestors and brings the item into view after layout, or once it is loaded.
        /// A temporary item never loads: the real container that the layout makes for its data is
        /// brought into view instead.
        /// </summary>
        internal void ScrollItemIntoView(XamTreeItem item)
        {
            for (XamTreeItem parent = this.ResolveItem(item.ParentItem); parent != null; parent = this.ResolveItem(parent.ParentItem))
            {
                parent.SetCurrentValue(XamTreeItem.IsExpandedProperty, true);
            }

            if (item.IsTempItem)
            {
                this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate
                {
                    XamTreeItem node = this.ResolveItem(item.DataResolved);

                    if (node != null && !node.IsTempItem)
                    {
                        this.ScrollItemIntoView(node);
                    }
                }));

                return;
            }

            if (!item.IsLoaded)
            {
                item.ScrollToViewWhenLoaded = true;
                return;
            }

            this.Dispatcher.BeginInvoke(DispatcherPriority.Loaded, new Action(delegate
            {
                FrameworkElement element = item.HeaderElement != null ? (FrameworkElement)item.HeaderElement : item;

                element.BringIntoView();
            }));
        }

        #endregion // Scrolling

        #endregion // Internal
    }

    #endregion // XamTree
}
