using System;
using System.Collections.Generic;

namespace Synapse
{
    // IAgent serves as the interface between an NPC and a container
    // holding behavior trees.
    public interface IAgent
    {
        // For Action nodes, gets the correct action for this NPC.
        IEnumerator<TickResult> GetAction(string actionName);

        // Name of the agent, used when logging ticks.
        string Name { get; }
    }
}
