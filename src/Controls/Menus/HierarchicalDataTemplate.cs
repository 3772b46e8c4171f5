using System.Windows;
using System.Windows.Data;

namespace Infragistics.Controls.Menus
{
    #region HierarchicalDataTemplate

    /// <summary>
    /// Describes how an item bound to data shows: its header, its children and the templates of
    /// the level below.
    /// </summary>
    public class HierarchicalDataTemplate
    {
        /// <summary>
        /// Gets/sets the binding that gives the children of an item, bound on the item whose
        /// DataContext is its data.
        /// </summary>
        public Binding ItemsSource { get; set; }

        /// <summary>
        /// Gets/sets the template of the item's header.
        /// </summary>
        public DataTemplate Template { get; set; }

        /// <summary>
        /// Gets/sets the template that makes the containers of the item's children.
        /// </summary>
        public DataTemplate DefaultItemsContainer { get; set; }

        /// <summary>
        /// Gets/sets the <see cref="HierarchicalDataTemplate"/> of the level below.
        /// </summary>
        public HierarchicalDataTemplate HierarchicalItemTemplate { get; set; }

        /// <summary>
        /// Gets/sets the header template of the level below.
        /// </summary>
        public DataTemplate ItemTemplate { get; set; }

        /// <summary>
        /// Gets/sets the container style of the level below.
        /// </summary>
        public Style ItemContainerStyle { get; set; }
    }

    #endregion // HierarchicalDataTemplate
}
