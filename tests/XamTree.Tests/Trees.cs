/*
 * Builds the trees that the tests drive: declared trees of XamTreeItems with text headers, and
 * trees bound to Node data through a HierarchicalDataTemplate. It also has helpers that find a
 * named template part and raise a key press without real input.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Markup;
using Infragistics.Controls.Menus;
using HierarchicalDataTemplate = Infragistics.Controls.Menus.HierarchicalDataTemplate;

namespace XamTreeTests
{
    /// <summary>
    /// A data object with children, for bound trees.
    /// </summary>
    public class Node
    {
        public Node(string name, params Node[] children)
        {
            this.Name = name;
            // The params array is copied into the collection, so Children is empty rather than
            // null when no children are given.
            this.Children = new ObservableCollection<Node>(children);
        }

        public string Name { get; private set; }

        public ObservableCollection<Node> Children { get; private set; }
    }

    /// <summary>
    /// Builds the trees that the tests use.
    /// </summary>
    internal static class Trees
    {
        public static XamTreeItem Item(string header, params XamTreeItem[] children)
        {
            XamTreeItem item = new XamTreeItem { Header = header };

            foreach (XamTreeItem child in children)
            {
                // Children are added in argument order, and that order is the Index the tests
                // expect, for example 1 for the second child.
                item.Items.Add(child);
            }

            return item;
        }

        public static XamTree Declared(params XamTreeItem[] roots)
        {
            XamTree tree = new XamTree();

            foreach (XamTreeItem root in roots)
            {
                tree.Items.Add(root);
            }

            return tree;
        }

        /// <summary>
        /// A tree bound to the nodes: children through ItemsSource, the header through a template of Name.
        /// </summary>
        public static XamTree Bound(params Node[] nodes)
        {
            // The header template is parsed from XAML text with the presentation namespace
            // declared, so that TextBlock resolves. Each header becomes a TextBlock whose Text is
            // the node's Name.
            return new XamTree
            {
                ItemsSource = nodes,
                HierarchicalItemTemplate = new HierarchicalDataTemplate
                {
                    ItemsSource = new Binding("Children"),
                    Template = (DataTemplate)XamlReader.Parse(
                        "<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><TextBlock Text='{Binding Name}' /></DataTemplate>"),
                },
            };
        }

        /// <summary>
        /// FindName searches only the control's applied template, so call this once the control has
        /// been shown; the as cast gives null for a part of another type or a missing part.
        /// </summary>
        public static T Part<T>(Control control, string name) where T : class
        {
            return control.Template.FindName(name, control) as T;
        }

        /// <summary>
        /// Raises a key press on the tree.
        /// </summary>
        public static void Press(UIElement tree, Key key)
        {
            // The event carries the tree's presentation source, which exists only once the tree is
            // in a shown window, and it is raised straight on the tree, so focus plays no part.
            tree.RaiseEvent(new KeyEventArgs(Keyboard.PrimaryDevice, PresentationSource.FromVisual(tree), 0, key) { RoutedEvent = Keyboard.KeyDownEvent });
        }
    }
}
