using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using CombatMissionCommon;

/// <summary>
/// The hub of a battle scene: the phase and turn flow, the simulation loop and its clock, the
/// registry of the simulated elements, the players, and the recording of each turn for playback.
/// Instance is null outside a battle.
/// </summary>
public class BattleGlobals : MonoBehaviour
{
	/// <summary>
	/// Unknown is the first member, so a phase nobody set reads as not yet
	/// known. Setup comes before every phase of play (ScriptedSetupPosition compares with it).
	/// </summary>
	public enum Phase
	{
		Unknown,
		Setup,
		Orders,
		Calculation,
		WaitingForNetwork,
		Playback,
		Realtime
	}

	/// <summary>
	/// A turn, and in realtime one minute of the clock, is 1200 simulation frames of 0.05 s.
	/// </summary>
	public const float TurnLength = 60f;
	private const int FramesPerTurn = 1200;

	/// <summary>
	/// Turns left in a turn-based game, minutes left in a realtime one.
	/// </summary>
	public int turnsRemaining;
	/// <summary>
	/// Simulation frames calculated per displayed frame in the Calculation phase.
	/// </summary>
	public int calculationFramesPerUpdate = 40;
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
	/// <summary>
	/// One clip per RadioSnapshot.RadioMessage, in the enum's order.
	/// </summary>
	public AudioClip[] radioMessageClips;

	private List<Element> activeElements = new List<Element>();
	private List<ISimulator> simulators = new List<ISimulator>();
	private HashSet<ISimulator> registeredSimulators = new HashSet<ISimulator>();
	private List<Building> buildings = new List<Building>();
	private List<AgentBase> agents = new List<AgentBase>();
	private List<CmPlayer> players = new List<CmPlayer>();
	private int nextSimulationObjectId = 1;
	private bool hasDeployed;
	private bool isSimulating;
	private int simulationFrame;
	private float turnStartTime;
	private bool hasOpponentOrdered;
	private int blueForceRoundsFired;
	private int redForceRoundsFired;
	private Dictionary<Element, byte[]> sentOrders = new Dictionary<Element, byte[]>();
	private Dictionary<Element, int> sentWaypointIndex = new Dictionary<Element, int>();

	public static BattleGlobals Instance { get; private set; }

	public event Action<Phase> OnPhaseChanged;

	/// <summary>
	/// The turn being recorded, or the last one calculated: the message the host sends, and the
	/// record a replay keeps.
	/// </summary>
	public TurnCalculatedMessage CurrentTurnRecord { get; private set; }

	void Awake()
	{
		Instance = this;
		CurrentTurnRecord = new TurnCalculatedMessage();
		CreatePlayers();
	}

	void Start()
	{
		NetworkManager.Instance.Network.HandleSceneLoading(false);
		if (IsOnline)
		{
			AddMessageHandlers();
		}
		Conductor.CanSurrender = FindObjectsOfType(typeof(Tutorial)).Length == 0;
		CameraController.OnIntroComplete += BattleGUI.HandleIntroComplete;
	}

	void Update()
	{
		if (!hasDeployed)
		{
			// After every Start (groups gather their members there, the GUI hooks the phase
			// changes), and before any other Update: setup begins, the units take their places, and
			// the computer's agents initialize and deploy by their plan.
			hasDeployed = true;
			SetPhase(Phase.Setup);
			Broadcast("InitializeScenario");
			Conductor.InitializeAgents();
			foreach (AgentBase agent in agents)
			{
				agent.Setup();
			}
		}
		else if (CurrentPhase == Phase.Calculation)
		{
			UpdateCalculation();
		}
		else if (CurrentPhase == Phase.Playback)
		{
			UpdatePlayback();
		}
		else if (CurrentPhase == Phase.Realtime && !IsRealTimePaused && turnsRemaining > 0 && (!IsOnline || Globals.Instance.IsHost))
		{
			StepSimulation();
			if (simulationFrame == FramesPerTurn)
			{
				EndSimulation();
				if (IsOnline)
				{
					NetworkManager.Instance.Network.SendMessage(CurrentTurnRecord.SimResultsMsg);
				}
				if (turnsRemaining > 0)
				{
					StartSimulation();
				}
			}
			ApplySurrender();
		}
		else if (CurrentPhase == Phase.Realtime && IsOnline && !Globals.Instance.IsHost)
		{
			// The client's clock runs on to the host's next minute; its units move by the host's
			// messages.
			if (!IsRealTimePaused && turnsRemaining > 0)
			{
				SimulationTimeElapsed = Math.Min(SimulationTimeElapsed + Time.deltaTime, TurnLength);
			}
			SendOrders(true);
		}
	}

