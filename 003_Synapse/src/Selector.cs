/*
 * Runs its children in order until one does not fail, and returns that child's result.
 */
using System;
using System.IO;

namespace Synapse
{
    // Selectors have multiple children.
    [Serializable]
    public class Selector:CompositeBehavior
    {
        // Default used to initialize
        public Selector() 
        {  }

        // Run the behavior. Return the first success.
        public override TickResult Tick()
        {
            SynapseLogger.Instance.Log("Tick Agent [" + Agent.Name + "] Behavior [" + Name + "]");
            // With no children the loop never runs, so an empty selector returns Success.
            TickResult result = TickResult.Success;

            foreach (Behavior child in Children)
            {
                result = child.Tick();
                // Underway also stops the loop; if every child fails, the last child's Fail is
                // returned.
                if (result != TickResult.Fail) { break; }
            }

            return result;
        }

        protected override void ReadProperties(BinaryReader reader) { base.ReadProperties(reader); reader.ReadBoolean(); }
    }
}
