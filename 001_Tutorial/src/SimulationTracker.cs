using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

/// <summary>
/// Tracks [velocity, position, suppression, waypoint, behavior, isKnown, turret] on a per-time 
/// basis.  Tracked snapshots become part of a BattleReplay, and thus indirectly, a CmGame.
/// </summary>
public class SimulationTracker {

	/// <summary>
	/// At 20 frames per second, one frame is 0.05 s and one 60-second turn is 1200 frames, which
	/// makes the per-frame offset 1/1200.
	/// </summary>
	private const int SimulationFramesPerSecond = 20;
	private const int SimulationFramesPerTurn = SimulationFramesPerSecond * 60;
	private const float TimePerSimulationFrame = 1f / SimulationFramesPerSecond;
	private const float offsetPerSimulationFrame = 1f / SimulationFramesPerTurn; // for when we offset it such that each FrameSnapshot for a given element tracker in
	// a given change happens at unique time in the list of FrameSnapshot's for a given turn.
	
	private OrientableItem orientableItem;
	private Element element;
	
	/// <summary>
	/// states as of the starting-of the current given turn.
	/// each change happens at unique time in the list of FrameSnapshot's for a given turn.
	/// </summary>
	private List<PositionSnapshot> positionSnapshots = new List<PositionSnapshot>();
	private List<BehaviorStateSnapshot> behaviorStateSnapshots = new List<BehaviorStateSnapshot>();
	private List<WaypointSnapshot> waypointSnapshots = new List<WaypointSnapshot>();
	private Dictionary<int, List<VisibilitySnapshot>> visibilitySnapshots = new Dictionary<int, List<VisibilitySnapshot>>(new IntEqualityComparer());

	/// <summary>
	/// Should only be instantiated if element has turret angle.
	/// </summary>
	private List<TurretAngleSnapshot> turretAngleSnapshots = new List<TurretAngleSnapshot>();
	private Vehicle vehicle;
	private float playbackTime;
	
	private int previousPositionLowIndex;
	private int previousTurretAngleLowIndex;
	private int previousBehaviorStateIndex;
	private int previousVisibilityIndex;
	private static bool hasLoggedEmptyError;
	
	public SimulationTracker (OrientableItem orientableItem, Element element) {
		this.orientableItem = orientableItem;
		this.element = element;
		this.vehicle = element.GetComponent<Vehicle>();
	}

	/// <summary>
	/// Setting a time earlier than the current one clears the cached scan indices, because the
	/// lookups only scan forward from them.
	/// </summary>
	public float PlaybackTime {
		get {
			return playbackTime;
		}
		set {
			if (value < playbackTime) {
				ResetCachedPlaybackCalcs();
			}
			playbackTime = value;
		}
	}

	private void ResetCachedPlaybackCalcs() {
		// should be called when ff to a new spot in the battle.
		previousPositionLowIndex = previousTurretAngleLowIndex = previousBehaviorStateIndex = previousVisibilityIndex = 0;
	}
	
	/// <summary>
	/// A faster way of transferring 
	/// data that simple by-value copy.
	/// * does not preserve EnableLogging. Call manually.
	/// </summary>
	public void TransferDataTo(SimulationTracker target) {
		// The lists are handed over, not copied, and this tracker's references are nulled. After
		// this call, methods that read these lists without a null check will throw.
		target.positionSnapshots = positionSnapshots;
		target.behaviorStateSnapshots = behaviorStateSnapshots;
		target.waypointSnapshots = waypointSnapshots;
		target.visibilitySnapshots = visibilitySnapshots;
		target.turretAngleSnapshots = turretAngleSnapshots;
		
		positionSnapshots = null;
		behaviorStateSnapshots = null;
		waypointSnapshots = null;
		visibilitySnapshots = null;
		turretAngleSnapshots = null;
	}
	