	/// <summary>
	/// Clears the battle's state when the menu opens.
	/// </summary>
	public static void Shutdown()
	{
		Instance = null;
		AgentBase.currentScriptedPlan = -1;
		SelectableItem.AreCommandsLocked = false;
		SelectableItem.ActiveSelectableItems.Clear();
		Conductor.CanSurrender = true;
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
		get { return Application.loadedLevelName.Contains("TerribleQuality"); }
	}

	private bool IsOnline
	{
		get { return Globals.Instance.ConnectionType != ConnectionType.None; }
	}

	#region Phase and turn flow

	public Phase CurrentPhase { get; private set; }

	public bool IsRealTimePaused { get; set; }

	public int TurnNumber { get; set; }

	public bool HasLocalPlayerOrdered { get; private set; }

	public bool HaveReinforcementsArrivedThisTurn { get; private set; }

	public bool IsGameOver
	{
		get { return turnsRemaining <= 0 || players.Any(p => p.HasSurrendered); }
	}

	/// <summary>
	/// Seconds left on the realtime clock.
	/// </summary>
	public float TimeRemaining
	{
		get { return turnsRemaining * TurnLength - SimulationTimeElapsed; }
	}

	/// <summary>
	/// While the other side is awaited, the progress prompt says so.
	/// </summary>
	private void SetPhase(Phase phase)
	{
		if (phase == Phase.WaitingForNetwork || CurrentPhase == Phase.WaitingForNetwork)
		{
			BattleGUI.SetProgressPrompt(phase == Phase.WaitingForNetwork ? LocalizationManager.Instance.GetString("WaitingForPlayers") : string.Empty);
		}
		CurrentPhase = phase;
		if (OnPhaseChanged != null)
		{
			OnPhaseChanged(phase);
		}
	}

	/// <summary>
	/// Ends setup or the orders phase, or skips the rest of a playback; other phases end by
	/// themselves.
	/// </summary>
	public void AdvancePhase()
	{
		if (CurrentPhase == Phase.Setup && Globals.Instance.IsRealtime)
		{
			Broadcast("HandleOrdersPhaseComplete");
			SendOrders(false);
			StartSimulation();
			SetPhase(Phase.Realtime);
		}
		else if ((CurrentPhase == Phase.Setup || CurrentPhase == Phase.Orders) && !IsGameOver)
		{
			Broadcast("HandleOrdersPhaseComplete");
			if (!IsOnline)
			{
				SetPhase(Phase.Calculation);
			}
			else
			{
				HasLocalPlayerOrdered = true;
				SendOrders(false);
				NetworkManager.Instance.Network.SendMessage(new AllTurnOrdersMessage());
				SetPhase(Globals.Instance.IsHost && hasOpponentOrdered ? Phase.Calculation : Phase.WaitingForNetwork);
			}
		}
		else if (CurrentPhase == Phase.Playback && (Globals.Instance.ReplayFilename == null || Globals.Instance.IsResumingGame))
		{
			EnterOrders();
		}
	}

	private void EnterOrders()
	{
		PlaybackTime = TurnLength;
		HasLocalPlayerOrdered = false;
		SetPhase(Phase.Orders);
	}

	public void ToggleRealtimePause()
	{
		IsRealTimePaused = !IsRealTimePaused;
	}

	public void Surrender()
	{
		LocalPlayer.WantsSurrender = true;
		if (IsOnline)
		{
			NetworkManager.Instance.Network.SendMessage(new SurrenderMessage { PlayerId = (ushort)LocalPlayer.Id });
		}
		ApplySurrender();
	}

	/// <summary>
	/// A player who wants to surrender has surrendered, with its force, and the game is over.
	/// </summary>
	private void ApplySurrender()
	{
		foreach (CmPlayer player in players)
		{
			if (player.WantsSurrender && !player.HasSurrendered)
			{
				player.HasSurrendered = player.Force.HasSurrendered = true;
				turnsRemaining = 0;
			}
		}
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
		get { return Globals.Instance.ReplayFilename != null && !Globals.Instance.IsResumingGame ? PlaybackTime : turnStartTime + PlaybackTime; }
	}

	private void UpdateCalculation()
	{
		if (!isSimulating)
		{
			if (!BattleGUI.IsReadyForCalculation)
			{
				return;
			}
			StartSimulation();
		}
		for (int i = 0; i < calculationFramesPerUpdate && simulationFrame < FramesPerTurn; i++)
		{
			StepSimulation();
		}
		if (IsOnline)
		{
			NetworkManager.Instance.Network.SendMessage(new CalculationMessage { Progress = SimulationTimeElapsed / TurnLength });
		}
		if (simulationFrame == FramesPerTurn)
		{
			EndSimulation();
			if (IsOnline)
			{
				NetworkManager.Instance.Network.SendMessage(CurrentTurnRecord);
			}
			BeginPlayback();
		}
	}

