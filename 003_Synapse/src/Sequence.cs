using System;
using System.IO;


namespace Synapse
{
    // Sequences have multiple children.
    [Serializable]
    public class Sequence:CompositeBehavior
    {
        // Default used to initialize
        public Sequence() 
        {  }

        // Run the behavior. Run all behaviors. Return first failure.
        public override TickResult Tick()
        {
            SynapseLogger.Instance.Log("Tick Agent [" + Agent.Name + "] Behavior [" + Name + "]");
            // With no children the sequence returns Success.
            TickResult result = TickResult.Success;

            foreach(Behavior child in Children)
            {
                result = child.Tick();
                // Underway also stops the scan; earlier children are ticked again on the next
                // frame.
                if (result != TickResult.Success) { break; }
            }

            return result;
        }

        /// <summary>
        /// The stored flag is read only to keep the stream aligned, and is discarded.
        /// </summary>
        protected override void ReadProperties(BinaryReader reader){ base.ReadProperties(reader); reader.ReadBoolean(); }
    }
}