	/// <summary>
	/// Passes every snapshot list to BattleGlobals, then resets the cached indices so the next
	/// lookups scan from the start.
	/// </summary>
	public void RecordSnapshots () {
		BattleGlobals.Instance.RecordSnapshots(element, positionSnapshots);
		BattleGlobals.Instance.RecordSnapshots(element, behaviorStateSnapshots);
		foreach (int playerId in visibilitySnapshots.Keys) {
			BattleGlobals.Instance.RecordSnapshots(element, visibilitySnapshots[playerId]);
		}
		BattleGlobals.Instance.RecordSnapshots(element, turretAngleSnapshots);
		
		ResetCachedPlaybackCalcs(); 
	}
	
	/// <summary>
	/// begin fresh-recording.
	/// </summary>
	public void Clear() {
		positionSnapshots.Clear();
		behaviorStateSnapshots.Clear();
		waypointSnapshots.Clear();
		visibilitySnapshots.Clear();
		turretAngleSnapshots.Clear();
	}

	public bool EnableLogging {
		get;
		set;
	}
	
	public bool HasData {
		get {
			return positionSnapshots.Count > 0 || behaviorStateSnapshots.Count > 0 || waypointSnapshots.Count > 0 || turretAngleSnapshots.Count > 0 || visibilitySnapshots.Count > 0; 
		}
	}
	
	private bool IsPositionDifferent (PositionSnapshot from)
	{
		// checks if current simulation element position/facing is different from given previous point
		if (orientableItem != null) {
			// Only x and z are compared, so a change in height alone adds no snapshot. Position
			// uses a 0.01 tolerance and facing 0.0001.
			return (Mathf.Abs(element.xform.position.x - from.position.x) > 0.01f 
					|| Mathf.Abs(element.xform.position.z - from.position.z) > 0.01f
					|| Mathf.Abs(orientableItem.facing.x - from.facing.x) > 0.0001f
					|| Mathf.Abs(orientableItem.facing.y - from.facing.y) > 0.0001f
					|| Mathf.Abs(orientableItem.facing.z - from.facing.z) > 0.0001f);
		}
		else {
			return (Mathf.Abs(element.xform.position.x - from.position.x) > 0.01f 
					|| Mathf.Abs(element.xform.position.z - from.position.z) > 0.01f);			
		}
	}
	
	public void RecordSimulationSnapshot () {
		// record position snapshot
		if (positionSnapshots.Count == 0 || IsPositionDifferent(positionSnapshots[positionSnapshots.Count - 1])) {

			PositionSnapshot ps = new PositionSnapshot();
			ps.SimulationObjectId = element.SimulationObjectId;
			ps.position = element.xform.position;
			ps.time = BattleGlobals.Instance.SimulationTimeTotal;

			if (orientableItem != null) {
				ps.facing = orientableItem.Facing;
			}
			
			positionSnapshots.Add(ps);
		}
		
		// record turret angle snapshot
		if (vehicle != null) {
			if (turretAngleSnapshots.Count == 0
				|| Mathf.Abs(turretAngleSnapshots[turretAngleSnapshots.Count - 1].angle - vehicle.TurretAngle) > 0.001f) {  
				
				TurretAngleSnapshot tas = new TurretAngleSnapshot();
				tas.SimulationObjectId = (ushort)element.simulationObjectId;
				tas.angle = vehicle.TurretAngle;
				tas.time = BattleGlobals.Instance.SimulationTimeTotal;
	
				turretAngleSnapshots.Add(tas);
			}
		}

		// record behavior state snapshot
		// I believe I need to continue to use this check since multiple behavior state snapshots 
		// can occur at the same time. Whereas, I think the abovementioned simulation
		// snapshots are only recorded when changes are made.
		if (behaviorStateSnapshots.Count == 0
			|| behaviorStateSnapshots[behaviorStateSnapshots.Count - 1].state != element.BehaviorState
			|| behaviorStateSnapshots[behaviorStateSnapshots.Count - 1].suppression != element.Suppression
			|| behaviorStateSnapshots[behaviorStateSnapshots.Count - 1].isBroken != element.IsBroken) {
	
			BehaviorStateSnapshot bss = new BehaviorStateSnapshot();
			bss.SimulationObjectId = element.simulationObjectId;
			bss.state = element.BehaviorState;
			bss.suppression = element.Suppression;
			bss.time = BattleGlobals.Instance.SimulationTimeTotal;
			bss.isBroken = element.IsBroken;
				
			
			behaviorStateSnapshots.Add (bss);
		}

		// record waypoint snapshot
		if (waypointSnapshots.Count == 0 || waypointSnapshots[waypointSnapshots.Count - 1].currentWaypointIndex != element.CurrentWaypointIndex) {
			
			WaypointSnapshot ss = new WaypointSnapshot();
			ss.currentWaypointIndex = element.CurrentWaypointIndex;
			ss.time = BattleGlobals.Instance.SimulationTimeTotal;

			waypointSnapshots.Add(ss);
		}
		
		// record visibility snapshot
		foreach (CmPlayer player in BattleGlobals.Instance.Players) {
			List<VisibilitySnapshot> subSnapshots = null;
			if (visibilitySnapshots.ContainsKey(player.Id)) {
				subSnapshots = visibilitySnapshots[player.Id];
			} else {
				subSnapshots = new List<VisibilitySnapshot>();
				visibilitySnapshots[player.Id] = subSnapshots;
			}
			
			bool isVisible = element.IsKnownToPlayer(player);
			
			if (subSnapshots.Count == 0 || subSnapshots[subSnapshots.Count - 1].isVisible != isVisible) {
				
				VisibilitySnapshot vs = new VisibilitySnapshot();
				vs.PlayerId = player.Id;
				vs.isVisible = isVisible;
				vs.time = BattleGlobals.Instance.SimulationTimeTotal;

				subSnapshots.Add(vs);
			}
		}
	}
	
