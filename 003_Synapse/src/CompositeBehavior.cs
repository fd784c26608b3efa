using System;
using System.IO;
using System.Collections.Generic;

namespace Synapse
{
    /// <summary>
    /// Children are ticked in list order, and every child shares the parent's agent.
    /// </summary>
    [Serializable]
    public abstract class CompositeBehavior: Behavior
    {
        // Manage children.
        public CompositeBehavior() { Children = new List<Behavior>(); }
        // All composite behaviors manage a children lists
        public List<Behavior> Children { get; set; }

        // Used to propagate the agent down the tree.
        public override IAgent Agent
        {
            get { return base.Agent;  }
            // Setting the agent here passes it on to every child, and recursively through nested
            // composites.
            set { base.Agent = value; foreach (Behavior child in Children) { child.Agent = value; } }
        }

        // Adds a child node.
        public void AddChild(Behavior child)
        {
            // Ensure we pass on our agent.
            child.Agent = Agent;

            // Remove the child from any existing parents first
            if (child.Parent != null) { child.Parent.RemoveChild(child); }
            // Track that it is our child and we are its parent.
            child.Parent = this;
            // The child's old parent is removed first, so a node is never listed under two parents
            // at once.
            Children.Add(child);

            RaisePropertyChanged("Children");
        }

        // Remove a child.
        public void RemoveChild(Behavior child)
        {
            // Removing a node that is not a child does nothing and raises no change.
            if (Children.Contains(child))
            {
                Children.Remove(child);
                child.Parent = null;
                RaisePropertyChanged("Children");
            }
        }

        // Read properties from a serialized stream.
        protected override void ReadProperties(BinaryReader reader)
        {
            base.ReadProperties(reader);
            // The stream holds a count, then that many nodes in full, each read recursively
            // through Behavior.Read.
            int numChildren = reader.ReadInt32();
            for (int i = 0; i < numChildren; i++)
            {
                // Each child picks up this node's agent, which is still unset while reading, until
                // the agent is set on the root.
                AddChild(Behavior.Read(reader));
            }
        }
    }
}
