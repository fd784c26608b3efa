using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using UnityEngine;
using CombatMissionCommon;

/// <summary>
/// Saves a game as it is played, lists the saved games and replays, and reads one back to be
/// watched or resumed. In the menu it sits beside ReplayGUI; in a battle, beside BattleGlobals.
/// A game is a file in the Replays folder of the application's data: a header (see Save), then
/// each calculated turn's record with its length in front, the computer's progress along its
/// scripted waypoints agent by agent, and the waypoints each unit has still to reach.
/// </summary>
public class PlaybackManager : MonoBehaviour
{
	private const string FileMark = "Replay 1";

	/// <summary>
	/// The header of a saved game or replay.
	/// </summary>
	public class Replay
	{
		public int turnsRemaining;
		public bool hasAIPlayer;
		public string player1Name;
		public string player2Name;
		public DateTime when;
		/// <summary>
		/// The scenario's localized title.
		/// </summary>
		public string scenarioName;
		public string filename;

		public override string ToString()
		{
			return scenarioName + " (" + player1Name + " vs. " + player2Name + ", " + when + ", " + filename + ")";
		}
	}

	/// <summary>
	/// The saved progress of a scripted waypoint.
	/// </summary>
	public class ScriptedWaypointState
	{
		public float endTime;
		public bool hasBeenReached;
	}

	// The game read last, or the one being recorded.
	private Replay game;
	private int localForceIndex;
	private int scriptedPlan;
	private int turnCount;
	private TurnCalculatedMessage turns;
	private MemoryStream turnBytes = new MemoryStream();
	private Dictionary<int, List<ScriptedWaypointState>> waypointStates = new Dictionary<int, List<ScriptedWaypointState>>();
	private List<MultiOrdersMessage> orders = new List<MultiOrdersMessage>();

	private bool isInBattle;
	private bool isPlayingFile;

	public static string Folder
	{
		get { return Path.Combine(Application.persistentDataPath, "Replays"); }
	}

	/// <summary>
	/// Every readable game, the newest first.
	/// </summary>
	public IEnumerable<Replay> AvailableReplays
	{
		get
		{
			if (!Directory.Exists(Folder))
			{
				return new Replay[0];
			}
			return Directory.GetFiles(Folder, "*.replay").Select(f => Read(f, false, false)).Where(r => r != null).OrderByDescending(r => r.when).ToList();
		}
	}

	/// <summary>
	/// The length of what the slider spans: the whole replay being watched, or one turn of a
	/// resumed game.
	/// </summary>
	public float MaxTime
	{
		get { return Globals.Instance.IsResumingGame ? BattleGlobals.TurnLength : turnCount * BattleGlobals.TurnLength; }
	}

	/// <summary>
	/// The battle's manager is made before BattleGlobals, so a local game being watched or resumed
	/// gives the local player its side and the computer its plan before the players and agents are
	/// made.
	/// </summary>
	void Awake()
	{
		isPlayingFile = GetComponent<BattleGlobals>() != null && Globals.Instance.ConnectionType == ConnectionType.None && Globals.Instance.ReplayFilename != null && Read(Globals.Instance.ReplayFilename, false, false) != null;
		if (isPlayingFile)
		{
			foreach (Force force in ForceManager.Instance.Forces)
			{
				force.IsPreferredByLocalPlayer = force.ForceIndex == localForceIndex;
			}
			AgentBase.replayScriptedPlan = scriptedPlan;
		}
	}

	/// <summary>
	/// A local game is saved each time a calculated turn starts its playback (as BattleGUI tells
	/// the player), a resumed one into the file it came from; the turns read from it are not
	/// saved again.
	/// </summary>
	void Start()
	{
		BattleGlobals battle = BattleGlobals.Instance;
		isInBattle = battle != null && battle.PlaybackManager == this;
		if (isInBattle && Globals.Instance.ConnectionType == ConnectionType.None && (Globals.Instance.ReplayFilename == null || Globals.Instance.IsResumingGame && isPlayingFile))
		{
			if (Globals.Instance.ReplayFilename == null)
			{
				game = new Replay { when = DateTime.Now, filename = Path.Combine(Folder, DateTime.Now.ToString("yyyyMMdd-HHmmss-fff") + ".replay") };
			}
			battle.OnPhaseChanged += phase => {
				if (phase == BattleGlobals.Phase.Playback && battle.CurrentTurnRecord != turns)
				{
					Save(battle.CurrentTurnRecord);
				}
			};
		}
	}