	/// <summary>
	/// Plays the turn that starts at turnStartTime; the elements' trackers and weapons already hold
	/// its snapshots (calculated here, or fed by PlayTurnRecord).
	/// </summary>
	public void BeginPlayback()
	{
		PlaybackTime = 0;
		foreach (ExplosionSnapshot explosion in CurrentTurnRecord.ExMsg.Snapshots)
		{
			explosion.HasPlayed = false;
		}
		SetPhase(Phase.Playback);
	}

	private void UpdatePlayback()
	{
		if (!BattleGUI.isPlaybackPaused)
		{
			PlaybackTime += Time.deltaTime;
		}
		foreach (ExplosionSnapshot explosion in CurrentTurnRecord.ExMsg.Snapshots)
		{
			if (!explosion.HasPlayed && explosion.Time <= PlaybackTimeTotal)
			{
				explosion.HasPlayed = true;
				CameraController.HandleExplosion(explosion.Position, explosion.ForceFactor);
			}
		}
		if (PlaybackTime >= TurnLength && (Globals.Instance.ReplayFilename == null || Globals.Instance.IsResumingGame))
		{
			EnterOrders();
		}
	}

	private void StartSimulation()
	{
		isSimulating = true;
		hasOpponentOrdered = false;
		simulationFrame = 0;
		SimulationTimeElapsed = 0;
		turnStartTime = SimulationTimeTotal;
		HaveReinforcementsArrivedThisTurn = false;
		CurrentTurnRecord = new TurnCalculatedMessage();
		BattleGUI.HandleSimulationStarting();
		Broadcast("HandleSimulationStarting");
	}

	/// <summary>
	/// One simulation frame: the conductor first and last, and between them each step of every
	/// simulator that takes part in it, in registration (element id) order.
	/// </summary>
	private void StepSimulation()
	{
		foreach (CmPlayer player in players)
		{
			player.ClearKnownSimulationObjects();
		}
		Conductor.SimulationEarliestUpdate();
		ISimulator[] frameSimulators = simulators.ToArray();
		RunStep(frameSimulators, SimulationStep.EarliestUpdate);
		RunStep(frameSimulators, SimulationStep.EarlyUpdate);
		RunStep(frameSimulators, SimulationStep.Update);
		RunStep(frameSimulators, SimulationStep.LateUpdate);
		Conductor.SimulationLateUpdate();
		simulationFrame++;
		SimulationTimeElapsed = simulationFrame * SimulationFrameTime;
		SimulationTimeTotal = turnStartTime + SimulationTimeElapsed;
	}

	private void RunStep(ISimulator[] frameSimulators, SimulationStep step)
	{
		foreach (ISimulator simulator in frameSimulators)
		{
			if ((simulator.Steps & step) != 0 && registeredSimulators.Contains(simulator) && (MonoBehaviour)simulator != null)
			{
				if (step == SimulationStep.EarliestUpdate)
					simulator.SimulationEarliestUpdate();
				else if (step == SimulationStep.EarlyUpdate)
					simulator.SimulationEarlyUpdate();
				else if (step == SimulationStep.Update)
					simulator.SimulationUpdate();
				else
					simulator.SimulationLateUpdate();
			}
		}
	}

	private void EndSimulation()
	{
		isSimulating = false;
		ScoreManager.HandleSimulationEnding();
		Broadcast("HandleSimulationEnded");
		turnsRemaining--;
		TurnNumber++;
		ApplySurrender();
		SimResultsMessage results = CurrentTurnRecord.SimResultsMsg;
		results.NumTurnsRemaining = turnsRemaining;
		foreach (Element element in activeElements)
		{
			results.ElementStatuses.Add(new ElementStatusDTO { SimulationObjectId = element.SimulationObjectId, CurrentWaypointIndex = (short)(element.NumberOfWaypoints == 0 ? -1 : element.CurrentWaypointIndex) });
			if (element.OccupiedVehicle != null || element.OccupiedBuilding != null)
			{
				results.ElementOccupations.Add(new ElementOccupationDTO {
					SimulationObjectId = (ushort)element.SimulationObjectId,
					OccupiedVehicleId = (ushort)(element.OccupiedVehicle == null ? 0 : element.OccupiedVehicle.Element.SimulationObjectId),
					OccupiedBuildingId = (ushort)(element.OccupiedBuilding == null ? 0 : element.OccupiedBuilding.id),
					IsGroupLeader = element.Group != null && element.IsLeader });
			}
		}
	}

