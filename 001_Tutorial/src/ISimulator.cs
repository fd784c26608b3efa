/// <summary>
/// A part of an element that the battle's simulation loop steps each simulation frame.
/// </summary>
public interface ISimulator
{
	SimulationStep Steps { get; }
	void SimulationEarliestUpdate();
	void SimulationEarlyUpdate();
	void SimulationUpdate();
	void SimulationLateUpdate();
	Element OwningElement { get; }
}
