/*
 * Exposes a tree item to UI Automation as a TreeItem whose peer answers the selection-item,
 * scroll-item and expand-collapse patterns itself. Pattern calls write straight to the item's
 * IsSelected and IsExpanded properties or ask the item to scroll. The constructor subscribes to
 * the item's PropertyChanged event, and the handler turns changes of those two properties back
 * into automation property-changed events. Child peers come from the item's element children
 * rather than from item peers, and the name falls back from the base name to the labeling peer and
 * then to the header text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Automation;
using Infragistics.Controls.Menus;
using System.ComponentModel;


namespace Infragistics.AutomationPeers
{
    public class XamTreeItemAutomationPeer : ItemsControlAutomationPeer, System.Windows.Automation.Provider.ISelectionItemProvider, System.Windows.Automation.Provider.IScrollItemProvider, System.Windows.Automation.Provider.IExpandCollapseProvider
    {
        #region Constructor
        public XamTreeItemAutomationPeer(XamTreeItem owner)
            : base(owner)
        {
            // The check has to come before the subscription below, which dereferences the owner
            // through OwningTreeItem.
            if (owner == null)
            {
                throw new ArgumentNullException("owner");
            }

            // The item holds a reference to this handler, so the peer stays reachable for as long
            // as the item is.
            OwningTreeItem.PropertyChanged += new PropertyChangedEventHandler(OwningTreeItem_PropertyChanged);
        }
        #endregion Constructor

        #region Base class overrides

        #region GetAutomationControlTypeCore

        protected override AutomationControlType GetAutomationControlTypeCore()
        {
            return AutomationControlType.TreeItem;
        }
        #endregion // GetAutomationControlTypeCore

        #region GetChildrenCore
        /// <summary>
        /// Child peers are built from the item's own element children rather than through item
        /// peers. An existing peer is reused before a new one is created; entries that are not
        /// elements, and elements that yield no peer, are skipped.
        /// </summary>
        protected override List<AutomationPeer> GetChildrenCore()
        {
            // Items.Count is only an upper bound on the capacity, because non-element entries and
            // elements without a peer are dropped.
            List<AutomationPeer> childPeers = new List<AutomationPeer>(this.OwningTreeItem.Items.Count);
            AutomationPeer peer;
            // Only entries that are themselves UIElements count. When the items are data objects
            // from an ItemsSource, none of them pass this filter, so such an item reports no child
            // peers here.
            foreach (UIElement o in this.OwningTreeItem.Items.OfType<UIElement>())
            {
                peer = UIElementAutomationPeer.FromElement(o);
                if (peer == null)
                {
                    peer = UIElementAutomationPeer.CreatePeerForElement(o);
                }

                if (peer != null)
                {
                    childPeers.Add(peer);
                }
            }
            return childPeers;
        }
        #endregion // GetChildrenCore

        #region GetClassNameCore
        protected override string GetClassNameCore()
        {
            // This uses the runtime type name, so a subclass of XamTreeItem reports its own class
            // name.
            return this.Owner.GetType().Name;
        }
        #endregion // GetClassNameCore

        #region GetNameCore
        protected override string GetNameCore()
        {
            // For example, with no automation name set and no LabeledBy peer, a Header of "Files"
            // gives the name "Files". A name that is set explicitly always wins over both
            // fallbacks.
            string name = base.GetNameCore();
            if (string.IsNullOrEmpty(name))
            {
                AutomationPeer labelPeer = this.GetLabeledByCore();
                if (null != labelPeer)
                {
                    name = labelPeer.GetName();
                }

                if (string.IsNullOrEmpty(name)
                    && null != this.OwningTreeItem.Header)
                {
                    // The Header can be any object, so the name is whatever its ToString returns.
                    name = this.OwningTreeItem.Header.ToString();
                }
            }

            return name;
        }
        #endregion // GetNameCore

        #region GetPattern
        /// <summary>
        /// The peer implements all three provider interfaces itself, so it returns itself for them.
        /// Every other pattern is left to the items-control base.
        /// </summary>
        public override object GetPattern(PatternInterface patternInterface)
        {
            switch (patternInterface)
            {
                case PatternInterface.ScrollItem:
                case PatternInterface.SelectionItem:
                case PatternInterface.ExpandCollapse:
                    return this;
            }

            return base.GetPattern(patternInterface);
        }
        #endregion // GetPattern

        #region CreateItemAutomationPeer
        protected override ItemAutomationPeer CreateItemAutomationPeer(object item)
        {
            // The GetChildrenCore override builds child peers without calling the base
            // implementation, so item peers are not requested on that path.
            throw new NotSupportedException();
        }
        #endregion // CreateItemAutomationPeer
        #endregion Base class overrides

        #region Properties

        #region OwningTreeItem
        private XamTreeItem OwningTreeItem
        {
            // The owner is the XamTreeItem passed to the constructor, so this cast holds for the
            // whole life of the peer.
            get { return (XamTreeItem)this.Owner; }
        }
        #endregion // OwningTreeItem

        #endregion Properties

        #region Methods

        #region Internal


        #region RaiseExpandCollapsePropertyChangedEvent
        internal void RaiseExpandCollapsePropertyChangedEvent(bool oldValue, bool newValue)
        {
            // The event is raised only when the state really changed and some client listens. For
            // example, old false and new true is reported as Collapsed to Expanded.
            if (oldValue != newValue && AutomationPeer.ListenerExists(AutomationEvents.PropertyChanged))
            {
                this.RaisePropertyChangedEvent(ExpandCollapsePatternIdentifiers.ExpandCollapseStateProperty,
                    oldValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed,
                    newValue ? ExpandCollapseState.Expanded : ExpandCollapseState.Collapsed);
            }
        }
        #endregion // RaiseExpandCollapsePropertyChangedEvent

        #region RaiseIsSelectedPropertyChangedEvent
        internal void RaiseIsSelectedPropertyChangedEvent(bool isSelected)
        {
            if (AutomationPeer.ListenerExists(AutomationEvents.PropertyChanged))
            {
                // Only the current value is passed in, so the old value is taken to be its
                // negation.
                this.RaisePropertyChangedEvent(SelectionItemPatternIdentifiers.IsSelectedProperty, !isSelected, isSelected);
            }
        }
        #endregion // RaiseIsSelectedPropertyChangedEvent
        #endregion // Internal

        #region IExpandCollapseProvider
        #region Collapse
        public void Collapse()
        {
            this.OwningTreeItem.IsExpanded = false;
        }
        #endregion // Collapse

        #region Expand
        public void Expand()
        {
            this.OwningTreeItem.IsExpanded = true;
        }
        #endregion // Expand

        #region ExpandCollapseState
        public ExpandCollapseState ExpandCollapseState
        {
            get 
            {
                // If the owner is not a XamTreeItem, or the item is not expanded, the state
                // reported is Collapsed.
                XamTreeItem item = this.Owner as XamTreeItem;

                if (item != null && item.IsExpanded)
                    return ExpandCollapseState.Expanded;
                else
                    return ExpandCollapseState.Collapsed;
            }
        }
        #endregion // ExpandCollapseState
        #endregion IExpandCollapseProvider

        #region ISelectionItemProvider
        #region AddToSelection
        public void AddToSelection()
        {
            if (null == this.OwningTreeItem)
            {
                throw new InvalidOperationException();
            }

            // A disabled item refuses changes from automation clients with
            // ElementNotEnabledException. RemoveFromSelection and Select follow the same rule.
            if (false == OwningTreeItem.IsEnabled)
            {
                throw new ElementNotEnabledException();
            }

            // Unlike Select, this method does not clear the tree's selection, so items that are
            // already selected stay selected as far as this method goes.
            this.OwningTreeItem.IsSelected = true;
        }
        #endregion // AddToSelection

        #region IsSelected
        public bool IsSelected
        {
            get
            {
                XamTreeItem owner = this.Owner as XamTreeItem;
                if (null == owner)
                {
                    throw new InvalidOperationException();
                }

                // The value is read live from the item on each call, so it always matches the
                // item's current state.
                return owner.IsSelected;
            }
        }
        #endregion // IsSelected

        #region RemoveFromSelection
        public void RemoveFromSelection()
        {
            if (null == this.OwningTreeItem)
            {
                throw new InvalidOperationException();
            }

            if (false == OwningTreeItem.IsEnabled)
            {
                throw new ElementNotEnabledException();
            }

            // Only this item's flag is cleared; the other selected items are left as they are.
            this.OwningTreeItem.IsSelected = false;
        }
        #endregion // RemoveFromSelection

        #region Select
        public void Select()
        {
            if (null == this.OwningTreeItem)
            {
                throw new InvalidOperationException();
            }

            if (false == OwningTreeItem.IsEnabled)
            {
                throw new ElementNotEnabledException();
            }

            // The order matters: the whole tree selection is cleared first, and only then is this
            // item marked. Clearing after marking would unselect this item as well.
            this.OwningTreeItem.XamTree.ClearSelection();
            this.OwningTreeItem.IsSelected = true;
        }
        #endregion // Select

        #region SelectionContainer
        public System.Windows.Automation.Provider.IRawElementProviderSimple SelectionContainer
        {
            get
            {
                // The selection container is the owning tree's peer; an item without a tree has none.
                XamTree tree = this.OwningTreeItem.XamTree;

                // CreatePeerForElement returns the tree's existing peer if there is one, so
                // repeated calls do not build new peers.
                return tree == null ? null : this.ProviderFromPeer(UIElementAutomationPeer.CreatePeerForElement(tree));
            }
        }
        #endregion // SelectionContainer
        #endregion ISelectionItemProvider

        #region IScrollItemProvider Members
        #region ScrollIntoView
        public void ScrollIntoView()
        {
            // The scrolling itself, including any expansion of ancestors, is left to the item.
            this.OwningTreeItem.ScrollItemIntoView();
        } 
        #endregion
        #endregion

        #region Event handlers
        #region OwningTreeItem_PropertyChanged
        void OwningTreeItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {            
            switch (e.PropertyName)
            {
                case "IsSelected":
                    {
                        // The IsSelected getter is read after the change, so it gives the new
                        // value, and the raise method supplies the opposite value as the old one.
                        this.RaiseIsSelectedPropertyChangedEvent(this.IsSelected);
                        break;
                    }

                case "IsExpanded":
                    {
                        // This handler runs after IsExpanded has already changed. So the current
                        // value is passed as the new state and its negation as the old state.
                        this.RaiseExpandCollapsePropertyChangedEvent(!this.OwningTreeItem.IsExpanded, 
                                                                   this.OwningTreeItem.IsExpanded);
                        break;
                    }
            }
        }
        #endregion // OwningTreeItem_PropertyChanged
        #endregion // Event handlers

        #endregion Methods
    }
}