	/// <summary>
	/// Sends a message to every element and its parts.
	/// </summary>
	private void Broadcast(string message)
	{
		foreach (Element element in activeElements.ToArray())
		{
			if (element != null && element.gameObject.activeInHierarchy)
			{
				element.gameObject.BroadcastMessage(message, SendMessageOptions.DontRequireReceiver);
			}
		}
	}

	#endregion

	#region Registration

	public IEnumerable<Element> ActiveElements
	{
		get { return activeElements; }
	}

	/// <summary>
	/// Called more than once for the same element; repeats are ignored. The element gets its id,
	/// its simulators join the loop, its agent the conductor, and its simulation object is
	/// initialized before its first Update.
	/// </summary>
	public void RegisterSimulationObject(Element element)
	{
		if (element == null || activeElements.Contains(element))
		{
			return;
		}
		activeElements.Add(element);
		element.simulationObjectId = nextSimulationObjectId++;
		element.playerId = element.forceIndex;
		HaveReinforcementsArrivedThisTurn |= CurrentPhase != Phase.Unknown && CurrentPhase != Phase.Setup;
		foreach (MonoBehaviour part in element.GetComponentsInChildren<MonoBehaviour>())
		{
			ISimulator simulator = part as ISimulator;
			if (simulator != null && !registeredSimulators.Contains(simulator) && Utility.GetComponentInParents(part.gameObject, typeof(Element)) == (object)element)
			{
				simulators.Add(simulator);
				registeredSimulators.Add(simulator);
			}
			if (part is AgentBase && !agents.Contains((AgentBase)part))
			{
				agents.Add((AgentBase)part);
				Conductor.Register((AgentBase)part);
				// An agent that arrives after the start (a reinforcement) initializes at once.
				if (hasDeployed)
				{
					((AgentBase)part).Initialize();
				}
			}
		}
		element.SendMessage("InitializeRegisteredSimulationObject", SendMessageOptions.DontRequireReceiver);
	}

	public void UnregisterSimulator(ISimulator simulator)
	{
		simulators.Remove(simulator);
		registeredSimulators.Remove(simulator);
	}

	public void RegisterBuilding(Building building)
	{
		if (!buildings.Contains(building))
		{
			buildings.Add(building);
		}
	}

	public void UnregisterBuilding(Building building)
	{
		buildings.Remove(building);
	}

	public Element FindElement(int simulationObjectId)
	{
		return activeElements.FirstOrDefault(e => e != null && e.SimulationObjectId == simulationObjectId);
	}

	#endregion

	#region Players

	public CmPlayer LocalPlayer { get; private set; }

	public CmPlayer OpponentPlayer { get; private set; }

	public IEnumerable<CmPlayer> Players
	{
		get { return players; }
	}

	public CmPlayer GetPlayer(int playerId)
	{
		return players.FirstOrDefault(p => p.Id == playerId);
	}

	/// <summary>
	/// A local game pits the player, on the force chosen in the menu (or a random one), against the
	/// computer on the other; an online game takes its two players from Globals. A player's id is
	/// its force's index, which is also its elements' playerId.
	/// </summary>
	private void CreatePlayers()
	{
		if (IsOnline)
		{
			players.AddRange(Globals.Instance.Players.OrderBy(p => p.NativeId));
			for (int i = 0; i < players.Count; i++)
			{
				players[i].Force = players[i].Force ?? ForceManager.Instance.GetForce(i);
			}
		}
		else
		{
			Force chosen = ForceManager.Instance.Forces.FirstOrDefault(f => f.IsPreferredByLocalPlayer) ?? ForceManager.Instance.GetForce(UnityEngine.Random.value < 0.5f ? 0 : 1);
			players.Add(new CmPlayer(Globals.Instance.LocalNickname ?? LocalizationManager.Instance.GetString("Guest")) { IsLocal = true, IsConnected = true, Force = chosen });
			players.Add(new CmPlayer("AI") { IsAI = true, Force = ForceManager.Instance.GetForce(1 - chosen.ForceIndex) });
		}
		foreach (CmPlayer player in players)
		{
			player.Id = player.Force.ForceIndex;
		}
		LocalPlayer = players.First(p => p.IsLocal);
		OpponentPlayer = players.First(p => p != LocalPlayer);
		forceBlueSpriteName = LocalPlayer.Force.spriteName;
		forceRedSpriteName = OpponentPlayer.Force.spriteName;
	}

	#endregion

	#region Recording

	public int BlueForceRoundsFired
	{
		get { return blueForceRoundsFired; }
	}

	public int RedForceRoundsFired
	{
		get { return redForceRoundsFired; }
	}

