using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Interop;
using System.Windows.Threading;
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
                tree.SelectionType = ItemSelectionType.Extended;
                Wpf.Show(tree);
                XamTreeItemAutomationPeer peer = (XamTreeItemAutomationPeer)UIElementAutomationPeer.CreatePeerForElement(root);
                XamTreeAutomationPeer treePeer = (XamTreeAutomationPeer)UIElementAutomationPeer.CreatePeerForElement(tree);

                peer.Expand();
                Assert.True(root.IsExpanded);
                peer.Collapse();
                Assert.False(root.IsExpanded);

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
                Window window = Wpf.Show(Declared(Item("root")));
                IntPtr handle = new WindowInteropHelper(window).Handle;
                string container = null;

                // A client of UI Automation runs off the window's thread while the window pumps.
                Task client = Task.Run(() =>
                {
                    AutomationElement item = AutomationElement.FromHandle(handle).FindFirst(
                        TreeScope.Descendants, new PropertyCondition(AutomationElement.ClassNameProperty, "XamTreeItem"));
                    SelectionItemPattern pattern = (SelectionItemPattern)item.GetCurrentPattern(SelectionItemPattern.Pattern);

                    container = pattern.Current.SelectionContainer.Current.ClassName;
                });
                DispatcherFrame frame = new DispatcherFrame();
                Task.WhenAny(client, Task.Delay(TimeSpan.FromSeconds(30))).ContinueWith(done => frame.Continue = false);
                Dispatcher.PushFrame(frame);

                Assert.True(client.Wait(0));
                Assert.Equal("XamTree", container);
            });
        }
    }
}
