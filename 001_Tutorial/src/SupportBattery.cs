/*
 * Runs an off-map artillery battery as a timed state machine. Call sets a target and starts
 * Calling, and SimulationEarlyUpdate counts down activityTimeRemaining by the simulation frame
 * time, then moves through Preparing, Spotting, SpottingFinished and Firing and back to Idle. At
 * each step it changes the Weapon's reload, aim time, spread and safety. Radio messages are played
 * after a coroutine delay in realtime mode; otherwise they are stored as timed RadioSnapshots,
 * handed to BattleGlobals when the simulation ends and replayed by Update in the Playback phase.
 * During playback the position is read from the element's SimulationTracker, which records one
 * snapshot per simulation late update.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class SupportBattery : MonoBehaviour, ISimulationObject, ISimulator {

  /// <summary>
  /// SimulationEarlyUpdate advances through these states in declaration order from Calling to
  /// Firing and then returns to Idle; while Idle the countdown is skipped.
  /// </summary>
  public enum SupportActivity { Idle, Calling, Preparing, Spotting, SpottingFinished, Firing }

  public Transform xform;

  /// <summary>
  /// Durations in seconds of simulation time: prepTime is used for Preparing, callTime for Calling
  /// and fireForEffectTime for Firing, while Spotting uses a fixed 44 and SpottingFinished a fixed
  /// 5.
  /// </summary>
  public float prepTime = 12f;
  public float callTime = 15f;
  public float fireForEffectTime = 45f;

  private SupportActivity currentActivity;
  private Weapon weapon;
  /// <summary>
  /// Timed messages for playback: AnnounceRadio adds them outside realtime and AddRadioSnapshots
  /// appends received ones; old ones are pruned when a simulation starts and all are cleared when
  /// the orders phase completes.
  /// </summary>
  private List<RadioSnapshot> radioSnapshots = new List<RadioSnapshot>();
  private bool isPositioned;
  private float activityTimeRemaining;
  /// <summary>
  /// Last target passed to Call; Call compares the new target against it in 2D to ignore a repeated
  /// order.
  /// </summary>
  private Vector3 targetPos;
  /// <summary>
  /// Playback times already handled by the position branch and the radio branch of Update, so each
  /// branch does its work only when the playback clock has moved.
  /// </summary>
  private float previousPlaybackPositionTime;
  private float previousPlaybackTime;
  private Element element;
  /// <summary>
  /// Reusable buffers filled by GetPositionSnapshot; only the position is applied to the transform.
  /// </summary>
  private Vector3 playbackPos, playbackFacing;

  #region MonoBehaviour

  // Use this for initialization
  void Awake() {
    xform = transform;
  }

  // Use this for initialization
  void Start() {
    // Gives the element a fresh tracker and makes this component its simulation object, so the
    // battle loop calls the ISimulationObject methods below.
    element = GetComponent<Element>();
    element.Tracker = new SimulationTracker(null, element);
    element.SimulationObject = this;
    this.weapon = GetComponent<Weapon>();
    if (BattleGlobals.Instance != null) {
      BattleGlobals.Instance.RegisterSimulationObject(GetComponent<Element>());
    }
    // The weapon starts with its safety on; SimulationEarlyUpdate first takes it off on entering
    // Spotting.
    this.weapon.IsSafetyOn = true;
  }

  public SimulationTracker Tracker {
    get { return this.Element.Tracker; }
  }

  public Element Element {
    get { return this.element; }
  }

  /// <summary>
  /// The battery never moves, so it reports zero speed, and the targeting and facing members do
  /// nothing.
  /// </summary>
  public float MaxPossibleSpeed { get { return 0f; } }

  public void SetTarget(GameObject target) {
    // Do nothing
  }

  public void ClearTarget() {
    // Do nothing
  }

  public Vector3 FaceDirection {
    get { return Vector3.zero; }
    set { }
  }

  public SupportActivity CurrentActivity {
    get { return this.currentActivity; }
  }

  public void HandlePlaced() {
  }

  // Update is called once per frame
  void Update() {
    // Set playback position
    if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Calculation &&
        BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Realtime) {
      // Outside the calculation and realtime phases, the tracker's time follows the global
      // playback clock.
      this.element.Tracker.PlaybackTime = BattleGlobals.Instance.PlaybackTimeTotal;
    }

    if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback &&
        BattleGlobals.Instance.PlaybackTimeTotal != this.previousPlaybackPositionTime &&
        this.element.Tracker.HasData) {
      // Reads the recorded position for the current playback time and moves the battery there.
      this.element.Tracker.GetPositionSnapshot(
          out playbackPos.x, out playbackPos.y, out playbackPos.z,
          out playbackFacing.x, out playbackFacing.y, out playbackFacing.z);
      this.xform.position = playbackPos;
      this.previousPlaybackPositionTime = BattleGlobals.Instance.PlaybackTimeTotal;
    }

    // Play back any radio messages
    if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback &&
        BattleGlobals.Instance.PlaybackTimeTotal != this.previousPlaybackTime &&
        this.weapon.OwningElement.playerId == BattleGlobals.Instance.LocalPlayer.Id) {
      // Reaching this line requires the battery to belong to the local player, so other players'
      // radio traffic is never played here.
      this.previousPlaybackTime = BattleGlobals.Instance.PlaybackTimeTotal;
      if (this.radioSnapshots != null && this.radioSnapshots.Count > 0) {
        float time = BattleGlobals.Instance.PlaybackTimeTotal;
        for (int i = 0; i < this.radioSnapshots.Count; i++) {
          // A snapshot at or before the playback time plays once and is then flagged; a later
          // snapshot has its flag reset, so moving playback back replays it. Example: a message at
          // 10 s plays when playback reaches 12 s, and rewinding to 8 s clears its flag.
          if (this.radioSnapshots[i].Time <= time && !this.radioSnapshots[i].HasPlayed) {
            BattleGlobals.Instance.PlayRadioMessage(this.radioSnapshots[i].Message);
            this.radioSnapshots[i].HasPlayed = true;
          } else if (this.radioSnapshots[i].Time > time) {
            this.radioSnapshots[i].HasPlayed = false;
          }
        }
      }
    }
  }

  public void HandleSimulationStarting() {
    // Clears the tracker's data, then drops radio snapshots timed before the current simulation
    // time while keeping those scheduled later.
    this.element.Tracker.Clear();
    PruneRadioSnapshots();
  }

  private void PruneRadioSnapshots() {
    // Matches are collected first and removed afterwards, because removing from a List while
    // enumerating it with foreach throws.
    List<RadioSnapshot> toRemove = new List<RadioSnapshot>();
    foreach (var item in this.radioSnapshots) {
      if (item.Time < BattleGlobals.Instance.SimulationTimeTotal) {
        toRemove.Add(item);
      }
    }
    foreach (var rad in toRemove) {
      this.radioSnapshots.Remove(rad);
    }
  }

  public void HandleOrdersPhaseComplete() {
    this.radioSnapshots.Clear();
  }

  /// <summary>
  /// Waits the given number of seconds, then plays the message.
  /// </summary>
  private IEnumerator PlayDelayedRadioMessage(float delay, RadioSnapshot.RadioMessage msg) {
    yield return new WaitForSeconds(delay);
    BattleGlobals.Instance.PlayRadioMessage(msg);
  }

  private void AnnounceRadio(float simulationTime, float delay, RadioSnapshot.RadioMessage msg) {
    // In realtime the delay is counted from now. Example: simulationTime 100, current time 102 and
    // delay 4 give a 2-second wait. Only the local player's battery plays it.
    if (Globals.Instance.IsRealtime) {
      if (element.playerId == BattleGlobals.Instance.LocalPlayer.Id) {
        StartCoroutine(PlayDelayedRadioMessage(simulationTime - BattleGlobals.Instance.SimulationTimeTotal + delay, msg));
      }
    } else {
      // Outside realtime the message is stored at the absolute time simulationTime + delay for
      // later playback.
      this.radioSnapshots.Add(new RadioSnapshot() { Time = simulationTime + delay, Message = msg });
    }
  }

  #endregion

  #region ISimulationObject

  /// <summary>
  /// Only the early and late update steps are requested from the battle loop.
  /// </summary>
  public SimulationStep Steps { get { return SimulationStep.EarlyUpdate | SimulationStep.LateUpdate; } }

  public void SimulationUpdate() {
  }

  public void SimulationEarliestUpdate() {
  }

  public Element OwningElement { get { return element; } }

  public void SimulationEarlyUpdate() {
    if (this.currentActivity != SupportActivity.Idle) {
      // Any overshoot below zero is discarded, because each transition sets a fresh duration.
      this.activityTimeRemaining -= BattleGlobals.Instance.SimulationFrameTime;
      if (this.activityTimeRemaining <= 0) {
        if (this.currentActivity == SupportActivity.Calling) {
          this.currentActivity = SupportActivity.Preparing;
          // Calling ends: preparation takes prepTime and the weapon stays safe.
          this.activityTimeRemaining = this.prepTime;
          this.weapon.IsSafetyOn = true;
        } else if (this.currentActivity == SupportActivity.Preparing) {
          // Preparing ends: 44 s of spotting with a fixed 13 s reload, no aim time and no spread,
          // and the safety comes off.
          this.currentActivity = SupportActivity.Spotting;
          this.activityTimeRemaining = 44f;
          this.weapon.aimTime = 0f;
          this.weapon.reloadTime = 13f;
          this.weapon.isReloadTimeVariable = false;
          this.weapon.minSpread = 0f;
          this.weapon.Unload();
          this.weapon.IsSafetyOn = false;

          // Add radio snapshots
          float time = BattleGlobals.Instance.SimulationTimeTotal;
          // Schedules one group of four messages per reload interval while time < now + 44 − 7 =
          // now + 37. The groups fall at now, now + 13 and now + 26, with offsets of 3, 4, 8 and 9
          // s; now + 39 fails the test.
          while (time < BattleGlobals.Instance.SimulationTimeTotal + this.activityTimeRemaining - 7f) {
            AnnounceRadio(time, 3, RadioSnapshot.RadioMessage.AmericanArtyShot);
            AnnounceRadio(time, 4, RadioSnapshot.RadioMessage.AmericanArtyRogerShot);
            AnnounceRadio(time, 8, RadioSnapshot.RadioMessage.AmericanArtySplash);
            AnnounceRadio(time, 9, RadioSnapshot.RadioMessage.AmericanArtyRogerSplash);
            time += this.weapon.reloadTime;
          }
        } else if (this.currentActivity == SupportActivity.Spotting) {
          // Spotting ends: the fire-for-effect call and its acknowledgement 3 s later are
          // announced, followed by a 5-second gap.
          this.currentActivity = SupportActivity.SpottingFinished;
          AnnounceRadio(BattleGlobals.Instance.SimulationTimeTotal, 0f, RadioSnapshot.RadioMessage.AmericanArtyFireForEffect);
          AnnounceRadio(BattleGlobals.Instance.SimulationTimeTotal, 3f, RadioSnapshot.RadioMessage.AmericanArtyRogerFireForEffect);
          this.activityTimeRemaining = 5;

          // Fire for effect uses a half-second reload with some spread, so rounds fall around the
          // target. The safety stays on through the gap.
          this.weapon.reloadTime = 0.5f;
          this.weapon.aimTime = 0.01f;
          this.weapon.minSpread = 0.11f;
          this.weapon.IsSafetyOn = true;
        } else if (this.currentActivity == SupportActivity.SpottingFinished) {
          this.currentActivity = SupportActivity.Firing;
          // The gap ends: Firing runs for fireForEffectTime with the same fast settings, and the
          // safety is now off.
          this.activityTimeRemaining = this.fireForEffectTime;

          this.weapon.reloadTime = 0.5f;
          this.weapon.aimTime = 0.01f;
          this.weapon.minSpread = 0.11f;
          this.weapon.IsSafetyOn = false;
        } else if (this.currentActivity == SupportActivity.Firing) {
          // Firing ends: end of mission is announced, the battery goes Idle with a maximal timer,
          // and the reload returns to 8 s with the safety on.
          AnnounceRadio(BattleGlobals.Instance.SimulationTimeTotal, 0f, RadioSnapshot.RadioMessage.AmericanArtyEndOfMission);
          this.currentActivity = SupportActivity.Idle;
          this.activityTimeRemaining = float.MaxValue;
          this.weapon.reloadTime = 8f;
          this.weapon.IsSafetyOn = true;
        }
      }
    }
  }

  public void SimulationLateUpdate() {
    // Records one tracker snapshot per simulation frame, after the early update has changed state.
    this.element.Tracker.RecordSimulationSnapshot();
  }

  public void HandleSimulationEnded() {
    // When the simulation ends, the tracker stores its snapshots and any radio snapshots are
    // passed to BattleGlobals for playback.
    this.element.Tracker.RecordSnapshots();

    // Send radio snapshots for playback /////
    if (this.radioSnapshots != null && this.radioSnapshots.Count > 0) {
      BattleGlobals.Instance.RecordSnapshots(this.element, this.radioSnapshots);
    }
  }

  public void AddRadioSnapshots(IEnumerable<RadioSnapshot> snaps) {
    this.radioSnapshots.AddRange(snaps);
  }

  #endregion

  public void ClearRadioSnapshots() {
    this.radioSnapshots.Clear();
  }

  #region Private

  private void Fire() {
    // Turns the weapon's transform toward the last called target.
    this.weapon.xform.LookAt(this.targetPos);
  }

  #endregion

  public void Call(Vector3 targetPos) {
    // A target equal in 2D to the current one is ignored, so repeating the same order does not
    // restart the sequence.
    if (Utility.AreEqual2D(this.targetPos, targetPos) == false) {
      // Cancels pending delayed realtime radio messages.
      StopAllCoroutines();

      float delay = 1f;
      // If the battery is already spotting or firing, stored messages are dropped, check fire and
      // its acknowledgement are announced, and the new request is pushed back to 5 s so it follows
      // them.
      if (this.currentActivity != SupportActivity.Idle &&
          this.currentActivity != SupportActivity.Calling &&
          this.currentActivity != SupportActivity.Preparing) {
        this.radioSnapshots.Clear();
        AnnounceRadio(BattleGlobals.Instance.SimulationTimeTotal, 0, RadioSnapshot.RadioMessage.AmericanArtyCheckFire);
        AnnounceRadio(BattleGlobals.Instance.SimulationTimeTotal, 3, RadioSnapshot.RadioMessage.AmericanArtyRogerCheckFire);
        delay = 5;
      }

      // The battery resets to Idle with the safety on before the new target is checked.
      this.currentActivity = SupportActivity.Idle;

      this.weapon.IsSafetyOn = true;

      // Places the battery 200 units back on x and z and 500 units above the target. Example:
      // target (1000, 20, 800) puts it at (800, 520, 600).
      this.xform.position = new Vector3(targetPos.x - 200, targetPos.y + 500, targetPos.z - 200);
      this.targetPos = targetPos;
      // Only a target with positive x starts a new call; Cancel passes (−1, −1, −1), which leaves
      // the battery Idle.
      if (targetPos.x > 0) {
        AnnounceRadio(BattleGlobals.Instance.SimulationTimeTotal, delay, RadioSnapshot.RadioMessage.AmericanArtyRequest);
        AnnounceRadio(BattleGlobals.Instance.SimulationTimeTotal, delay + 3, RadioSnapshot.RadioMessage.AmericanArtyRequestReceived);
        this.currentActivity = SupportActivity.Calling;
        this.activityTimeRemaining = this.callTime;
        element.OrderedTargetPos = targetPos;
      }
    }
  }

  public void Cancel() {
    // Cancelling goes through Call, so check-fire messages are still announced if the battery was
    // spotting or firing.
    Call(new Vector3(-1, -1, -1));
  }
}
