/*
 * Drives XamTree through its public properties, events and simulated clicks and key presses, and
 * checks the state it reports back, for both declared items and items made from Node data. Each
 * test builds its tree with the Trees helpers and shows it, then calls Wpf.Layout after every
 * expansion so that child containers exist before the test asserts on them.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Infragistics;
using Infragistics.Controls.Menus;
using Xunit;
using static XamTreeTests.Trees;

namespace XamTreeTests
{
    public class XamTreeTests
    {
        [Fact]
        public void DeclaredChildrenGetTheirLevelAndIndexOnceTheRootExpands()
        {
            Wpf.Run(() =>
            {
                XamTreeItem first = Item("first"), second = Item("second"), root = Item("root", first, second);
                XamTree tree = Declared(root);
                Wpf.Show(tree);

                // Children of a collapsed root get their Level and Index only after the root
                // expands and a layout pass runs. A child of a root is level 1, and second, added
                // after first, has index 1.
                root.IsExpanded = true;
                Wpf.Layout(tree);

                Assert.Equal("root", root.Header);
                Assert.Equal(1, second.Level);
                Assert.Equal(1, second.Index);
                Assert.Equal(new[] { first, second }, root.XamTreeItems);
            });
        }

        [Fact]
        public void BoundItemsTakeChildrenAndHeaderFromTheTemplateOrDisplayMemberPath()
        {
            Wpf.Run(() =>
            {
                Node europe = new Node("Europe", new Node("France"), new Node("Italy"));
                XamTree tree = Bound(europe);
                // plain has no template, so DisplayMemberPath makes the header the Name string
                // itself, while tree's header is the TextBlock its template makes.
                XamTree plain = new XamTree { ItemsSource = new[] { europe }, DisplayMemberPath = "Name" };
                // Both trees sit in one StackPanel, so a single Show applies templates and lays
                // out both.
                Wpf.Show(new StackPanel { Children = { tree, plain } });

                XamTreeItem root = tree.XamTreeItems[0];

                // A bound item's Items holds the Node data rather than containers, so it matches
                // Children element by element.
                Assert.Equal(europe.Children, root.Items.Cast<Node>());
                Assert.Equal("Europe", Assert.IsType<TextBlock>(root.Header).Text);
                Assert.Equal("Europe", plain.XamTreeItems[0].Header);
            });
        }

        [Fact]
        public void ExpansionCanBeCancelledAndIsReported()
        {
            Wpf.Run(() =>
            {
                XamTreeItem root = Item("root", Item("child"));
                XamTree tree = Declared(root);
                Wpf.Show(tree);
                bool cancel = true;
                ItemExpansionEventArgs changed = null;
                // The lambda captures cancel, so setting it to false later changes the handler's
                // answer without subscribing again.
                tree.ItemExpansionChanging += (sender, e) => e.Cancel = cancel;
                tree.ItemExpansionChanged += (sender, e) => changed = e;

                root.IsExpanded = true;
                // A cancelled change leaves IsExpanded false and raises no ItemExpansionChanged,
                // so changed stays null.
                Assert.False(root.IsExpanded);
                Assert.Null(changed);

                cancel = false;
                root.IsExpanded = true;
                Assert.True(root.IsExpanded);
                Assert.Same(root, changed.Item);
                Assert.True(changed.IsExpanded);
            });
        }

        [Fact]
        public void SelectionFollowsTheSelectionType()
        {
            Wpf.Run(() =>
            {
                XamTreeItem first = Item("first"), second = Item("second");
                XamTree tree = Declared(first, second);
                Wpf.Show(tree);

                // With the default SelectionType, selecting second drops first, so only one item
                // stays selected.
                first.IsSelected = true;
                second.IsSelected = true;
                Assert.False(first.IsSelected);
                Assert.Equal(new[] { second }, tree.GetSelectedXamTreeItems());

                tree.SelectionType = ItemSelectionType.Extended;
                first.IsSelected = true;
                // Extended keeps selection order: second, selected earlier, comes before first.
                Assert.Equal(new[] { second, first }, tree.GetSelectedXamTreeItems());

                // ClearSelection both empties the list and sets IsSelected back to false on the
                // items.
                tree.ClearSelection();
                Assert.Empty(tree.GetSelectedXamTreeItems());
                Assert.False(second.IsSelected);

                // Under None, setting IsSelected is rejected, and the property reads false again.
                tree.SelectionType = ItemSelectionType.None;
                first.IsSelected = true;
                Assert.False(first.IsSelected);
                Assert.Empty(tree.GetSelectedXamTreeItems());
            });
        }

        [Fact]
        public void AutoCheckBoxesFollowRelativesAndCanBeCancelled()
        {
            Wpf.Run(() =>
            {
                XamTreeItem grandchild = Item("grandchild"), first = Item("first", grandchild), second = Item("second");
                XamTreeItem root = Item("root", first, second);
                XamTree tree = Declared(root);
                tree.CheckBoxMode = CheckBoxMode.Auto;
                Wpf.Show(tree);
                // Root is expanded and laid out first, so the child containers exist before checks
                // spread to them.
                root.IsExpanded = true;
                Wpf.Layout(tree);

                // Checking root reaches two levels down, to grandchild.
                root.IsChecked = true;
                Assert.True(grandchild.IsChecked);

                // With first unchecked and second still checked, root becomes indeterminate, which
                // reads as null.
                first.IsChecked = false;
                Assert.Null(root.IsChecked);

                // The handler cancels every later check change, so second keeps true.
                tree.ItemCheckChanging += (sender, e) => e.Cancel = true;
                second.IsChecked = false;
                Assert.True(second.IsChecked);

                tree.CheckBoxVisibility = ExtendedVisibility.Visible;
                Assert.Equal(Visibility.Visible, Part<CheckBox>(root, "CheckBox").Visibility);
            });
        }

        [Fact]
        public void BoundChildrenKeepTheParentsCheckAndAClickActivatesTheData()
        {
            Wpf.Run(() =>
            {
                Node europe = new Node("Europe", new Node("France"), new Node("Italy"));
                XamTree tree = Bound(europe);
                tree.CheckBoxMode = CheckBoxMode.Auto;
                Wpf.Show(tree);
                XamTreeItem root = tree.XamTreeItems[0];

                // Root is checked before it expands, so its child containers are created later and
                // are expected to take its checked state.
                root.IsChecked = true;
                root.IsExpanded = true;
                Wpf.Layout(tree);
                Assert.True(root.IsChecked);
                Assert.All(root.XamTreeItems, child => Assert.True(child.IsChecked));

                // The Click is raised directly on root's CheckBox part, and ActiveItem then
                // reports the data object europe rather than the container.
                Part<CheckBox>(root, "CheckBox").RaiseEvent(new RoutedEventArgs(ButtonBase.ClickEvent));
                Assert.Same(europe, tree.ActiveItem);
            });
        }

        [Fact]
        public void KeysMoveExpandCollapseAndCheckTheActiveItem()
        {
            Wpf.Run(() =>
            {
                XamTreeItem child = Item("child"), root = Item("root", child), last = Item("last");
                XamTree tree = Declared(root, last);
                tree.CheckBoxVisibility = ExtendedVisibility.Visible;
                Wpf.Show(tree);

                // No item is active at the start, and Down both activates and selects the first
                // root.
                Press(tree, Key.Down);
                Assert.Same(root, tree.ActiveItem);
                Assert.True(root.IsSelected);

                // The first Right expands the collapsed active item. After layout creates the
                // child, the second Right moves to that child.
                Press(tree, Key.Right);
                Assert.True(root.IsExpanded);
                Wpf.Layout(tree);
                Press(tree, Key.Right);
                Assert.Same(child, tree.ActiveItem);

                // Left from the child returns to its parent, and Left on the expanded parent
                // collapses it.
                Press(tree, Key.Left);
                Assert.Same(root, tree.ActiveItem);
                Press(tree, Key.Left);
                Assert.False(root.IsExpanded);

                Press(tree, Key.Space);
                Assert.True(root.IsChecked);

                // root is collapsed again, so Down skips its hidden child and reaches last.
                Press(tree, Key.Down);
                Assert.Same(last, tree.ActiveItem);
            });
        }

        [Fact]
        public void ScrollItemIntoViewExpandsTheAncestorsAndBringsTheRealItemIntoView()
        {
            Wpf.Run(() =>
            {
                XamTree tree = Bound(new Node("Europe", new Node("France")));
                Wpf.Show(tree);
                XamTreeItem root = tree.XamTreeItems[0];
                object shown = null;
                // handledEventsToo is true, so the request is heard even if an element on its
                // route marks it handled; shown keeps the last target.
                tree.AddHandler(FrameworkElement.RequestBringIntoViewEvent, new RequestBringIntoViewEventHandler((sender, e) => shown = e.TargetObject), true);

                // The child of a collapsed item is a temporary container until the expansion's layout.
                root.XamTreeItems[0].ScrollItemIntoView();
                // The ancestor expands at once, but the request to bring the item into view only
                // arrives after layout.
                Assert.True(root.IsExpanded);
                Wpf.Layout(tree);

                // The expected target is the Header part of the child container made by that
                // layout, taken only after the layout.
                Assert.Same(Part<ContentPresenter>(root.XamTreeItems[0], "Header"), shown);
            });
        }

        [Fact]
        public void ItemsCollectionGivesNullOutOfRangeOnEitherSide()
        {
            Wpf.Run(() =>
            {
                // The tree isn't shown, so the indexer is checked without templates or layout.
                XamTree tree = Declared(Item("only"));

                // Both -1 and 1, which equals the count, give null rather than throwing.
                Assert.Null(tree.XamTreeItems[-1]);
                Assert.Null(tree.XamTreeItems[1]);
            });
        }
    }
}
