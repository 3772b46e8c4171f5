namespace Infragistics.Controls.Menus
{
	#region Using directives

	using System;
	using System.Collections.Generic;
	using System.Collections.Specialized;
	using System.ComponentModel;
	using System.Windows;
	using System.Windows.Automation.Peers;
	using System.Windows.Controls;
	using System.Windows.Controls.Primitives;
	using System.Windows.Data;
	using System.Windows.Input;
	using System.Windows.Markup;
	using System.Windows.Media.Animation;
	using System.Windows.Threading;
	using Infragistics.AutomationPeers;
	using Infragistics.Controls.Primitives;
    using Infragistics;

	#endregion // Using directives

	#region XamTreeItem

	/// <summary>
	/// Represents a <see cref="XamTree"/> control item.
	/// </summary>
    [TemplatePart(Name = "ExpansionIndicator", Type = typeof(ExpansionIndicator))]
    [TemplateVisualState(GroupName = "DropStates", Name = "NoDrop")]
    [TemplateVisualState(GroupName = "DropStates", Name = "DropOnto")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Selected")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Disabled")]
    [TemplatePart(Name = "Header", Type = typeof(FrameworkElement))]
    [ContentProperty("Items")]
    [TemplatePart(Name = "ExpandedIcon", Type = typeof(ContentControl))]
    [TemplatePart(Name = "CollapsedIcon", Type = typeof(ContentControl))]
    [TemplatePart(Name = "CheckBox", Type = typeof(CheckBox))]
    [TemplateVisualState(GroupName = "CommonStates", Name = "Normal")]
    [TemplateVisualState(GroupName = "CommonStates", Name = "MouseOver")]
    [TemplatePart(Name = "MouseHitArea", Type = typeof(FrameworkElement))]
    [TemplateVisualState(GroupName = "ExpansionStates", Name = "Expanded")]
    [TemplateVisualState(GroupName = "ExpansionStates", Name = "Collapsed")]
    [TemplateVisualState(GroupName = "ActiveStates", Name = "Active")]
    [TemplateVisualState(GroupName = "ActiveStates", Name = "InActive")]
    [TemplateVisualState(GroupName = "DropStates", Name = "DropBefore")]
    [TemplateVisualState(GroupName = "DropStates", Name = "DropAfter")]
	public class XamTreeItem : ItemsControl, INotifyPropertyChanged, IProvidePropertyPersistenceSettings
	{
		#region Fields

		private ContentControl _expandedIcon;
		private ContentControl _collapsedIcon;
		private FrameworkElement _contentContainer;
		private ExpansionIndicator _expansionIndicator;
		private object _parentItem;
		private object _data;
		private Style _itemsStyle;
		private XamTree _tree;
		private CheckBox _checkBox;
		private bool _isMouseDown;
		private bool _cancelingPropertyChanged;
		private bool? _isChecked;
		private long _doubleClickTimeStamp;
		private bool _delayLoadingHeader;
		private bool _didntHaveParentWhenCheckedWasSet;

		#endregion //Fields

		#region Constructor

		static XamTreeItem()
		{
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(XamTreeItem), new FrameworkPropertyMetadata(typeof(XamTreeItem)));
		}

		/// <summary>
		/// Initializes a new instance of the XamTreeItem class.
		/// </summary>
		public XamTreeItem() : base()
		{
			// Keyboard input is handled by the tree, to which OnKeyDown forwards; the item itself
			// is not a tab stop.
			this.IsTabStop = false;
			// Matches the property's default of false, so the first change to true is seen as a
			// change.
			_isChecked = false;

			this.Loaded += new RoutedEventHandler(XamTreeItem_Loaded);
			this.IsEnabledChanged += new DependencyPropertyChangedEventHandler(XamTreeItem_IsEnabledChanged);
		}

		internal XamTreeItem(bool isGenerated) : this()
		{
			this.IsGenerated = isGenerated;
		}
		#endregion //Constructor
	
		#region Base Class Overrides

		#region OnApplyTemplate

		/// <summary>
		/// Builds the visual tree for the item when a new template is applied.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.EnsureExpandedIconIndicator();

			this.EnsureCollapsedIconIndicator();

			this.EnsureCheckBox();

			this.EnsureExpansionIndicator();

			// A UI element can be the content of only one presenter, so the header is removed from
			// the old presenter before the new template's presenter takes it.
			if (this.HeaderElement != null)
			{
				this.HeaderElement.Content = null;
			}

			this.HeaderElement = this.GetTemplateChild("Header") as ContentPresenter;

			if (this.HeaderElement != null)
			{
				this.HeaderElement.Content = this.Header;
			}

			// show the expansion indicator if we have children
			if (this.HasChildren && this.ExpansionIndicator != null)
			{
				this.ExpansionIndicator.IndicatorVisibility = Visibility.Visible;
			}

			this.EnsureContentContainer();

			// VisualStates
			if (this.IsExpanded && this.HasChildren)
			{
				VisualStateManager.GoToState(this, "Expanded", false);
			}
			else
			{
				VisualStateManager.GoToState(this, "Collapsed", false);
			}

			// an item without children can't stay expanded
			if (HasChildren == false)
			{
				this.IsExpanded = false;
			}

			if (this.IsSelected)
			{
				//need to ensure selection again since we may have gotten here before PrepareContainerForItemOverride
				// and we were not part of the xamTree yet.
				if (_tree != null &&
					_tree.IsItemSelected(this.DataResolved) == false)
				{
					_tree.SelectItem(this.DataResolved, false);
				}

				VisualStateManager.GoToState(this, "Selected", false);
			}

			if (this.XamTree != null &&
				this.XamTree.ActiveItem == this.DataResolved)
			{
				VisualStateManager.GoToState(this, "Active", false);
			}

			this.EnsureCommonVisualState();
		}

	    #endregion //OnApplyTemplate

		#region GetContainerForItemOverride

        /// <summary>
        /// Returns an item that will be used as a container for itself. 
        /// </summary>
        /// <returns>An instance of tree item, either the default or the user provided DefaultItemsContainer template</returns>
        protected override DependencyObject GetContainerForItemOverride()
        {
            // A DefaultItemsContainer template that does not produce a XamTreeItem is ignored and
            // a plain generated item is used.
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

		#endregion //GetContainerForItemOverride

		#region IsItemItsOwnContainerOverride

        /// <summary>
        /// Determines if an item is a container item.
        /// </summary>
        /// <param name="item">Item instance to test.</param>
        /// <returns>Boolean indicating if a supplied item is of <see cref="XamTreeItem"/> type.</returns>
        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is XamTreeItem;
        }

		#endregion //IsItemItsOwnContainerOverride

		#region PrepareContainerForItemOverride

        /// <summary>
        /// Unlike PrepareContainerForItemOverride, this path leaves IsTempItem as it is.
        /// </summary>
        internal void CallPrepareContainerForItemOverride(DependencyObject element, object item)
        {
            this.HandlePrepareContainerForItemOverride(element, item);
        }

		/// <summary>
		/// Registration with the tree may return a different container than the one passed in;
		/// content is prepared on the returned one. Without a tree a XamTreeItem container is left
		/// unprepared, and only other containers go to the base class.
		/// </summary>
		private void HandlePrepareContainerForItemOverride(DependencyObject element, object item)
		{
			XamTreeItem node = element as XamTreeItem;

			if (node != null)
			{
				// registration must be done before the content is prepared.
				if (_tree != null)
				{
					node = _tree.RegisterXamTreeNode(node, item, this.DefaultItemsContainer);
					// This item's data is passed as the parent, which is what ParentItem and
					// EnsureLevel later resolve through the tree.
					node.PrepareContent(_tree, _data, item, this.ItemTemplate, this.HierarchicalItemTemplate, _itemsStyle, this.DisplayMemberPath);
				}
			}
			else
			{
				base.PrepareContainerForItemOverride(element, item);
			}
		}

		/// <summary>
		/// Element used to display the specified item.
		/// </summary>
		/// <param name="element">Element used to display the specified item.</param>
		/// <param name="item">Specified item.</param>
		protected override void PrepareContainerForItemOverride(DependencyObject element, object item)
		{
			XamTreeItem itemContainer = element as XamTreeItem;
            
			if (itemContainer != null)
			{
				// Containers prepared by the items host are real items, so they take part in Auto
				// check-state syncing in PrepareContent.
				itemContainer.IsTempItem = false;
			}

			this.HandlePrepareContainerForItemOverride(element, item);
		}

		#endregion //PrepareContainerForItemOverride

		#region OnItemsChanged

		/// <summary>
		/// Invoked when the items in the current item have changed.
		/// </summary>
		/// <param name="e">Provides information about the change.</param>
		protected override void OnItemsChanged(NotifyCollectionChangedEventArgs e)
		{
			base.OnItemsChanged(e);

			// Removing the last child collapses the item and hides the indicator.
			if (this.HasChildren == false)
			{
				this.IsExpanded = false;
			}

			if (this.ExpansionIndicator != null)
			{
				if (this.HasChildren)
				{
					this.ExpansionIndicator.IndicatorVisibility = Visibility.Visible;
				}
				else
				{
					this.ExpansionIndicator.IndicatorVisibility = Visibility.Collapsed;
				}
			}
		}
		#endregion //OnItemsChanged

        #region OnKeyDown

        /// <summary>
        /// Called when a key is pressed.
        /// </summary>
        /// <param name="e"><see cref="KeyEventArgs"/> instance.</param>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);

            // Assumes the item is registered with a tree; _tree is not checked here.
            _tree.InternalOnKeyDown(e);
        }
		#endregion //OnKeyDown

        #region OnMouseLeftButtonDown
        /// <summary>
        /// Invoked whenever an unhandled MouseLeftButtonDown routed event reaches this class in its route.
        /// Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">Event data for the event.</param>
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            if (!this.IgnoreMouseDown)
            {
                // toggle the expansion state when the node is double clicked
                if (DateTime.Now.Ticks - _doubleClickTimeStamp <= 4000000)
                {
                    this.IsExpanded = !this.IsExpanded;
                }
            }

            if (this.XamTree != null)
            {
                this.XamTree.Focus();

                // this is to work around a parent, child, grandchild structure
                // where after clicking on the grandchild node the parent's and
                // child's isExpanded property will toggle twice.
                XamTreeItem parent = this.XamTree.ResolveItem(this.ParentItem);
                if (parent != null)
                {
                    parent.IgnoreMouseDown = true;
                }
            }

            // this is to workaround for the double toggle
            if (!this.IgnoreMouseDown)
            {
                this._doubleClickTimeStamp = DateTime.Now.Ticks;
            }

            // The flag applies to one press only, so it is cleared here whether or not it was
            // used.
            this.IgnoreMouseDown = false;

            base.OnMouseLeftButtonDown(e);
        }

        #endregion  // OnMouseLeftButtonDown

        #region OnMouseLeftButtonUp

        /// <summary>
        /// Invoked whenever an unhandled MouseLeftButtonUp routed event reaches this class in its route.
        /// Implement this method to add class handling for this event.
        /// </summary>
        /// <param name="e">The MouseButtonEventArgs that contains the event data.</param>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (this._isMouseDown)
            {
                this._isMouseDown = false;
                this.ReleaseMouseCapture();
            }

            base.OnMouseLeftButtonUp(e);
        }
		#endregion //OnMouseLeftButtonUp
    
		#region OnMouseMove

		/// <summary>
		/// Invoked whenever an unhandled MouseMove routed event reaches this class in its route.
		/// Implement this method to add class handling for this event.
		/// </summary>
		/// <param name="e">The MouseEventArgs that contains the event data.</param>
		protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
		{
			// _isMouseDown is only set by a press on the hit area, so dragging starts on the first
			// move after such a press.
			if (this._isMouseDown)
			{
				if (this.IsDraggableResolved == true)
				{
					// Capture is released before StartDrag, since the drag operation needs the
					// mouse events.
					this.ReleaseMouseCapture();

					this.XamTree.StartDrag(this);

					this.XamTree.MouseOverItem = null;
				}

				// Cleared whether or not a drag started, so one press yields at most one drag
				// attempt.
				this._isMouseDown = false;
			}

			base.OnMouseMove(e);
		}
		#endregion //OnMouseMove

		#region OnCreateAutomationPeer

        /// <summary>
        /// Returns class-specific <see cref="AutomationPeer"/> subclass to be used by the automation infrastructure.
        /// </summary>
        /// <returns>The class-specific <see cref="AutomationPeer"/> subclass to be used by the automation infrastructure.</returns>
        protected override AutomationPeer OnCreateAutomationPeer()
        {
            return new XamTreeItemAutomationPeer(this);
        }

		#endregion OnCreateAutomationPeer

		#region ArrangeOverride

		/// <summary>
		/// Provides the behavior for the Arrange pass of layout.
		/// </summary>
		/// <param name="finalSize">Final area within the parent that XamTreeItem should use to arrange itself and its children.</param>
		/// <returns>
		/// Actual size.
		/// </returns>
		protected override Size ArrangeOverride(Size finalSize)
		{
			this.EnsureLevel();

			return base.ArrangeOverride(finalSize);
		}
		#endregion //ArrangeOverride

		#region MeasureOverride

		/// <summary>
		/// Override to change layout behavior.
		/// </summary>
		/// <param name="availableSize">Available size of the parent element.</param>
		/// <returns>
		/// Method is used to measure.
		/// </returns>
		protected override Size MeasureOverride(Size availableSize)
		{
			// Deferred header assignment for data that is a FrameworkElement, set in
			// PrepareContent. The flag is cleared first so it runs once; if the assignment throws
			// it is tried once more, and a second failure propagates.
			if (this._delayLoadingHeader == true)
			{
				try
				{
					this._delayLoadingHeader = false;

					this.Header = this.Data;
				}
				catch (Exception)
				{
					this.Header = this.Data;
				}
			}
			return base.MeasureOverride(availableSize);
		}
		#endregion //MeasureOverride

		#endregion //Base Class Overrides

		#region Public

		#region Public Properties

		#region IsExpanded

		/// <summary>
		/// Gets/sets a value indiciating if <see cref="XamTreeItem"/> expansion state.
		/// </summary>
		public bool IsExpanded
		{
			get
			{
				return (bool)GetValue(IsExpandedProperty);
			}
			set
			{
				SetValue(IsExpandedProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="XamTreeItem.IsExpanded"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsExpandedProperty = DependencyProperty.Register(
            "IsExpanded",
            typeof(bool),
            typeof(XamTreeItem),
            new PropertyMetadata(false, new PropertyChangedCallback(IsExpandedChanged)));

		private static void IsExpandedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
            // A cancelled change is undone by setting the opposite value, which re-enters this
            // callback. _cancelingPropertyChanged makes that second call only reset the flag, so
            // the tree is not asked again and no events are raised for the rollback.
            XamTreeItem sender = (XamTreeItem)obj;

			if (sender._cancelingPropertyChanged == false)
			{
				bool isExpanded = (bool)e.NewValue;

				// Without a tree the value changes but no visual state or notification follows.
				if (sender._tree != null)
				{
					// OnItemExpansionChanging returns true to cancel; the visual state, the tree's
					// changed notification and PropertyChanged then never occur.
					if (!sender._tree.OnItemExpansionChanging(sender, isExpanded))
					{
						if (isExpanded == true)
						{
							VisualStateManager.GoToState(sender, "Expanded", true);
						}
						else
						{
							VisualStateManager.GoToState(sender, "Collapsed", true);
						}

						sender._tree.OnItemExpansionChanged(sender, isExpanded);
                        sender.OnPropertyChanged("IsExpanded"); 
					}
					else
					{
						sender._cancelingPropertyChanged = true;

						sender.SetValue(XamTreeItem.IsExpandedProperty, !isExpanded);
					}
				}
			}
			else
			{
				sender._cancelingPropertyChanged = false;
			}
		}
		#endregion //IsExpanded

		#region HasChildren

		/// <summary>
		/// Gets a value indicating if the node has children
		/// </summary>
		public bool HasChildren
		{
			get
			{
				return this.Items.Count > 0;
			}
		}
		#endregion //HasChildren

		#region Header

		/// <summary>
		/// Gets/sets underlying header storage.
		/// </summary>
		public object Header
		{
			get
			{
				return GetValue(HeaderProperty);
			}
			set
			{
				SetValue(HeaderProperty, value);
			}
		}

		/// <summary>
		/// Identifies the XamTreeItem <see cref="XamTreeItem.Header"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register(
            "Header",
            typeof(object),
            typeof(XamTreeItem),
            new PropertyMetadata(new PropertyChangedCallback(HeaderChanged)));

		private static void HeaderChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
            XamTreeItem sender = (XamTreeItem)obj;

			if (sender.HeaderElement == null)
			{
				return;
			}

			sender.HeaderElement.Content = sender.Header;
		}
		#endregion //Header

		#region XamTree
		/// <summary>
		/// The hosting tree control
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public XamTree XamTree
		{
			get
			{
				return _tree;
			}
		}
		#endregion //XamTree

		#region ParentItem

		/// <summary>
		/// Gets the parent item of an item or an actual object.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public object ParentItem
		{
			get
			{
				return _parentItem;
			}
		}

		#endregion //ParentItem

		#region IsSelected

		/// <summary>
		/// Gets/sets a value indicating tree item selected state.
		/// </summary>
		public bool IsSelected
		{
			get
			{
				return (bool)GetValue(IsSelectedProperty);
			}
			set
			{
				SetValue(IsSelectedProperty, value);
			}
		}

		/// <summary>
		/// Identifies the XamTreeItem <see cref="XamTreeItem.IsSelected"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty IsSelectedProperty = DependencyProperty.Register(
            "IsSelected",
            typeof(bool),
            typeof(XamTreeItem),
            new PropertyMetadata(new PropertyChangedCallback(IsSelectedChanged)));

		private static void IsSelectedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
            XamTreeItem sender = (XamTreeItem)obj;

			if (sender._tree != null)
			{
				// Only the tree's selection is changed, and only when it differs from the new
				// value; without a tree the value changes with no notification.
				bool isSelected = sender._tree.IsItemSelected(sender.DataResolved);

				if ((bool)e.NewValue == true && isSelected == false)
				{
					sender._tree.SelectItem(sender.DataResolved, false);
				}
				else if (((bool)e.NewValue) == false)
				{
					if (isSelected == true)
					{
						sender._tree.UnselectItem(sender.DataResolved);
					}
				}

                sender.OnPropertyChanged("IsSelected"); 
			}
		}
		#endregion //IsSelected

		#region HierarchicalItemTemplate

		/// <summary>
		/// Gets/sets underlying <see cref="HierarchicalDataTemplate"/> storage.
		/// </summary>
		public HierarchicalDataTemplate HierarchicalItemTemplate
		{
			get
			{
				return (HierarchicalDataTemplate)GetValue(HierarchicalItemTemplateProperty);
			}
			set
			{
				SetValue(HierarchicalItemTemplateProperty, value);
			}
		}

		/// <summary>
		/// Identifies the XamTreeItem <see cref="XamTreeItem.HierarchicalItemTemplate"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty HierarchicalItemTemplateProperty = DependencyProperty.Register(
            "HierarchicalItemTemplate",
            typeof(HierarchicalDataTemplate),
            typeof(XamTreeItem),
            null);
		#endregion //HierarchicalItemTemplate

		#region Level

		/// <summary>
		/// Gets the item's level in the node hierarchy.
		/// </summary>
		public int Level
		{
			get
			{
				this.EnsureLevel();

				return (int)GetValue(LevelProperty);
			}
		}

		/// <summary>
		/// Counts resolvable ancestors: a root item has 0, a grandchild 2. The walk stops at a
		/// parent the tree cannot resolve, so the result can be lower than the real depth. It is
		/// recomputed on every arrange and read because the parent can change after preparation.
		/// </summary>
		private void EnsureLevel()
		{
			int level = 0;

			if (_tree != null)
			{
				    object parent = _parentItem;

				    while (parent != null)
				    {
					    level++;

					    XamTreeItem parentItem = _tree.ResolveItem(parent);

					    if (parentItem == null)
					    {
						    break;
					    }

					    parent = parentItem._parentItem;
				    }
			}

			this.SetValue(XamTreeItem.LevelProperty, level);
		}

		/// <summary>
		/// Identifies the XamTreeItem <see cref="XamTreeItem.Level"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty LevelProperty = DependencyProperty.Register(
            "Level",
            typeof(int),
            typeof(XamTreeItem),
            null);
		#endregion //Level

		#region Index

		/// <summary>
		/// Gets the index of an item or an actual data object either in itemscontrol.items or <see cref="XamTree"/> Items.
		/// </summary>
		[System.ComponentModel.Browsable(false)]
		public int Index
		{
			get
			{
				// Stays -1 without a tree, or when the parent item cannot be resolved to a
				// container.
				int index = -1;

				if (_tree != null)
				{
					if (_parentItem != null)
					{
						XamTreeItem parent = _tree.ResolveItem(_parentItem);

						if (parent != null)
						{
							index = parent.Items.IndexOf(_data);
						}
					}
					else
					{
						index = _tree.Items.IndexOf(_data);
					}
				}

				return index;
			}
		}

		#endregion //Index

		#region CollapsedIcon

		/// <summary>
		/// Gets/sets underlying object used for collapsed state icon representation.
		/// </summary>
		public object CollapsedIcon
		{
			get
			{
				return GetValue(CollapsedIconProperty);
			}
			set
			{
				SetValue(CollapsedIconProperty, value);
			}
		}

		/// <summary>
		/// Identifies the XamTreeItem <see cref="XamTreeItem.CollapsedIcon"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CollapsedIconProperty = DependencyProperty.Register(
            "CollapsedIcon",
            typeof(object),
            typeof(XamTreeItem),
            new PropertyMetadata(new PropertyChangedCallback(CollapsedIconContentChanged)));

		private static void CollapsedIconContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
            XamTreeItem sender = (XamTreeItem)obj;

			if (sender._collapsedIcon != null)
			{
				sender._collapsedIcon.Content = e.NewValue;
			}
		}

		#endregion //CollapsedIcon
				
		#region ExpandedIcon

		/// <summary>
		/// Gets/sets underlying object used for expanded state icon representation.
		/// </summary>
		public object ExpandedIcon
		{
			get
			{
				return GetValue(ExpandedIconProperty);
			}
			set
			{
				SetValue(ExpandedIconProperty, value);
			}
		}

		/// <summary>
		/// Identifies the XamTreeItem <see cref="XamTreeItem.ExpandedIcon"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty ExpandedIconProperty = DependencyProperty.Register(
            "ExpandedIcon",
            typeof(object),
            typeof(XamTreeItem),
            new PropertyMetadata(new PropertyChangedCallback(ExpandedIconContentChanged)));

		private static void ExpandedIconContentChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
            XamTreeItem sender = (XamTreeItem)obj;

			if (sender._expandedIcon != null)
			{
				sender._expandedIcon.Content = e.NewValue;
			}
		}
		#endregion //ExpandedIcon

		#region CheckBoxVisibility

		/// <summary>
		/// Gets/sets underlying ExtendedVisibility storage.
		/// </summary>
		[TypeConverter(typeof(NullableEnumTypeConverter<ExtendedVisibility>))]
		public ExtendedVisibility? CheckBoxVisibility
		{
			get
			{
				return (ExtendedVisibility?)GetValue(CheckBoxVisibilityProperty);
			}
			set
			{
				SetValue(CheckBoxVisibilityProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="XamTreeItem.CheckBoxVisibility"/> dependency property.
		/// </summary>
		public static readonly DependencyProperty CheckBoxVisibilityProperty = DependencyProperty.Register(
			"CheckBoxVisibility",
			typeof(ExtendedVisibility?),
			typeof(XamTreeItem),
			new PropertyMetadata(new PropertyChangedCallback(CheckBoxVisibilityChanged)));

		private static void CheckBoxVisibilityChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
            XamTreeItem sender = (XamTreeItem)obj;

			sender.UpdateCheckBoxVisiblity();
		}

		/// <summary>
		/// Gets a value indicating the resolved checkbox visibility.
		/// </summary>
		public ExtendedVisibility CheckBoxVisibilityResolved
		{
			// Item value wins, then the tree's value; without a tree the checkbox is collapsed.
			get
			{
				if (CheckBoxVisibility == null)
				{
					if (_tree != null)
					{
						return _tree.CheckBoxVisibility;
					}
					else
					{
						return ExtendedVisibility.Collapsed;
					}
				}
				else
				{
					return CheckBoxVisibility.Value;
				}
			}
		}
		#endregion

		#region IsChecked

		/// <summary>
        /// Gets/sets the IsChecked Value
		/// </summary>
        [TypeConverter(typeof(NullableBoolConverter))]
        public bool? IsChecked
        {
            get
            {
                return (bool?)GetValue(IsCheckedProperty);
            }
            set
            {
                SetValue(IsCheckedProperty, value);
            }
        }

		/// <summary>
		/// Identifies the <see cref="XamTreeItem.IsChecked"/> dependency property.
		/// </summary>
        public static readonly DependencyProperty IsCheckedProperty = DependencyProperty.Register(
            "IsChecked",
            typeof(bool?),
            typeof(XamTreeItem),
            new PropertyMetadata(false, new PropertyChangedCallback(IsCheckedChanged)));

        private static void IsCheckedChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
        {
            XamTreeItem treeNode = (XamTreeItem)obj;

            bool? isChecked = (bool?)e.NewValue;

            treeNode.SetIsChecked(isChecked);
        }

        /// <summary>
        /// Applies a new check value. With a tree, the tree may cancel it (OnItemCheckChanging
        /// returns true); the old value is then put back silently. Without a tree, only the need to
        /// replay the change is recorded.
        /// </summary>
        private void SetIsChecked(bool? value)
        {
            if (_tree != null)
            {
                // The flag forces a replay when the value was set before a tree was assigned, even
                // though _isChecked may already hold it; WalkThroughChildrenAndEnsureCheckState
                // relies on this.
                if (value != _isChecked || _didntHaveParentWhenCheckedWasSet == true)
                {
                    bool? oldValue = _isChecked;
                    // Stored before asking the tree, so relatives updated below already read the
                    // new value from this item.
                    _isChecked = value;

                    if (_tree.OnItemCheckChanging(this.DataResolved, value))
                    {
                        this.SetIsCheckedSilently(oldValue);
                        return;
					}
					else
					{
			            // Relatives are updated before OnItemCheckChanged, so handlers of that
			            // event see the whole hierarchy in its new state.
			            UpdateAllRelativesCheckState();

                        _tree.OnItemCheckChanged(this.DataResolved, value);

                        _didntHaveParentWhenCheckedWasSet = false;
                    }
                }
            }
            else
            {
                if (_isChecked != value)
                {
                    // Remembers that a value was applied with no tree to notify, so the tree is
                    // told once it is assigned.
                    _didntHaveParentWhenCheckedWasSet = true;
                }
            }

            if (_isChecked != value)
            {
                _isChecked = value;
                OnPropertyChanged("IsChecked"); 
            }
        }

        private void SetIsCheckedSilently(bool? value)
        {
            _isChecked = value;
            this.IsChecked = value;
		}

		private void WalkThroughChildrenAndEnsureCheckState()
		{
			SetIsChecked(IsChecked);

			foreach (XamTreeItem item in this.XamTreeItems)
			{
				item.WalkThroughChildrenAndEnsureCheckState();
			}
		}

        /// <summary>
        /// In Auto mode, pushes this item's value down to every descendant, then recomputes each
        /// ancestor from its children, nearest ancestor first.
        /// </summary>
        private void UpdateAllRelativesCheckState()
        {
            if (_tree.CheckBoxMode == CheckBoxMode.Auto)
            {
                // An indeterminate value on the item itself is turned into unchecked before it is
                // copied to the children, so descendants never receive null from here.
                if (_isChecked == null)
                {
                    this.SetIsCheckedSilently(false);
                }

			    foreach (XamTreeItem item in this.XamTreeItems)
			    {
					UpdateChildIsChecked(item, _isChecked);
			    }

			    XamTreeItem parent = _tree.ResolveItem(ParentItem);

			    while (parent != null)
			    {
				    // Each ancestor is recomputed after its own child, so a grandparent sees the
				    // parent's updated value.
				    parent.UpdateCheckStateFromChildren();
				    parent = _tree.ResolveItem(parent.ParentItem);
			    }
            }
        }

		/// <summary>
		/// Sets the value silently on the item and all its descendants, depth first; no tree check
		/// events are raised for them.
		/// </summary>
		private static void UpdateChildIsChecked(XamTreeItem item, bool? isChecked)
		{
			if (item != null)
			{
				item.SetIsCheckedSilently(isChecked);

				foreach (XamTreeItem child in item.XamTreeItems)
				{
					UpdateChildIsChecked(child, isChecked);
				}
			}
		}
		/// <summary>
		/// Derives the check state from the direct children: all equal gives that value, any
		/// difference gives null. Example: true, true gives true; true, false gives null. With no
		/// children the current value is kept.
		/// </summary>
		private void UpdateCheckStateFromChildren()
        {
            bool firstRun = true;

            bool? isChecked = this.IsChecked;

            foreach (XamTreeItem child in this.XamTreeItems)
            {
                // Null entries are skipped and do not count as the first child.
                if (child != null)
                {
                    if (firstRun == true)
                    {
                        isChecked = child.IsChecked;
                        firstRun = false;
                    }

                    if (isChecked != child.IsChecked)
                    {
                        isChecked = null;
                        // Once children differ the result is indeterminate, so the remaining
                        // children need not be compared.
                        break;
                    }
                }
            }

            // The silent setter is only used when the value changes, to avoid a needless property
            // update.
            if (_isChecked != isChecked)
            {
                this.SetIsCheckedSilently(isChecked);
            }
        }
		#endregion IsChecked

		#region XamTreeItems

		private XamTreeItemsCollection _xamTreeItems;

		/// <summary>
		/// Gets a list of <see cref="XamTreeItem"/> objects which are children of this instance.
		/// </summary>
		public XamTreeItemsCollection XamTreeItems
		{
			get
			{
				// Created lazily; Tree is refreshed on every read because the item may get its
				// tree after the collection was made.
				if (_xamTreeItems == null)
				{
                    _xamTreeItems = new XamTreeItemsCollection(_tree, this);
				}

                _xamTreeItems.Tree = _tree;

				return _xamTreeItems;
			}
		}
		#endregion //XamTreeItems

		#region Data

		/// <summary>
		/// Gets the data represented.
		/// </summary>
		public object Data
		{
			get
			{
				return _data;
			}
		}

		#endregion //Data

		#region IsDraggable

		/// <summary>
		/// Gets/sets a value indicating whether the item can be dragged.
		/// </summary>
        [TypeConverter(typeof(NullableBoolConverter))]
		public bool? IsDraggable
		{
			get
			{
				return (bool?)GetValue(IsDraggableProperty);
			}
			set
			{
				SetValue(IsDraggableProperty, value);
			}
		}

		/// <summary>
		/// Identifes the <see cref="XamTreeItem.IsDraggable"/> dependency property.
		/// </summary>
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.Register(
            "IsDraggable",
            typeof(bool?),
            typeof(XamTreeItem),
            null);


		/// <summary>
		/// Gets a value indicating resolved drag and drop behavior state.
		/// </summary>
		public bool IsDraggableResolved
		{
			get
			{
				// A null item value defers to the tree; without a tree the item is not draggable.
				if (this.IsDraggable == null)
				{
					return (this.XamTree != null && this.XamTree.IsDraggable);
				}
				else
				{
					return this.IsDraggable.Value;
				}
			}
		}

		#endregion //IsDraggable

		#region TargetUri
		/// <summary>
		/// Returns or sets a <see cref="Uri"/> indicating the source of the document 
		/// to display in the target frame or window.
		/// </summary>
		/// <seealso cref="TargetUriProperty"/>
		public Uri TargetUri
		{
            get { return (Uri)this.GetValue(TargetUriProperty); }
			set { this.SetValue(TargetUriProperty, value); }
		}

		/// <summary>
		/// Identifes the <see cref="XamTreeItem.TargetUri"/> dependency property.
		/// </summary>
		/// <seealso cref="TargetUriProperty"/>
		public static readonly DependencyProperty TargetUriProperty = DependencyProperty.Register(
			"TargetUri",
			typeof (Uri ),
			typeof(XamTreeItem),
			null );
		#endregion //TargetUri
	
		#region TargetFrame
		/// <summary>
		/// Returns or sets a string indicating the target frame where content indicated by 
		/// <see cref="XamTreeItem.TargetUri"/> should be displayed.
		/// </summary>
		/// <seealso cref="TargetFrameProperty"/>
		public string TargetFrame
		{
			get { return (string)this.GetValue( TargetFrameProperty ); }
			set { this.SetValue( TargetFrameProperty, value ); }
		}

		/// <summary>
		/// Identifies the <see cref="XamTreeItem.TargetFrame"/> dependency property
		/// </summary>
		/// <seealso cref="TargetUri"/>
		/// <seealso cref="TargetFrame"/>
		public static readonly DependencyProperty TargetFrameProperty = DependencyProperty.Register(
			"TargetFrame",
			typeof (string ),
			typeof(XamTreeItem),
			null );
		#endregion //TargetFrame	

		#region DefaultItemsContainer
		/// <summary>
		/// Returns or sets the <see cref="DataTemplate"/> to use as the default items containter.
		/// </summary>
		/// <remarks>
		/// This property is used when the default instantiation of XamTreeItem are not what the user wants
		/// </remarks>
		/// <seealso cref="DefaultItemsContainerProperty"/>
		public DataTemplate DefaultItemsContainer
		{
			get { return (DataTemplate)this.GetValue( DefaultItemsContainerProperty ); }
			set { this.SetValue( DefaultItemsContainerProperty, value ); }
		}

		/// <summary>
		/// Identifies the <see cref="XamTreeItem.DefaultItemsContainer"/> dependency property
		/// </summary>
		/// <seealso cref="DefaultItemsContainer"/>
		public static readonly DependencyProperty DefaultItemsContainerProperty = DependencyProperty.Register(
			"DefaultItemsContainer",
			typeof (DataTemplate ),
			typeof(XamTreeItem),
			null );
		#endregion //DefaultItemsContainer

		#region CheckBoxStyle

		/// <summary>
		/// Gets/sets underlying checkbox style.
		/// </summary>
		public Style CheckBoxStyle
		{
			get
			{
				return (Style)GetValue(CheckBoxStyleProperty);
			}
			set
			{
				SetValue(CheckBoxStyleProperty, value);
			}
		}

		/// <summary>
		/// Identifies the <see cref="XamTreeItem.CheckBoxStyle"/> dependency property.
		/// </summary>
        public static readonly DependencyProperty CheckBoxStyleProperty = DependencyProperty.Register(
            "CheckBoxStyle",
            typeof(Style),
            typeof(XamTreeItem),
            new PropertyMetadata(new PropertyChangedCallback(CheckBoxStyleChanged)));

		private static void CheckBoxStyleChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
		{
            XamTreeItem sender = (XamTreeItem)obj;

			if (sender._checkBox != null)
			{
				sender._checkBox.Style = sender.CheckBoxStyleResolved;
			}

            sender.InvalidateItem();
		}

		/// <summary>
		/// Gets a value indicating resolved checkbox style.
		/// </summary>
		public Style CheckBoxStyleResolved
		{
			// Item style wins, then the tree's style; null leaves the checkbox's style untouched
			// at the callers.
			get
			{
				if (this.CheckBoxStyle != null)
				{
					return this.CheckBoxStyle;
				}

				if (_tree != null)
				{
					return _tree.CheckBoxStyle;
				}

				return null;
			}
		}
		#endregion //CheckBoxStyle

		#endregion Public Properties

		#region Public Methods

		/// <summary>
		/// Brings the current XamTreeItem into view.
		/// </summary>
		public void ScrollItemIntoView()
		{
			if (_tree != null)
			{
				this._tree.ScrollItemIntoView(this);
			}
		}

		#endregion Public Methods

		#endregion Public

		#region Internal
		#region Internal Properties

		#region ExpansionIndicator

		/// <summary>
		/// Gets/sets the expansion indicator element taken from the template.
		/// </summary>
		protected internal Infragistics.Controls.Primitives.ExpansionIndicator ExpansionIndicator
		{
			get
			{
				return _expansionIndicator;
			}
			set
			{
				_expansionIndicator = value;
			}
		}

		#endregion //ExpansionIndicator

		#region ItemTemplate

		/// <summary>
		/// Returns the ItemTemplate property setting used to apply for this item.
		/// </summary>
		internal DataTemplate ActualItemTemplate { get; set; }

		#endregion //ItemTemplate

		#region HeaderElement

		internal ContentPresenter HeaderElement { get; set; }

		#endregion //HeaderElement

		#region ScrollToViewWhenLoaded

		internal bool ScrollToViewWhenLoaded { get; set; }

		#endregion //ScrollToViewWhenLoaded

		#region IsGenerated
		internal bool IsGenerated { get; set; }
		#endregion //IsGenerated

		#region DataResolved

		/// <summary>
		/// Primitive and string data can hold equal values in several items, which would make them
		/// indistinguishable as keys for selection and lookup; for these the container itself is
		/// used. Example: two children with data 5 each resolve to their own containers.
		/// </summary>
		internal object DataResolved
		{
			get
			{
				if (this.Data != null)
				{
					if (this.Data.GetType().IsPrimitive || this.Data is string)
					{
						return this;
					}
				}

				return this.Data;
			}
		}

		#endregion //DataResolved

		#region CheckBox

		internal CheckBox CheckBox
		{
			get
			{
				return _checkBox;
			}
		}

		#endregion //CheckBox

		#region IsTempItem

		internal bool IsTempItem { get; set; }

		#endregion

		#region IgnoreMouseDown
		internal bool IgnoreMouseDown { get; set; }
		#endregion //IgnoreMouseDown

		#endregion Internal Properties

		#region Internal Methods

		/// <summary>
		/// Makes preparation for item representation.
		/// </summary>
		/// <param name="tree"><see cref="XamTree"/> associated with this item.</param>
		/// <param name="parent">Parent object.</param>
		/// <param name="data">Data for this node.</param>
		/// <param name="itemTemplate">Item template.</param>
		/// <param name="hierarchicalItemTemplate"><see cref="HierarchicalDataTemplate"/> Template for nodeset.</param>
		/// <param name="itemsStyle">Style for the item container</param>
		/// <param name="displayMemberPath">Data path.</param>
		protected internal virtual void PrepareContent(XamTree tree, object parent, object data, DataTemplate itemTemplate, HierarchicalDataTemplate hierarchicalItemTemplate, Style itemsStyle, string displayMemberPath)
		{
			// The tree, data and parent must be set first; level, header bindings and check state
			// below all read them.
			_tree = tree;
			_data = data;
            _parentItem = parent;

            // make sure that the container's level property is set
            this.EnsureLevel();

			// The display member binding is used only when neither template is given and a path is
			// present.
			if (itemTemplate == null &&
				hierarchicalItemTemplate == null &&
				!string.IsNullOrEmpty(displayMemberPath))
			{
				Binding binding = new Binding(displayMemberPath);
				binding.Source = data;
				binding.Mode = BindingMode.OneWay;

				this.SetBinding(HeaderProperty, binding);
			}

			bool setHeader = true;

			// A FrameworkElement as data is not used as header right away; MeasureOverride assigns
			// it on the first layout pass, and the templates below are skipped for it.
			if (data != this)
			{
				FrameworkElement element = data as FrameworkElement;

				if (element != null)
				{
					setHeader = false;

					// Delay loading until MeasureOverride is called, which indicates
					// that this is being rendered.
					this._delayLoadingHeader = true;
				}
				else
				{
					// With no display member path the data itself becomes the header; a non-empty
					// path leaves the header to the binding above.
					if (string.IsNullOrEmpty(displayMemberPath))
					{
						// If no display member path is given, just set the header to the data.
						this.Header = data;
					}
				}
			}

			if (setHeader)
			{
				if (itemTemplate != null || hierarchicalItemTemplate != null)
				{
					// When the item is its own data, DataContext is left unchanged.
					if (this != data)
					{
						this.DataContext = data;
					}

					if (hierarchicalItemTemplate != null)
					{
						if (hierarchicalItemTemplate.ItemsSource != null)
						{
							this.SetBinding(XamTreeItem.ItemsSourceProperty, hierarchicalItemTemplate.ItemsSource);
						}

						if (this.DefaultItemsContainer == null &&
							hierarchicalItemTemplate.DefaultItemsContainer != null)
						{
							this.DefaultItemsContainer = hierarchicalItemTemplate.DefaultItemsContainer;
						}

						if (hierarchicalItemTemplate.Template != null)
						{
							this.ActualItemTemplate = hierarchicalItemTemplate.Template;
							this.Header = hierarchicalItemTemplate.Template.LoadContent();
						}

						this.HierarchicalItemTemplate = hierarchicalItemTemplate.HierarchicalItemTemplate;

						this.ItemTemplate = hierarchicalItemTemplate.ItemTemplate;

						_itemsStyle = hierarchicalItemTemplate.ItemContainerStyle;

						if (this.HasChildren && this.ExpansionIndicator != null)
						{
							this.ExpansionIndicator.IndicatorVisibility = Visibility.Visible;
						}
					}
					else if (itemTemplate != null)
					{
						this.ActualItemTemplate = itemTemplate;
						this.Header = itemTemplate.LoadContent();
					}
				}
			}

			// In Auto mode the check state of this item and its descendants is replayed now that a
			// tree is known; null is not pushed out to relatives. A generated container takes a
			// checked or unchecked parent's value instead, since its unrealized siblings would
			// otherwise recompute the parent.
			if (_tree != null &&
				this.IsTempItem == false &&
				_tree.CheckBoxMode == CheckBoxMode.Auto)
			{
				XamTreeItem parentItem = _tree.ResolveItem(_parentItem);

				if (this.IsGenerated && parentItem != null && parentItem.IsChecked != null)
				{
					this.SetIsCheckedSilently(parentItem.IsChecked);
				}
				else
				{
					this.WalkThroughChildrenAndEnsureCheckState();

					if (this.IsChecked != null)
					{
						this.UpdateAllRelativesCheckState();
					}
				}
			}

			// An explicit Style on the item wins; otherwise the style from the parent's template
			// comes before the tree's container style.
			if (this.Style == null)
			{
				if (itemsStyle != null)
				{
					this.Style = itemsStyle;
				}
				else if (_tree != null && _tree.ItemContainerStyle != null)
				{
					this.Style = _tree.ItemContainerStyle;
				}
			}

			if (_checkBox != null)
			{
				Style style = this.CheckBoxStyleResolved;

				if (style != null)
				{
					_checkBox.Style = style;
				}
			}
		}

		/// <summary>
		/// Ensures correct <see cref="VisualStateManager"/> representation for current item.
		/// </summary>
		protected internal virtual void EnsureCommonVisualState()
		{
			// Priority: disabled, then selected, then mouse over, then normal; only one
			// CommonStates state applies.
			if (this.IsEnabled == false)
			{
				VisualStateManager.GoToState(this, "Disabled", true);
			}
			else if (this.IsSelected)
			{
				VisualStateManager.GoToState(this, "Selected", true);
			}
			else if (this.XamTree != null && this == this.XamTree.MouseOverItem)
			{
				VisualStateManager.GoToState(this, "MouseOver", true);
			}
			else
			{
				VisualStateManager.GoToState(this, "Normal", true);
			}
		}

		#region EnsureExpandedIconIndicator

		private void EnsureExpandedIconIndicator()
		{
			_expandedIcon = this.GetTemplateChild("ExpandedIcon") as ContentControl;

			if (_expandedIcon != null)
			{
				_expandedIcon.IsTabStop = false;

				// An explicit ExpandedIcon wins over the tree's template; the template gets the
				// item's DataContext as content.
				if (this.ExpandedIcon != null)
				{
					_expandedIcon.Content = this.ExpandedIcon;
				}
				else if (_tree != null && _tree.ExpandedIconTemplate != null)
				{
					_expandedIcon.Content = this.DataContext;
					_expandedIcon.ContentTemplate = _tree.ExpandedIconTemplate;
				}
			}
		}
		#endregion //EnsureExpandedIconIndicator

		#region EnsureCollapsedIconIndicator

		private void EnsureCollapsedIconIndicator()
		{
			_collapsedIcon = this.GetTemplateChild("CollapsedIcon") as ContentControl;

			if (_collapsedIcon != null)
			{
				_collapsedIcon.IsTabStop = false;

				// An explicit CollapsedIcon wins over the tree's template; the template gets the
				// item's DataContext as content.
				if (this.CollapsedIcon != null)
				{
					_collapsedIcon.Content = this.CollapsedIcon;
				}
				else if (_tree != null && _tree.CollapsedIconTemplate != null)
				{
					_collapsedIcon.Content = this.DataContext;
					_collapsedIcon.ContentTemplate = _tree.CollapsedIconTemplate;
				}
			}
		}

		#endregion //EnsureCollapsedIconIndicator

		#region EnsureCheckBox

		private void EnsureCheckBox()
		{
			_checkBox = this.GetTemplateChild("CheckBox") as CheckBox;

			if (_checkBox != null)
			{
				// Two-way binding routes checkbox clicks through IsChecked, so they pass through
				// SetIsChecked and the tree's cancel check.
				Binding binding = new Binding("IsChecked");
				binding.Source = this;
				binding.Mode = BindingMode.TwoWay;
                _checkBox.SetBinding(ToggleButton.IsCheckedProperty, binding);

				_checkBox.IsTabStop = false;

				// Without a tree the checkbox keeps its own three-state setting until
				// UpdateCheckBoxIsThreeState is called.
				if (_tree != null)
				{
					_checkBox.IsThreeState = _tree.IsCheckBoxThreeState;
				}

				_checkBox.Click += new RoutedEventHandler(CheckBox_Clicked);

				Style style = this.CheckBoxStyleResolved;


				if (style != null)
				{
					_checkBox.Style = style;
				}

				this.UpdateCheckBoxVisiblity();
			}
		}

		#endregion //EnsureCheckBox

		#region EnsureExpansionIndicator

		private void EnsureExpansionIndicator()
		{
			this.ExpansionIndicator = this.GetTemplateChild("ExpansionIndicator") as ExpansionIndicator;
		}
		#endregion //EnsureExpansionIndicator

		#region EnsureContentContainer
		private void EnsureContentContainer()
		{
			_contentContainer = this.GetTemplateChild("MouseHitArea") as FrameworkElement;
			if (_contentContainer != null)
			{
				_contentContainer.MouseEnter += new MouseEventHandler(ContentContainer_MouseEnter);
				_contentContainer.MouseLeave += new MouseEventHandler(ContentContainer_MouseLeave);
				_contentContainer.MouseLeftButtonDown += new MouseButtonEventHandler(ContentContainer_MouseLeftButtonDown);
			}
		}
		#endregion //EnsureContentContainer

		#region InvalidateItem

		private void InvalidateItem()
		{
			this.ItemTemplate = this.ItemTemplate;
		}

		#endregion //InvalidateItem

		#region UpdateCheckBoxVisiblity
		internal void UpdateCheckBoxVisiblity()
		{
			if (_checkBox != null)
			{
				ExtendedVisibility checkBoxVisiblity = this.CheckBoxVisibilityResolved;

				// Hidden keeps the checkbox's layout space but makes it invisible and not
				// clickable; Collapsed removes it from layout.
				_checkBox.Visibility = checkBoxVisiblity == ExtendedVisibility.Collapsed ? Visibility.Collapsed : Visibility.Visible;
				_checkBox.Opacity = checkBoxVisiblity == ExtendedVisibility.Hidden ? 0 : 1;
				_checkBox.IsHitTestVisible = checkBoxVisiblity != ExtendedVisibility.Hidden;
			}
		}
		#endregion //UpdateCheckBoxVisiblity

		#region UpdateExpandedTemplate

		internal void UpdateExpandedTemplate(DataTemplate template)
		{
			// An explicit ExpandedIcon is kept; only template-based icons follow the tree's new
			// template.
			if (this._expandedIcon != null && this.ExpandedIcon == null)
			{
				this._expandedIcon.ContentTemplate = template;
			}
		}
		#endregion //UpdateExpandedTemplate

		#region UpdateCollapsedTemplate

		internal void UpdateCollapsedTemplate(DataTemplate template)
		{
			// An explicit CollapsedIcon is kept; only template-based icons follow the tree's new
			// template.
			if (this._collapsedIcon != null && this.CollapsedIcon == null)
			{
				this._collapsedIcon.ContentTemplate = template;
			}
		}
		#endregion //UpdateCollapsedTemplate

		#region UpdateCheckBoxIsThreeState

		internal void UpdateCheckBoxIsThreeState(bool isThreeState)
		{
			if (_checkBox != null)
			{
				_checkBox.IsThreeState = isThreeState;
			}
		}
		#endregion //UpdateCheckBoxIsThreeState
		#endregion Internal Methods

		#endregion Internal

		#region Private

		#region Event Handlers

		private void ContentContainer_MouseLeave(object sender, MouseEventArgs e)
		{
            if (this.XamTree != null)
            {
                this.XamTree.MouseOverItem = null;
            }

			this.EnsureCommonVisualState();
		}

		private void ContentContainer_MouseEnter(object sender, MouseEventArgs e)
		{
            if (this.XamTree != null)
			{
				this.XamTree.MouseOverItem = this;
			}

			this.EnsureCommonVisualState();
		}

        private void ContentContainer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.XamTree != null)
            {
                this.XamTree.SelectItem(this.DataResolved, true);
                this.XamTree.ActiveItem = this.DataResolved;
                this._isMouseDown = true;

                // Capture is only taken for draggable items, so the following move reaches this
                // item even when the pointer has already left it.
                if (this.IsDraggableResolved == true)
                {
                    this.CaptureMouse();
                }
            }
        }

		private void XamTreeItem_Loaded(object sender, RoutedEventArgs e)
		{
			// One-shot: the request is cleared after the first Loaded that honours it.
			if (this.ScrollToViewWhenLoaded)
			{
				this.ScrollItemIntoView();
				this.ScrollToViewWhenLoaded = false;
			}
		}

		private void XamTreeItem_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			this.EnsureCommonVisualState();
		}

		private void CheckBox_Clicked(object sender, RoutedEventArgs e)
		{
			if (_tree != null)
			{
				_tree.ActiveItem = this.DataResolved;
				_tree.Focus();
			}
		}
		#endregion

		#region INotifyPropertyChanged

		/// <summary>
		/// Occurs when a property value changes.
		/// </summary>
		public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Called when a property on the object has changed to raise PropertyChanged
        /// </summary>
        /// <param name="propertyName">The name of the property that has changed</param>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

		#endregion //INotifyPropertyChanged

		// IProvidePropertyPersistenceSettings implementation

		/// <summary>
        /// Returns a list of properties to be ignored during serialization
        /// </summary>
        protected virtual List<string> PropertiesToIgnore
        {
			get 
			{
				List<string> list = new List<string>();

				// With ItemsSource set, Items is filled from it, so neither is persisted.
				if (this.ItemsSource != null)
				{
					list.AddRange(new string[] { "ItemsSource", "Items" });
				}

				list.Add("XamTreeItems");

				return list;
			}
        }

		List<string> IProvidePropertyPersistenceSettings.PropertiesToIgnore
		{
			get { return this.PropertiesToIgnore; }
		}

		/// <summary>
		/// Returns a list of property names that must be persisted first before all other properties
		/// </summary>
		protected virtual List<string> PriorityProperties
		{
			get { return null; }
		}

		List<string> IProvidePropertyPersistenceSettings.PriorityProperties
		{
			get { return this.PriorityProperties; }
		}

		/// <summary>
		/// Invoked when loading of persisted properties has finished.
		/// </summary>
		protected virtual void FinishedLoadingPersistence()
		{
		}

		void IProvidePropertyPersistenceSettings.FinishedLoadingPersistence()
		{
			this.FinishedLoadingPersistence();
		}
		#endregion //Private
	}
	#endregion //XamTreeItem
}
