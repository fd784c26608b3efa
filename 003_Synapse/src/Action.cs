using System;
using System.Collections.Generic;

namespace Synapse
{
    // The most basic node types can never have children.
    [Serializable]
    public class Action:Behavior
    {
        /// <summary>
        /// Holds the running routine between ticks so an Underway action resumes where it left off
        /// on the next frame.
        /// </summary>
        private IEnumerator<TickResult> enumerator;

        // Empty constructor and initializer to serialize.
        public Action() { ActionName ="None";}

        public string ActionName { get; set; }


        /// <summary>
        /// If ActionName is "None", we are sure that the NPC has 
        /// declared an Action with the exact same name as the behavior
        /// </summary>
        public string ActionNameForAgent
        {
            get
            {
                // The string "None" is the constructor default, so an unnamed action falls back to
                // the node's own Name as the agent's routine name.
                return ActionName == "None" ? Name : ActionName;
            }
        }

        // Attempt to perform an action.
        public override TickResult Tick()
        {
            SynapseLogger.Instance.Log("Tick Agent [" + Agent.Name + "] Behavior [" + Name + "]");
            
            // Get an enumerator for this node if it doesn't already have one.
            bool isNew = enumerator == null;
            if (isNew) { enumerator = Agent.GetAction(ActionNameForAgent); }
            // GetAction may return null when the agent has no routine by that name; the node then
            // fails this tick and asks again next tick.
            if (enumerator != null)
            {
                // Perform the action.
                if (enumerator.MoveNext())
                {
                    // Any result other than Underway ends the routine, so the next tick starts a
                    // fresh one from GetAction.
                    TickResult result = enumerator.Current;
                    // The action completed, clear the enumerator for next time.
                    if (result != TickResult.Underway) { enumerator = null; }
                    return result;
                }
                // Start the action again if nothing was returned; a fresh routine that yields
                // nothing fails.
                else { enumerator = null; return isNew ? TickResult.Fail : Tick(); }
            }
            // Fail if no enumerator was found.
            return TickResult.Fail;
        }
       
        // Gets some of the properties for this node from a serialized stream.
        protected override void ReadProperties(System.IO.BinaryReader reader)
        {
            base.ReadProperties(reader);
            // The action name follows the general node properties in the stream, so this order
            // must match the writer.
            ActionName = reader.ReadString();
        }
    }
}
