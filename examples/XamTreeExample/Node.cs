using System.Collections.Generic;

namespace XamTreeExample
{
    /// <summary>
    /// A data object with children, shown by the bound tree.
    /// </summary>
    public class Node
    {
        public Node(string name, params Node[] children)
        {
            this.Name = name;
            this.Children = new List<Node>(children);
        }

        public string Name { get; private set; }

        public List<Node> Children { get; private set; }
    }
}
