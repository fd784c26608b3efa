using System;

/// <summary>
/// The steps of a simulation frame a simulator takes part in, run in this order.
/// </summary>
[Flags]
public enum SimulationStep
{
	None = 0,
	EarliestUpdate = 1,
	EarlyUpdate = 2,
	Update = 4,
	LateUpdate = 8
}
