using System;
using System.IO;

namespace Synapse
{
    // Determines what a node should return from a Tick.
    public enum TickResult { Underway, Success, Fail }

    // Base class for all behavior trees.
    [Serializable]
    public abstract class Behavior
    {
        // The agent that performs the actions of this node.
        public virtual IAgent Agent { get; set; }

        // For nodes inside a composite, keeps track of the parent.
        protected CompositeBehavior parent;
        public CompositeBehavior Parent
        {
            get { return parent; }
            internal set { parent = value; }
        }

        // Give nodes a name.
        private string name;
        public string Name
        {
            get { return name; }
            set { name = value; RaisePropertyChanged("Name"); }
        }

        // Empty constructor and initializer for serialization.
        public Behavior() { Name = "None"; }

        // Overridable tick functionality.
        public abstract TickResult Tick();

        // Called just before this node is ticked for the first time.
        public virtual void Begin() { }
        protected void RaisePropertyChanged(string propertyName) {  }

        // Reads a node from a given serialized stream.
        public static Behavior Read(Stream stream)
        {
            // Read a behavior from a stream.
            Behavior behavior = null;
            // Disposing the reader also closes the given stream.
            using (BinaryReader reader = new BinaryReader(stream)) { behavior = Read(reader); }
            return behavior;
        }

        // Used to read nodes that are already streamed
        public static Behavior Read(BinaryReader reader)
        {
            Behavior behavior = null;
            // Determine what type of behavior we are reading.
            byte identifier = reader.ReadByte();
            // Identifiers: 1 is Sequence, 2 is Selector, 3 is Action. Any other byte leaves
            // behavior null and the next line throws.
            if (identifier == 1) { behavior = new Sequence(); }
            else if (identifier == 2) { behavior = new Selector(); }
            else if (identifier == 3) { behavior = new Action(); }
            // Get general node properties.
            behavior.ReadProperties(reader);
            return behavior;
        }

        // Gets global properties for this node from a serialized stream.
        protected virtual void ReadProperties(BinaryReader reader)
        {
            // Sets the field directly, so no property-changed call is made while reading.
            name = reader.ReadString();
        }   
    }
}