	/// <summary>
	/// Typically subsequent calls of this method would have higher times
	/// than those that preceded it.
	/// </summary>
	public void AddPositionSnapshot(PositionSnapshot snap) {
		positionSnapshots.Add(snap);
	}
	
	public void AddPositionSnapshots(IEnumerable<PositionSnapshot> snaps) {
		positionSnapshots.AddRange(snaps);
	}
	
	public void AddVisibilitySnapshots(IEnumerable<VisibilitySnapshot> snaps) {
		foreach (VisibilitySnapshot snap in snaps) {
			AddVisibilitySnapshot(snap);
		}
	}
	
	public void AddVisibilitySnapshot(VisibilitySnapshot snap) {
		List<VisibilitySnapshot> subSnapshots = null;
		if (visibilitySnapshots.ContainsKey(snap.PlayerId)) {
			subSnapshots = visibilitySnapshots[snap.PlayerId];
		} else {
			subSnapshots = new List<VisibilitySnapshot>();
			visibilitySnapshots[snap.PlayerId] = subSnapshots;
		}
		
		subSnapshots.Add(snap);
	}
	
	public void AddBehaviorStateSnapshot(BehaviorStateSnapshot snap) {
		behaviorStateSnapshots.Add(snap);
	}
	
	public void AddBehaviorStateSnapshots(IEnumerable<BehaviorStateSnapshot> snaps) {
		behaviorStateSnapshots.AddRange(snaps);
	}
	
	public void AddTurretAngleSnapshot(TurretAngleSnapshot snap) {
		turretAngleSnapshots.Add(snap);
	}
	
	public void AddTurretAngleSnapshots(IEnumerable<TurretAngleSnapshot> snaps) {
		turretAngleSnapshots.AddRange(snaps);
	}
	
