using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The hub of a battle scene: the phase and turn flow, the simulation loop and its clock, the
/// registry of the simulated elements, the players, and the recording of each turn for playback.
/// Instance is null outside a battle.
/// </summary>
public class BattleGlobals : MonoBehaviour
{
	/// <summary>
	/// Unknown (also named None) is the first member, so a phase nobody set reads as not yet
	/// known. Setup comes before every phase of play (ScriptedSetupPosition compares with it).
	/// </summary>
	public enum Phase
	{
		Unknown,
		None = Unknown,
		Setup,
		Orders,
		Calculation,
		WaitingForNetwork,
		Playback,
		Realtime
	}

	/// <summary>
	/// Turns left in a turn-based game, minutes left in a realtime one.
	/// </summary>
	public int turnsRemaining;
	public bool debugBehaviors;
	public Material deploymentBorderRedMaterial;
	public Material deploymentBorderBlueMaterial;
	/// <summary>
	/// The sprites of the local player's force (blue) and of the opponent's (red).
	/// </summary>
	public string forceBlueSpriteName;
	public string forceRedSpriteName;
	/// <summary>
	/// Forces whose elements are spotted by everyone on the first turn; may be null.
	/// </summary>
	public int[] initiallySpottedForceIndices;
	public WaypointEditor waypointEditor;

	private List<Element> activeElements = new List<Element>();

	public static BattleGlobals Instance { get; private set; }

	public event Action<Phase> OnPhaseChanged;

	void Awake()
	{
		Instance = this;
	}

	/// <summary>
	/// Clears the battle's state when the menu opens.
	/// </summary>
	public static void Shutdown()
	{
		Instance = null;
	}

	public BattleGUI BattleGUI { get; set; }
	public CameraController CameraController { get; set; }
	public SelectionManager SelectionManager { get; set; }
	public ElementInfoGUI ElementInfoGUI { get; set; }
	public ErrorManager ErrorManager { get; set; }
	public ScoreManager ScoreManager { get; set; }
	public PlaybackManager PlaybackManager { get; set; }
	public Conductor Conductor { get; set; }
	public Heightfield Heightfield { get; set; }
	public InputGUIChecker InputGUIChecker { get; set; }

	public bool IsVerboseDisplay { get; set; }
	/// <summary>
	/// Set while the chat keyboard takes the player's typing.
	/// </summary>
	public bool IsKeyboardActive { get; set; }

	public bool IsTerribleQuality
	{
		get { throw new NotImplementedException(); }
	}

	#region Phase and turn flow

	public Phase CurrentPhase { get; private set; }

	public bool IsRealTimePaused { get; set; }

	public int TurnNumber { get; private set; }

	public bool HasLocalPlayerOrdered { get; private set; }

	public bool HaveReinforcementsArrivedThisTurn { get; private set; }

	public bool IsGameOver
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// Seconds left on the realtime clock.
	/// </summary>
	public float TimeRemaining
	{
		get { throw new NotImplementedException(); }
	}

	public void AdvancePhase()
	{
		throw new NotImplementedException();
	}

	public void ToggleRealtimePause()
	{
		throw new NotImplementedException();
	}

	public void Surrender()
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Simulation and playback time

	/// <summary>
	/// One simulation frame: 20 frames a second, 1200 in a 60-second turn.
	/// </summary>
	public float SimulationFrameTime
	{
		get { return 0.05f; }
	}

	public float SimulationTimeTotal { get; set; }

	/// <summary>
	/// Time into the current turn.
	/// </summary>
	public float SimulationTimeElapsed { get; private set; }

	/// <summary>
	/// Time into the turn being played back.
	/// </summary>
	public float PlaybackTime { get; set; }

	/// <summary>
	/// The simulation time being played back.
	/// </summary>
	public float PlaybackTimeTotal
	{
		get { throw new NotImplementedException(); }
	}

	#endregion

	#region Registration

	public IEnumerable<Element> ActiveElements
	{
		get { return activeElements; }
	}

	/// <summary>
	/// Called more than once for the same element; repeats are ignored.
	/// </summary>
	public void RegisterSimulationObject(Element element)
	{
		throw new NotImplementedException();
	}

	public void UnregisterSimulator(ISimulator simulator)
	{
		throw new NotImplementedException();
	}

	public void RegisterBuilding(Building building)
	{
		throw new NotImplementedException();
	}

	public void UnregisterBuilding(Building building)
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Players

	public CmPlayer LocalPlayer { get; private set; }

	public CmPlayer OpponentPlayer { get; private set; }

	public IEnumerable<CmPlayer> Players
	{
		get { throw new NotImplementedException(); }
	}

	public CmPlayer GetPlayer(int playerId)
	{
		throw new NotImplementedException();
	}

	#endregion

	#region Recording

	public int BlueForceRoundsFired
	{
		get { throw new NotImplementedException(); }
	}

	public int RedForceRoundsFired
	{
		get { throw new NotImplementedException(); }
	}

	public void RecordSnapshots(Element element, List<PositionSnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordSnapshots(Element element, List<BehaviorStateSnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordSnapshots(Element element, List<VisibilitySnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordSnapshots(Element element, List<TurretAngleSnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordSnapshots(Element element, List<VoiceSnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordSnapshots(Element element, List<ShotSnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordSnapshots(Element element, List<ImpactSnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordSnapshots(Element element, List<DamageSnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordSnapshots(Element element, List<RadioSnapshot> snapshots)
	{
		throw new NotImplementedException();
	}

	public void RecordLaunches(Element element, int weaponId, List<ProjectileLaunch> launches)
	{
		throw new NotImplementedException();
	}

	public void RecordCrater(Element element, int weaponId, int munitionId, Vector3 pos, float birthTime)
	{
		throw new NotImplementedException();
	}

	public void RecordExplosionSnapshot(ExplosionSnapshot snapshot)
	{
		throw new NotImplementedException();
	}

	public void PlayRadioMessage(RadioSnapshot.RadioMessage message)
	{
		throw new NotImplementedException();
	}

	#endregion
}
