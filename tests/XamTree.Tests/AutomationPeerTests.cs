/*
 * Checks the UI Automation support of XamTree in two ways: in process, through the peers created
 * for the tree and its items, and from a client that reads the shown window's automation elements.
 * Every test runs inside Wpf.Run on its own STA thread and shows the tree first, so that templates
 * apply. Client calls go through Wpf.Client, so the window's thread keeps pumping while the
 * client's cross-thread requests are served.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using Infragistics.AutomationPeers;
using Infragistics.Controls.Menus;
using Xunit;
using static XamTreeTests.Trees;

namespace XamTreeTests
{
    public class AutomationPeerTests
    {
        [Fact]
        public void ItemPeerExpandsCollapsesAndSelectsAndTheTreePeerReportsTheSelection()
        {
            Wpf.Run(() =>
            {
                XamTreeItem root = Item("root", Item("child")), other = Item("other");
                XamTree tree = Declared(root, other);
                // Extended selection lets other and root be selected at the same time, so the test
                // can check two things: that peer.Select leaves root as the only selected item,
                // and that CanSelectMultiple reports true.
                tree.SelectionType = ItemSelectionType.Extended;
                Wpf.Show(tree);
                // CreatePeerForElement returns the element's own peer, and the casts throw
                // InvalidCastException if either control makes a peer of another type.
                XamTreeItemAutomationPeer peer = (XamTreeItemAutomationPeer)UIElementAutomationPeer.CreatePeerForElement(root);
                XamTreeAutomationPeer treePeer = (XamTreeAutomationPeer)UIElementAutomationPeer.CreatePeerForElement(tree);

                peer.Expand();
                Assert.True(root.IsExpanded);
                peer.Collapse();
                Assert.False(root.IsExpanded);

                // Under Extended, Select through the item peer is still expected to replace the
                // selection, so GetSelection holds exactly one entry.
                other.IsSelected = true;
                peer.Select();
                Assert.False(other.IsSelected);
                Assert.True(root.IsSelected);
                Assert.Single(treePeer.GetSelection());
                Assert.True(treePeer.CanSelectMultiple);

                // An item bound to data has data, not elements, as its children.
                XamTreeItem bound = Bound(new Node("Europe", new Node("France"))).XamTreeItems[0];
                Assert.Empty(UIElementAutomationPeer.CreatePeerForElement(bound).GetChildren());
            });
        }

        [Fact]
        public void ItemSelectionContainerIsTheTree()
        {
            Wpf.Run(() =>
            {
                // The window is tied to this thread, so its handle is read here, and only the
                // handle goes to the client task.
                IntPtr handle = new WindowInteropHelper(Wpf.Show(Declared(Item("root")))).Handle;
                string container = null;

                // container is written on the client task and read only after Client returns true,
                // which means the task has finished.
                Assert.True(Wpf.Client(() =>
                {
                    SelectionItemPattern pattern = (SelectionItemPattern)FirstItem(handle).GetCurrentPattern(SelectionItemPattern.Pattern);

                    container = pattern.Current.SelectionContainer.Current.ClassName;
                }));
                Assert.Equal("XamTree", container);
            });
        }

        [Fact]
        public void ClientsHearTheNewExpansionState()
        {
            Wpf.Run(() =>
            {
                XamTreeItem root = Item("root", Item("child"));
                IntPtr handle = new WindowInteropHelper(Wpf.Show(Declared(root))).Handle;
                List<ExpandCollapseState> heard = new List<ExpandCollapseState>();
                // The handler runs on a UI Automation thread rather than the window's, so heard is
                // locked while adding. Convert.ToInt32 accepts NewValue whether it is boxed as an
                // int or as the enum.
                AutomationPropertyChangedEventHandler listener = (sender, e) =>
                {
                    lock (heard)
                    {
                        heard.Add((ExpandCollapseState)Convert.ToInt32(e.NewValue));
                    }
                };

                Assert.True(Wpf.Client(() => Automation.AddAutomationPropertyChangedEventHandler(
                    FirstItem(handle), TreeScope.Element, listener, ExpandCollapsePattern.ExpandCollapseStateProperty)));
                // Waits until the tree's side sees a property-changed listener, so that the first
                // IsExpanded change can't happen before the registration arrives and go unheard.
                Assert.True(Wpf.PumpUntil(() => AutomationPeer.ListenerExists(AutomationEvents.PropertyChanged)));

                root.IsExpanded = true;
                // The results of these waits are not asserted; if a change isn't heard within 30
                // seconds, the final Equal fails and shows the list as heard.
                Wpf.PumpUntil(() => heard.Count == 1);
                root.IsExpanded = false;
                Wpf.PumpUntil(() => heard.Count == 2);
                // Removal also runs through Client, so the window pumps while the client
                // unregisters.
                Wpf.Client(Automation.RemoveAllEventHandlers);

                Assert.Equal(new[] { ExpandCollapseState.Expanded, ExpandCollapseState.Collapsed }, heard);
            });
        }

        /// <summary>
        /// The first tree item in the window, as a client of UI Automation sees it.
        /// </summary>
        private static AutomationElement FirstItem(IntPtr handle)
        {
            // Searches every descendant of the window for the first element whose class name is
            // XamTreeItem, which in these trees is the first root item; it returns null if there
            // is none.
            return AutomationElement.FromHandle(handle).FindFirst(
                TreeScope.Descendants, new PropertyCondition(AutomationElement.ClassNameProperty, "XamTreeItem"));
        }
    }
}
