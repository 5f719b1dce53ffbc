using System.Collections.Generic;

namespace App.Upgrade
{
    /// <summary>
    /// A node of the slave tree: the item it carries, its parent and its child slots. A null
    /// entry in Children is a free slot.
    /// </summary>
    internal class TreeNode<T> where T : class
    {
        private T slave;
        private TreeNode<T> parent;
        private readonly List<TreeNode<T>> children = new List<TreeNode<T>>();

        public TreeNode(T slave, int slotCount, TreeNode<T> parent)
        {
            this.slave = slave;
            this.parent = parent;
            for (int i = 0; i < slotCount; i++)
            {
                this.children.Add(null);
            }
        }

        public T Slave
        {
            get { return this.slave; }
            set { this.slave = value; }
        }

        public TreeNode<T> Parent
        {
            get { return this.parent; }
            set { this.parent = value; }
        }

        public List<TreeNode<T>> Children
        {
            get { return this.children; }
        }
    }
}