	/// <summary>
	/// Once the units are set up, a file being watched or resumed is played.
	/// </summary>
	void Update()
	{
		if (isInBattle && isPlayingFile && BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup)
		{
			isPlayingFile = false;
			PlayFile();
		}
	}

	/// <summary>
	/// Feeds every recorded turn to the units at once. A replay is then watched from its start to
	/// its end; a resumed game plays its last turn, then goes on with the next orders, each unit
	/// on its way and the computer along its script as they were.
	/// </summary>
	private void PlayFile()
	{
		BattleGlobals battle = BattleGlobals.Instance;
		bool isResuming = Globals.Instance.IsResumingGame;
		// Reading the turns also sets the battle's clock to the end of the last one.
		if (Read(Globals.Instance.ReplayFilename, true, isResuming) == null)
		{
			Debug.LogError("Failed to read " + Globals.Instance.ReplayFilename);
			return;
		}
		battle.PlayTurnRecord(turns);
		if (isResuming)
		{
			battle.TurnNumber = turnCount;
			foreach (KeyValuePair<int, List<ScriptedWaypointState>> saved in waypointStates)
			{
				Element element = battle.FindElement(saved.Key);
				AgentBase agent = element == null ? null : element.GetComponent<AgentBase>();
				if (agent != null)
				{
					// As AgentBase.Load: waypoints dropped since the save go from the front.
					while (agent.scriptedWaypoints.Count > saved.Value.Count)
					{
						agent.scriptedWaypoints.RemoveAt(0);
					}
					for (int i = 0; i < agent.scriptedWaypoints.Count; i++)
					{
						agent.scriptedWaypoints[i].Load(saved.Value[i]);
					}
				}
			}
			foreach (MultiOrdersMessage saved in orders)
			{
				battle.ApplyWaypoints(saved);
			}
		}
		battle.BeginPlayback();
	}

	/// <summary>
	/// Writes the whole file again with the turn added. Header: mark, scene name, start time,
	/// local and opposing player names, whether one is the computer, turns remaining, the local
	/// player's force index (byte), the computer's scripted plan, the number of turns.
	/// </summary>
	private void Save(TurnCalculatedMessage turn)
	{
		BattleGlobals battle = BattleGlobals.Instance;
		MemoryStream record = new MemoryStream();
		turn.Write(new BinaryWriter(record));
		BinaryWriter turnWriter = new BinaryWriter(turnBytes);
		turnWriter.Write((int)record.Length);
		turnWriter.Write(record.ToArray());
		turnCount++;

		// AgentBase.Save writes nothing for the player's own agents, so only the computer's go in.
		List<AgentBase> agents = battle.ActiveElements.Where(e => e != null).Select(e => e.GetComponent<AgentBase>()).Where(a => a != null && a.Element != null && battle.GetPlayer(a.Element.playerId).IsAI).ToList();
		Directory.CreateDirectory(Folder);
		using (BinaryWriter writer = new BinaryWriter(File.Create(game.filename)))
		{
			writer.Write(FileMark);
			writer.Write(Application.loadedLevelName);
			writer.Write(game.when.ToBinary());
			writer.Write(battle.LocalPlayer.Nickname);
			writer.Write(battle.OpponentPlayer.Nickname);
			writer.Write(battle.Players.Any(p => p.IsAI));
			writer.Write(battle.turnsRemaining);
			writer.Write((byte)battle.LocalPlayer.Force.ForceIndex);
			writer.Write(AgentBase.currentScriptedPlan);
			writer.Write(turnCount);
			writer.Write(turnBytes.ToArray());
			writer.Write(agents.Count);
			foreach (AgentBase agent in agents)
			{
				writer.Write(agent.Element.SimulationObjectId);
				agent.Save(writer);
			}
			List<Element> moving = battle.ActiveElements.Where(e => e != null && e.NumberOfWaypoints > 0).ToList();
			writer.Write(moving.Count);
			foreach (Element element in moving)
			{
				battle.WaypointsMessage(element).Write(writer);
			}
		}
	}

