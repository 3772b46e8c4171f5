using System.Collections.Generic;
using System.Windows;

namespace XamTreeExample
{
    /// <summary>
    /// Shows a tree of declared items and a tree bound to a list of <see cref="Node"/>s.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            this.InitializeComponent();

            this.DataContext = new List<Node>
            {
                new Node("Europe", new Node("France"), new Node("Italy")),
                new Node("Asia", new Node("Japan"), new Node("India")),
            };
        }
    }
}