	public void RecordSnapshots(Element element, List<PositionSnapshot> snapshots)
	{
		CurrentTurnRecord.PosSnapsMsgs.Add(new SimObjectPositionSnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<PositionSnapshot>(snapshots) });
	}

	public void RecordSnapshots(Element element, List<BehaviorStateSnapshot> snapshots)
	{
		CurrentTurnRecord.BehSnapsMsgs.Add(new SimObjectBehaviorStateSnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<BehaviorStateSnapshot>(snapshots) });
	}

	public void RecordSnapshots(Element element, List<VisibilitySnapshot> snapshots)
	{
		CurrentTurnRecord.VisSnapsMsgs.Add(new SimObjectVisibilitySnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<VisibilitySnapshot>(snapshots) });
	}

	public void RecordSnapshots(Element element, List<TurretAngleSnapshot> snapshots)
	{
		CurrentTurnRecord.TurretSnapsMsgs.Add(new SimObjectTurretAngleSnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<TurretAngleSnapshot>(snapshots) });
	}

	public void RecordSnapshots(Element element, List<VoiceSnapshot> snapshots)
	{
		CurrentTurnRecord.VoiceSnapsMsgs.Add(new SimObjectVoiceSnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<VoiceSnapshot>(snapshots) });
	}

	/// <summary>
	/// Shots are also counted per force for the after-action report (blue is the local player's).
	/// </summary>
	public void RecordSnapshots(Element element, List<ShotSnapshot> snapshots)
	{
		CurrentTurnRecord.ShotSnapsMsgs.Add(new SimObjectShotSnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<ShotSnapshot>(snapshots) });
		if (element.Force == LocalPlayer.Force)
			blueForceRoundsFired += snapshots.Count;
		else
			redForceRoundsFired += snapshots.Count;
	}

	public void RecordSnapshots(Element element, List<ImpactSnapshot> snapshots)
	{
		CurrentTurnRecord.ImpactSnapsMsgs.Add(new SimObjectImpactSnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<ImpactSnapshot>(snapshots) });
	}

	public void RecordSnapshots(Element element, List<DamageSnapshot> snapshots)
	{
		CurrentTurnRecord.DamageSnapsMsgs.Add(new SimObjectDamageSnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<DamageSnapshot>(snapshots) });
	}

	public void RecordSnapshots(Element element, List<RadioSnapshot> snapshots)
	{
		CurrentTurnRecord.RadioSnapsMsgs.Add(new SimObjectRadioSnapshotsMessage { SimulationObjectId = element.SimulationObjectId, Snapshots = new List<RadioSnapshot>(snapshots) });
	}

	public void RecordLaunches(Element element, int weaponId, List<ProjectileLaunch> launches)
	{
		CurrentTurnRecord.LaunchesMsgs.Add(new SimObjectLaunchesMessage { SimulationObjectId = element.SimulationObjectId, Launches = new List<ProjectileLaunch>(launches) });
	}

	public void RecordCrater(Element element, int weaponId, int munitionId, Vector3 pos, float birthTime)
	{
		CurrentTurnRecord.CraterMessages.Add(new CraterMessage { SimulationObjectId = element.SimulationObjectId, WeaponId = weaponId, MunitionId = munitionId, Position = pos, BirthTime = birthTime });
	}

	public void RecordExplosionSnapshot(ExplosionSnapshot snapshot)
	{
		CurrentTurnRecord.ExMsg.Snapshots.Add(snapshot);
	}

	public void PlayRadioMessage(RadioSnapshot.RadioMessage message)
	{
		if (radioMessageClips != null && (int)message < radioMessageClips.Length)
		{
			Utility.PlayAudioClip(radioMessageClips[(int)message], Camera.main.transform.position, 1f, 100f, 1000f);
		}
	}

	/// <summary>
	/// Hands a recorded turn to the parts that play it back (the host's TurnCalculatedMessage on a
	/// client, or a turn read from a replay), sets the clock to the turn's start, and makes it the
	/// current record. BeginPlayback then plays it.
	/// </summary>
	public void PlayTurnRecord(TurnCalculatedMessage turn)
	{
		CurrentTurnRecord = turn;
		turnStartTime = SimulationTimeTotal - TurnLength;
		foreach (Element element in activeElements)
		{
			element.BroadcastMessage("HandleSimulationStarting", SendMessageOptions.DontRequireReceiver);
		}
		foreach (CraterMessage crater in turn.CraterMessages)
		{
			WithWeapon(crater.SimulationObjectId, crater.WeaponId, w => w.GetMunition(crater.MunitionId).InstantiateCrater(crater.Position, crater.BirthTime));
		}
		Feed(turn.PosSnapsMsgs, m => m.SimulationObjectId, (e, m) => e.Tracker.AddPositionSnapshots(m.Snapshots));
		Feed(turn.BehSnapsMsgs, m => m.SimulationObjectId, (e, m) => e.Tracker.AddBehaviorStateSnapshots(m.Snapshots));
		Feed(turn.TurretSnapsMsgs, m => m.SimulationObjectId, (e, m) => e.Tracker.AddTurretAngleSnapshots(m.Snapshots));
		Feed(turn.VisSnapsMsgs, m => m.SimulationObjectId, (e, m) => e.Tracker.AddVisibilitySnapshots(m.Snapshots));
		Feed(turn.RadioSnapsMsgs, m => m.SimulationObjectId, (e, m) => e.GetComponent<SupportBattery>().AddRadioSnapshots(m.Snapshots));
		Feed(turn.VoiceSnapsMsgs, m => m.SimulationObjectId, (e, m) => e.GetComponent<Soldier>().AddVoiceSnapshots(m.Snapshots));
		Feed(turn.DamageSnapsMsgs, m => m.SimulationObjectId, (e, m) => m.Snapshots.ForEach(s => e.GetComponentsInChildren<ElementComponent>().First(c => c.componentName == s.componentName).AddDamageSnapshot(s)));
		Feed(turn.ShotSnapsMsgs, m => m.SimulationObjectId, (e, m) => m.Snapshots.ForEach(s => WithWeapon(e.SimulationObjectId, s.WeaponId, w => w.AddShotSnapshot(s))));
		Feed(turn.ImpactSnapsMsgs, m => m.SimulationObjectId, (e, m) => m.Snapshots.ForEach(s => WithWeapon(e.SimulationObjectId, s.WeaponId, w => w.AddImpactSnapshot(s))));
		Feed(turn.LaunchesMsgs, m => m.SimulationObjectId, (e, m) => m.Launches.ForEach(l => WithWeapon(e.SimulationObjectId, l.WeaponId, w => w.AddLaunch(l))));
		turnsRemaining = turn.SimResultsMsg.NumTurnsRemaining;
	}

	private void Feed<T>(IEnumerable<T> sections, Func<T, int> id, Action<Element, T> consumer)
	{
		foreach (T section in sections)
		{
			WithElement(id(section), e => consumer(e, section));
		}
	}

	private void WithWeapon(int simulationObjectId, int weaponId, Action<Weapon> action)
	{
		WithElement(simulationObjectId, e => {
			Weapon weapon = e.GetComponentsInChildren<Weapon>().FirstOrDefault(w => w.WeaponId == weaponId);
			if (weapon != null)
			{
				action(weapon);
			}
		});
	}

	#endregion

	#region Online battles

	private void AddMessageHandlers()
	{
		NetworkBase network = NetworkManager.Instance.Network;
		network.AddMessageHandler(typeof(AllTurnOrdersMessage), msg => {
			hasOpponentOrdered = true;
			if (Globals.Instance.IsHost && CurrentPhase == Phase.WaitingForNetwork)
			{
				SetPhase(Phase.Calculation);
			}
		});
		network.AddMessageHandler(typeof(OrdersMessage), msg => {
			OrdersMessage orders = (OrdersMessage)msg;
			WithElement(orders.SimulationObjectId, e => {
				if (orders.LocationX > 0f)
				{
					e.xform.position = new Vector3(orders.LocationX, orders.LocationY, orders.LocationZ);
					e.BroadcastMessage("HandleManuallyRepositioned", SendMessageOptions.DontRequireReceiver);
				}
				e.IsHiding = orders.OrderType == (byte)Command.Hide;
			});
		});
		network.AddMessageHandler(typeof(OccupationMessage), msg => {
			OccupationMessage occupation = (OccupationMessage)msg;
			WithElement(occupation.SimulationObjectId, e => Occupy(e, occupation.IsBuilding ? 0 : occupation.OccupiedObjectId, occupation.IsBuilding ? occupation.OccupiedObjectId : 0));
		});
		network.AddMessageHandler(typeof(MultiOrdersMessage), msg => ApplyWaypoints((MultiOrdersMessage)msg));
		network.AddMessageHandler(typeof(TargetObjectMessage), msg => {
			TargetObjectMessage target = (TargetObjectMessage)msg;
			Element targetElement = FindElement(target.TargetObjectId);
			Building building = buildings.FirstOrDefault(b => b.id == target.TargetBuildingId);
			WithElement(target.SimulationObjectId, e => e.OrderedTarget = targetElement != null ? targetElement.gameObject : building != null ? building.gameObject : null);
		});
		network.AddMessageHandler(typeof(TargetPositionMessage), msg => WithElement(((TargetPositionMessage)msg).SimulationObjectId, e => e.OrderedTargetPos = ((TargetPositionMessage)msg).targetPos));
		network.AddMessageHandler(typeof(TurnCalculatedMessage), msg => {
			PlayTurnRecord((TurnCalculatedMessage)msg);
			ApplySimResults(((TurnCalculatedMessage)msg).SimResultsMsg);
			ApplySurrender();
			BeginPlayback();
		});
		network.AddMessageHandler(typeof(SimResultsMessage), msg => ApplySimResults((SimResultsMessage)msg));
		network.AddMessageHandler(typeof(SurrenderMessage), msg => {
			GetPlayer(((SurrenderMessage)msg).PlayerId).WantsSurrender = true;
			ApplySurrender();
			if (Globals.Instance.IsHost && CurrentPhase == Phase.WaitingForNetwork)
			{
				EnterOrders();
			}
		});
		network.AddMessageHandler(typeof(PauseMessage), msg => {
			ToggleRealtimePause();
			BattleGUI.ShowPopupMessage(((PauseMessage)msg).Text);
		});
		network.AddMessageHandler(typeof(DeadReckonStateMessage), msg => WithReckoner(((DeadReckonStateMessage)msg).SimulationObjectId, r => r.ProcessDeadReckonStateMessage((DeadReckonStateMessage)msg)));
		network.AddMessageHandler(typeof(BehaviorStateMessage), msg => WithReckoner(((BehaviorStateMessage)msg).SimulationObjectId, r => r.ReceiveBehaviorState(((BehaviorStateMessage)msg).BehaviorState)));
		network.AddMessageHandler(typeof(TurretAngleMessage), msg => WithReckoner(((TurretAngleMessage)msg).SimulationObjectId, r => r.ProcessTurretAngleMessage((TurretAngleMessage)msg)));
		network.AddMessageHandler(typeof(SuppressionMessage), msg => {
			SuppressionMessage suppression = (SuppressionMessage)msg;
			WithElement(suppression.SimulationObjectId, e => {
				e.Suppression = suppression.Suppression;
				e.IsBroken = suppression.IsBroken;
			});
		});
		network.AddMessageHandler(typeof(ImpactMessage), msg => {
			ImpactMessage impact = (ImpactMessage)msg;
			WithWeapon(impact.simulationObjectId, impact.weaponId, w => w.Impact(impact.munitionId, impact.impactType, impact.impactPosition, impact.announcementType));
		});
		network.AddMessageHandler(typeof(ShootMessage), msg => {
			ShootMessage shot = (ShootMessage)msg;
			WithWeapon(shot.SimulationObjectId, shot.WeaponId, w => w.Shoot(shot.position, w.GetMunition(shot.MunitionId), shot.velocity, 10f));
		});
		network.AddMessageHandler(typeof(VoiceMessage), msg => WithElement(((VoiceMessage)msg).SimulationObjectId, e => e.GetComponent<Soldier>().PlayVoiceClip(((VoiceMessage)msg).VoiceSnapshotType)));
	}

	/// <summary>
	/// A client's orders for each of its units go to the host, which calculates: its stance (and in
	/// setup where it was placed), its waypoints from the current one on, its target, and the
	/// vehicle or building it occupies. At the end of a turn all go, so that the host's waypoint
	/// index counts from the client's; in real time a unit's orders go when they change.
	/// </summary>
	private void SendOrders(bool onlyChanged)
	{
		if (!IsOnline || Globals.Instance.IsHost)
		{
			return;
		}
		foreach (Element e in activeElements.Where(e => e != null && e.playerId == LocalPlayer.Id))
		{
			ushort id = (ushort)e.SimulationObjectId;
			Vector3 placed = CurrentPhase == Phase.Setup ? e.xform.position : new Vector3(-1f, -1f, -1f);
			Building targetBuilding = e.OrderedTarget == null ? null : e.OrderedTarget.GetComponent<Building>();
			NetworkMessage[] orders = {
				new OrdersMessage { SimulationObjectId = id, PlayerId = (byte)LocalPlayer.Id, OrderType = (byte)(e.IsHiding ? Command.Hide : Command.DoNothing), LocationX = placed.x, LocationY = placed.y, LocationZ = placed.z },
				WaypointsMessage(e),
				new TargetObjectMessage { SimulationObjectId = id, TargetObjectId = (ushort)(e.OrderedTargetElement == null ? 0 : e.OrderedTargetElement.SimulationObjectId), TargetBuildingId = (ushort)(targetBuilding == null ? 0 : targetBuilding.id) },
				new TargetPositionMessage { SimulationObjectId = id, targetPos = e.OrderedTargetPos },
				new OccupationMessage { SimulationObjectId = id, OccupiedObjectId = e.OccupiedVehicle != null ? e.OccupiedVehicle.Element.SimulationObjectId : e.OccupiedBuilding != null ? e.OccupiedBuilding.id : 0, IsBuilding = e.OccupiedBuilding != null }
			};
			byte[] bytes = orders.SelectMany(m => m.Serialize()).ToArray();
			byte[] sent;
			if (!onlyChanged || !sentOrders.TryGetValue(e, out sent) || !sent.SequenceEqual(bytes))
			{
				sentOrders[e] = bytes;
				sentWaypointIndex[e] = e.CurrentWaypointIndex;
				foreach (NetworkMessage order in orders)
				{
					NetworkManager.Instance.Network.SendMessage(order);
				}
			}
		}
	}

	/// <summary>
	/// The unit's waypoints from the current one on.
	/// </summary>
	public MultiOrdersMessage WaypointsMessage(Element e)
	{
		MultiOrdersMessage waypoints = new MultiOrdersMessage { SimulationObjectId = (ushort)e.SimulationObjectId };
		foreach (Waypoint waypoint in e.Waypoints.Skip(e.CurrentWaypointIndex))
		{
			waypoints.LocationX.Add(waypoint.xform.position.x);
			waypoints.LocationY.Add(waypoint.xform.position.y);
			waypoints.LocationZ.Add(waypoint.xform.position.z);
			waypoints.OrderType.Add((byte)waypoint.command);
			waypoints.DestinationBuildingId.Add((ushort)(waypoint.destinationBuilding == null ? 0 : waypoint.destinationBuilding.id));
			waypoints.DestinationVehicleId.Add((ushort)(waypoint.destinationVehicle == null ? 0 : waypoint.destinationVehicle.Element.SimulationObjectId));
			waypoints.PauseTime.Add(0f);
		}
		return waypoints;
	}

	/// <summary>
	/// Gives the unit these waypoints in place of its own; AddWaypoint finds a waypoint's building
	/// or vehicle again from its position.
	/// </summary>
	public void ApplyWaypoints(MultiOrdersMessage orders)
	{
		WithElement(orders.SimulationObjectId, e => {
			e.ClearWaypoints();
			for (int i = 0; i < orders.OrderType.Count; i++)
			{
				e.AddWaypoint((Command)orders.OrderType[i], new Vector3(orders.LocationX[i], orders.LocationY[i], orders.LocationZ[i]), false, false);
			}
		});
	}

	/// <summary>
	/// The host's end of a turn (in real time, of a minute) on the client: how far each unit got
	/// along the waypoints last sent to the host (-1: past the last), the vehicle or building it
	/// occupies, and the turns left.
	/// </summary>
	private void ApplySimResults(SimResultsMessage results)
	{
		turnsRemaining = results.NumTurnsRemaining;
		SimulationTimeElapsed = 0;
		foreach (ElementStatusDTO status in results.ElementStatuses)
		{
			WithElement(status.SimulationObjectId, e => {
				int sentIndex;
				sentWaypointIndex.TryGetValue(e, out sentIndex);
				while (e.NumberOfWaypoints > 0 && (status.CurrentWaypointIndex < 0 || e.CurrentWaypointIndex < sentIndex + status.CurrentWaypointIndex))
				{
					e.AdvanceWaypoint();
				}
			});
		}
		foreach (Element element in activeElements.Where(e => e != null))
		{
			ElementOccupationDTO occupation = results.ElementOccupations.FirstOrDefault(o => o.SimulationObjectId == element.SimulationObjectId);
			Occupy(element, occupation == null ? 0 : occupation.OccupiedVehicleId, occupation == null ? 0 : occupation.OccupiedBuildingId);
		}
	}

	/// <summary>
	/// Puts the unit in the vehicle or the building (by id, 0 for none) the other side has it in.
	/// </summary>
	private void Occupy(Element element, int vehicleId, int buildingId)
	{
		Element carrier = FindElement(vehicleId);
		Vehicle vehicle = carrier == null ? null : carrier.GetComponent<Vehicle>();
		if (element.OccupiedVehicle != vehicle)
		{
			if (element.OccupiedVehicle != null)
			{
				element.OccupiedVehicle.Disembark(element);
			}
			if (vehicle != null)
			{
				vehicle.Embark(element);
			}
		}
		Building building = buildings.FirstOrDefault(b => buildingId != 0 && b.id == buildingId);
		if (element.OccupiedBuilding != building)
		{
			if (building == null)
				element.UnoccupyBuilding();
			else
				element.OccupyBuilding(building);
		}
	}

	private void WithElement(int simulationObjectId, Action<Element> action)
	{
		Element element = FindElement(simulationObjectId);
		if (element != null)
		{
			action(element);
		}
	}

	private void WithReckoner(int simulationObjectId, Action<DeadReckoner> action)
	{
		WithElement(simulationObjectId, e => {
			DeadReckoner reckoner = e.GetComponent<DeadReckoner>();
			if (reckoner != null)
			{
				action(reckoner);
			}
		});
	}

	#endregion
}