	/// <summary>
	/// Returns the path of a decompressed copy of the file, kept with the other replays; a file
	/// that is not compressed is read as it is.
	/// </summary>
	public string DecompressReplay(string path)
	{
		string copy = Path.Combine(Folder, Path.ChangeExtension(Path.GetFileNameWithoutExtension(path), ".replay"));
		try
		{
			using (GZipStream zip = new GZipStream(File.OpenRead(path), CompressionMode.Decompress))
			using (MemoryStream data = new MemoryStream())
			{
				zip.CopyTo(data);
				Directory.CreateDirectory(Folder);
				File.WriteAllBytes(copy, data.ToArray());
			}
			return copy;
		}
		catch (InvalidDataException)
		{
			return path;
		}
	}

	/// <summary>
	/// Returns null when the file cannot be read: not a game, cut short, or with more after its
	/// end. Without readTurns the turns are only stepped over, so the menu reads files without a
	/// battle; with it they are read into one record, which needs the battle (the results set its
	/// clock). A resumed game also keeps the turns as written, to write them again with the next.
	/// </summary>
	public Replay Read(string filename, bool readTurns, bool isResuming)
	{
		try
		{
			using (BinaryReader reader = new BinaryReader(File.OpenRead(filename)))
			{
				if (reader.ReadString() != FileMark)
				{
					return null;
				}
				Replay replay = new Replay { filename = filename };
				replay.scenarioName = ScenarioManager.GetScenarioTitle(reader.ReadString());
				replay.when = DateTime.FromBinary(reader.ReadInt64());
				replay.player1Name = reader.ReadString();
				replay.player2Name = reader.ReadString();
				replay.hasAIPlayer = reader.ReadBoolean();
				replay.turnsRemaining = reader.ReadInt32();
				localForceIndex = reader.ReadByte();
				scriptedPlan = reader.ReadInt32();
				turnCount = reader.ReadInt32();
				turns = new TurnCalculatedMessage();
				turnBytes = new MemoryStream();
				for (int i = 0; i < turnCount; i++)
				{
					int length = reader.ReadInt32();
					byte[] turn = reader.ReadBytes(length);
					if (turn.Length != length)
					{
						return null;
					}
					if (readTurns)
					{
						// Each record read appends to the one message.
						using (MemoryStream stream = new MemoryStream(turn))
						{
							turns.Read(new BinaryReader(stream));
							if (stream.Position != length)
							{
								return null;
							}
						}
					}
					if (isResuming)
					{
						BinaryWriter turnWriter = new BinaryWriter(turnBytes);
						turnWriter.Write(length);
						turnWriter.Write(turn);
					}
				}
				waypointStates.Clear();
				int agentCount = reader.ReadInt32();
				for (int i = 0; i < agentCount; i++)
				{
					int id = reader.ReadInt32();
					List<ScriptedWaypointState> states = new List<ScriptedWaypointState>();
					for (int count = reader.ReadUInt16(); states.Count < count; )
					{
						states.Add(new ScriptedWaypointState { endTime = reader.ReadSingle(), hasBeenReached = reader.ReadBoolean() });
					}
					waypointStates[id] = states;
				}
				orders.Clear();
				for (int count = reader.ReadInt32(); orders.Count < count; )
				{
					MultiOrdersMessage saved = new MultiOrdersMessage();
					saved.Read(reader);
					orders.Add(saved);
				}
				if (reader.BaseStream.Position != reader.BaseStream.Length)
				{
					return null;
				}
				game = replay;
				return replay;
			}
		}
		catch (Exception e)
		{
			Debug.LogWarning("Cannot read " + filename + ": " + e.Message);
			return null;
		}
	}

	/// <summary>
	/// Makes a compressed copy beside the file (its name and .gz), the form a replay is sent in;
	/// DecompressReplay reads it back.
	/// </summary>
	public void ShareReplay(string filename)
	{
		using (FileStream input = File.OpenRead(filename))
		using (GZipStream zip = new GZipStream(File.Create(filename + ".gz"), CompressionMode.Compress))
		{
			input.CopyTo(zip);
		}
		Debug.Log("Replay ready to share: " + filename + ".gz");
	}
}