	/// <summary>
	/// Layout: position, turret and behaviour blocks, each an int32 count followed by records. Then
	/// a byte count of players, and for each a byte id, an int32 count and (time, isVisible) pairs.
	/// Read must keep the same order.
	/// </summary>
	public void Write(BinaryWriter writer) {

		if (positionSnapshots == null) {
			// tally of time-measurement
			writer.Write(0);
		} else {
			writer.Write(positionSnapshots.Count);
			foreach (PositionSnapshot snap in positionSnapshots) {
				writer.Write(snap.position.x);
				writer.Write(snap.position.y);
				writer.Write(snap.position.z);
				
				// store facing
				writer.Write(snap.facing.x);
				writer.Write(snap.facing.y);
				writer.Write(snap.facing.z);
				
				writer.Write(snap.time);
			}
		}
		
		if (turretAngleSnapshots == null) {
			writer.Write(0);
		} else {
			writer.Write(turretAngleSnapshots.Count);
			foreach (TurretAngleSnapshot snap in turretAngleSnapshots) {
				writer.Write(snap.angle);
				writer.Write(snap.time);
			}
		}
		
		if (behaviorStateSnapshots == null) {
			writer.Write(0);
		} else {
			writer.Write(behaviorStateSnapshots.Count);
			
			foreach (BehaviorStateSnapshot snap in behaviorStateSnapshots) {
				writer.Write(snap.isBroken);
				writer.Write((byte)snap.state);		
				writer.Write(snap.suppression);
				writer.Write(snap.time);
			}
		}

		// Player ids and the number of players are written as single bytes, so only values from 0
		// to 255 round-trip.
		writer.Write((byte)(visibilitySnapshots == null ? 0 : visibilitySnapshots.Count));
		if (visibilitySnapshots != null)
		foreach (KeyValuePair<int, List<VisibilitySnapshot>> entry in visibilitySnapshots) {
			writer.Write((byte)entry.Key);
			
			if (entry.Value == null || entry.Value.Count == 0) {
				writer.Write(0);
				continue; // for clarity
			} else {				
				writer.Write(entry.Value.Count);
				foreach (VisibilitySnapshot snap in entry.Value ) {
				
					writer.Write(snap.time);
					writer.Write(snap.isVisible); // otherwise Invnisble
				} // for each visibility snapshot
			}
		} // for each visibility snapshot collection 
	} // end method write

	/// <summary>
	/// Appends to the existing lists, so a tracker that already holds data should be cleared before
	/// reading.
	/// </summary>
	public void Read(BinaryReader reader) {
		
		// Read Position snapshots:
		int positionCount = reader.ReadInt32();
		for (int i = 0; i < positionCount; i++) {
			PositionSnapshot snap = new PositionSnapshot();
			snap.position = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());			
			snap.facing = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			snap.time = reader.ReadSingle();
			
			positionSnapshots.Add(snap);
		}
		
		// Read Turret Angle snapshots:
		int turretAngleCount = reader.ReadInt32();
		for (int i = 0; i < turretAngleCount; i++) {
			TurretAngleSnapshot snap = new TurretAngleSnapshot();
			snap.angle = reader.ReadSingle();
			snap.time = reader.ReadSingle();
			
			turretAngleSnapshots.Add(snap);
		}
		
		// Read Behavior State Snapshot:
		int behaviorStateCount = reader.ReadInt32();
		for (int i = 0; i < behaviorStateCount; i++) {
			BehaviorStateSnapshot snap = new BehaviorStateSnapshot();
			snap.isBroken = reader.ReadBoolean();
			snap.state = (BehaviorStateSnapshot.BehaviorState) reader.ReadByte();		
			snap.suppression = reader.ReadSingle();
			snap.time = reader.ReadSingle();
			
			behaviorStateSnapshots.Add(snap);
		}

