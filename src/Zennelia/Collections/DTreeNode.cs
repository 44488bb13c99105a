/*
 * A generic tree node that holds a value, a list of child nodes and a parent link, which is set
 * when Add creates the child.
 */
using System.Collections.Generic;

namespace Zennelia.Collections
{
    /// <summary>
    /// Knoten eines Baums mit Wert, Elternknoten und Kindern.
    /// </summary>
    public class DTreeNode<T>
    {
        public DTreeNode(T value)
        {
            Value = value;
        }

        public T Value { get; set; }

        public DTreeNode<T> Parent { get; private set; }

        public List<DTreeNode<T>> Nodes { get; } = new List<DTreeNode<T>>();

        public DTreeNode<T> Add(T value)
        {
            // Parent is set only here. Nodes inserted directly into Nodes keep a null Parent.
            var node = new DTreeNode<T>(value) { Parent = this };
            Nodes.Add(node);
            return node;
        }
    }
}