		// Read Visibility snapshot:
		int visibilityCount = reader.ReadByte();
		for (int i = 0; i < visibilityCount; i++) {
			int playerId = reader.ReadByte();
			
			List<VisibilitySnapshot> subVisibilitySnapshots = null;
			if (visibilitySnapshots.ContainsKey(playerId)) {
				subVisibilitySnapshots = visibilitySnapshots[playerId];
			} else {
				subVisibilitySnapshots = new List<VisibilitySnapshot>();
				visibilitySnapshots[playerId] = subVisibilitySnapshots;
			}
			
			int subVisibilityCount = reader.ReadInt32();
			for (int j = 0; j < subVisibilityCount; j++) {
				VisibilitySnapshot snap = new VisibilitySnapshot();
				snap.PlayerId = playerId;
				snap.time = reader.ReadSingle();
				snap.isVisible = reader.ReadBoolean();
				
				subVisibilitySnapshots.Add(snap);	
			}
		}
		
	}

	/// <summary>
	/// Returns the latest behaviour snapshot at or before playbackTime, or null if none exists yet.
	/// The scan resumes from the cached index.
	/// </summary>
	public BehaviorStateSnapshot GetStateSnapshot() {
		BehaviorStateSnapshot state = null;
		for (int i = previousBehaviorStateIndex; i < behaviorStateSnapshots.Count; i++) {
			if (behaviorStateSnapshots[i].time > playbackTime) {
				break;
			}
			
			state = behaviorStateSnapshots[i];
			previousBehaviorStateIndex = i;
		}
		return state;
	}
	
	/// <summary>
	/// Whether the local player knows of this element as of the playback time.
	/// Always true when watching a replay that is not a resumed game.
	/// </summary>
	public bool IsKnown() {
		// A replay that is not a resumed game shows every element. Otherwise an element with no
		// snapshot at or before playbackTime counts as unknown.
		if (Globals.Instance.ReplayFilename != null && !Globals.Instance.IsResumingGame) {
			return true;
		}
		
		bool retVal = false;
		if (visibilitySnapshots.ContainsKey(BattleGlobals.Instance.LocalPlayer.Id)) {
			List<VisibilitySnapshot> stateSnapshots = visibilitySnapshots[BattleGlobals.Instance.LocalPlayer.Id];
			for (int i = previousVisibilityIndex; i < stateSnapshots.Count; i++) {
				if (stateSnapshots[i].time > playbackTime) {
					break;
				}
				
				retVal = stateSnapshots[i].isVisible;
				previousVisibilityIndex = i;
			}
		}
		
		return retVal;
	}
	
	public int GetCurrentWaypointIndexSnapshot() {
		if (Globals.Instance.ReplayFilename != null) {
			return -1; // not supported for replays
		}
		
		int retVal = -1;
		// Always scans from the start, and returns -1 before the first waypoint snapshot.
		for (int i = 0; i < waypointSnapshots.Count; i++) {
			if (waypointSnapshots[i].time > playbackTime) {
				break;
			}
			retVal = waypointSnapshots[i].currentWaypointIndex;
		}
		return retVal;
	}
	
	/// <summary>
	/// Complete Turn angle of Vehicle as of playback time.
	/// </summary>
	public float GetTurretAngle() {
		float turretAngle = 0;
		
		if (turretAngleSnapshots != null && turretAngleSnapshots.Count > 0) {
			
			if (turretAngleSnapshots.Count == 1) {
				TurretAngleSnapshot rs = turretAngleSnapshots[0];
				turretAngle = rs.angle; // NOTE: this is a TOTAL turret angle
			} else {

				int lowSnapIndex = 0;
				
				// iterate over the list, starting from the cached low index found last time.
				for (int k = previousTurretAngleLowIndex; k < turretAngleSnapshots.Count; k++) {
					TurretAngleSnapshot rs = turretAngleSnapshots[k];
					
					if (rs.time <= playbackTime) {
						lowSnapIndex = previousTurretAngleLowIndex = k;
					} else {
						// we're at first value beyond, so the previous value is the one we sought.
						break;
					}
				}
				
                // If we're at the end of the record and we can't interpolate to a next one, just use the last one:
				if (lowSnapIndex == turretAngleSnapshots.Count - 1) {
					turretAngle = turretAngleSnapshots[lowSnapIndex].angle;
				} else {
					// The angle is interpolated linearly between the two snapshots around
					// playbackTime. For example, 10 at t=1 and 30 at t=2 give 20 at t=1.5.
					float deltaTime = (turretAngleSnapshots[lowSnapIndex + 1].time - turretAngleSnapshots[lowSnapIndex].time);
					float proportion = (playbackTime - turretAngleSnapshots[lowSnapIndex].time) / deltaTime;
					float lowAngle = turretAngleSnapshots[lowSnapIndex].angle;
					float highAngle = turretAngleSnapshots[lowSnapIndex + 1].angle;
					turretAngle = Mathf.Lerp(lowAngle, highAngle, proportion);
				}
			}
		}
		
		return turretAngle;
	}
	
	/// <summary>
	/// Used whenever changes to Element position or orientation are required. For example
	/// unit movement, initial placement of existing elements during playback.
	/// </summary>
	public void GetPositionSnapshot(out float posX, out float posY, out float posZ, out float facingX, out float facingY, out float facingZ) {

		if (positionSnapshots.Count == 1) {
			PositionSnapshot snapshot = positionSnapshots[0];
			posX = snapshot.position.x;
			posY = snapshot.position.y;
			posZ = snapshot.position.z;
			facingX = snapshot.facing.x;
			facingY = snapshot.facing.y;
			facingZ = snapshot.facing.z;
		} else if (positionSnapshots.Count == 0) {
			if (!hasLoggedEmptyError) {
				Debug.LogError("Empty position snapshots for [" + element.gameObject.name + "] at playbackTime = " + playbackTime);
				hasLoggedEmptyError = true;
			}
			
			// With no snapshots the element goes to the origin facing +z, and only the first such
			// case in the process is logged.
			posX = 0;
			posY = 0;
			posZ = 0;
			facingX = 0;
			facingY = 0;
			facingZ = 1;
		} else {
		
			int lowSnapIndex = 0;
			
			// iterate over the list, starting from the cached low index found last time.
			for (int k = previousPositionLowIndex; k < positionSnapshots.Count; k++) {
				PositionSnapshot positionSnapshot = positionSnapshots[k];
				if (positionSnapshot.time <= playbackTime) {
					lowSnapIndex = previousPositionLowIndex = k;
				} else {
					// we're at first value beyond, so the previous value is the one we sought.
					break;
				}
			}
			
			// Interpolation is skipped when the camera is far from the snapshot on both x and z:
			// 50 units for infantry, 400 for vehicles. In that case the element snaps to the
			// earlier snapshot.
			PositionSnapshot snapshot = positionSnapshots[lowSnapIndex];
			float camDistanceX = Camera.main.transform.position.x - snapshot.position.x;
			if (camDistanceX < 0) {
				camDistanceX = -camDistanceX;
			}
			float camDistanceZ = Camera.main.transform.position.z - snapshot.position.z;
			if (camDistanceZ < 0) {
				camDistanceZ = -camDistanceZ;
			}
			float camDistanceLinearTolerance = (vehicle == null) ? 50 : 400;
			bool useInterpolation = (camDistanceX < camDistanceLinearTolerance || camDistanceZ < camDistanceLinearTolerance);

			// interpolate position based on time
			if (!useInterpolation || lowSnapIndex == positionSnapshots.Count - 1) {
				posX = snapshot.position.x;
				posY = snapshot.position.y;
				posZ = snapshot.position.z;
				facingX = snapshot.facing.x;
				facingY = snapshot.facing.y;
				facingZ = snapshot.facing.z;
			} else {
				PositionSnapshot nextSnapshot = positionSnapshots[lowSnapIndex + 1];
				float proportion = (playbackTime - snapshot.time) / (nextSnapshot.time - snapshot.time);
				
				Vector3 snapshotPos = snapshot.position;
				Vector3 nextSnapshotPos = nextSnapshot.position;
				Vector3 snapshotFacing = snapshot.facing;
				Vector3 nextSnapshotFacing = nextSnapshot.facing;
				
				posX = Mathf.Lerp(snapshotPos.x, nextSnapshotPos.x, proportion);
				posY = Mathf.Lerp(snapshotPos.y, nextSnapshotPos.y, proportion);
				posZ = Mathf.Lerp(snapshotPos.z, nextSnapshotPos.z, proportion);
				facingX = Mathf.Lerp(snapshotFacing.x, nextSnapshotFacing.x, proportion);
				facingY = Mathf.Lerp(snapshotFacing.y, nextSnapshotFacing.y, proportion);
				facingZ = Mathf.Lerp(snapshotFacing.z, nextSnapshotFacing.z, proportion);
			}
		}
	}
}
