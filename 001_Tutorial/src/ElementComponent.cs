using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A damageable part of an Element. It absorbs hits during simulation, records each endurance
/// change as a timed snapshot, and replays those snapshots during playback.
/// </summary>
public class ElementComponent : MonoBehaviour
{
	public enum DamageEffectType
	{
		Casualty = 1,
		MechanicalDamage,
		HollowDamage,
		ExplosiveDamage
	}

	public DamageEffectType damageEffectType;

	public float endurance;

	/// <summary>
	/// -1 means "not captured yet". Start copies the inspector endurance here once, so Damage is
	/// always a fraction of the starting value.
	/// </summary>
	private float originalEndurance = -1f;

	public ParticleEmitter damagedEmitter;
	public ParticleEmitter killedEmitter;
	public ParticleEmitter firstKillEmitter;

	public int killSoundPriority;

	public float burnChanceOnKill;

	public bool isVital;

	public string componentName;

	public AudioClip[] killClips;
	public float killClipMinDistance;
	public float killClipMaxDistance;

	public AudioClip damageClip;
	public float damageClipMinDistance;
	public float damageClipMaxDistance;

	public Element Element
	{
		get;
		set;
	}

	private List<DamageSnapshot> damageSnapshots;

	private bool emittersEnabled = true;

	private bool isApplyingBurn;

	private Transform xform;

	void Awake ()
	{
		xform = transform;
	}

	void Start ()
	{
		if (originalEndurance < 0f) {
			originalEndurance = endurance;
		}
		// A zero in the inspector counts as unset and gets a default, so an explicit zero priority
		// or distance can't be kept.
		if (killSoundPriority == 0) {
			killSoundPriority = 112;
		}
		
		if (killClipMinDistance == 0) {
			killClipMinDistance = 4f;
		}
		if (killClipMaxDistance == 0) {
			killClipMaxDistance = 300f;
		}
		
		if (damageClipMinDistance == 0) {
			damageClipMinDistance = 4f;
		}
		if (damageClipMaxDistance == 0) {
			damageClipMaxDistance = 300f;
		}
	}

	float previousPlaybackTime = -1f;

	void Update ()
	{
		// don't do anything if the playback time hasn't changed
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback && BattleGlobals.Instance.PlaybackTimeTotal != previousPlaybackTime) {

			if (damageSnapshots != null && damageSnapshots.Count > 0) {
				// scrub through damge snapshots to set the current endurance level
				if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback) {
					// This assumes snapshots are in time order. The loop stops at the first
					// snapshot past the playback time, so the last one before it sets endurance.
					for (int i = 0; i < damageSnapshots.Count; i++) {
						if (damageSnapshots [i].time > BattleGlobals.Instance.PlaybackTimeTotal) {
							break;
						}
						endurance = damageSnapshots [i].enduranceRemaining;
					}
				}
				
				// see if any damage snapshots should be "acted" out; they're good for 1 second
				for (int i = 0; i < damageSnapshots.Count; i++) {
					// A snapshot is acted out for one second of playback after its time. For
					// example, a hit at 12 plays between 12 and 13.
					if (BattleGlobals.Instance.PlaybackTimeTotal >= damageSnapshots [i].time 
					    && BattleGlobals.Instance.PlaybackTimeTotal <= damageSnapshots [i].time + 1f) {
						// make sure I only play back the effect once per second (multiply by 2 for double-speed support)
						if (damageSnapshots [i].beginEffectRealTime < 0f || Time.time - damageSnapshots [i].beginEffectRealTime > 2f) {
							damageSnapshots [i].beginEffectRealTime = Time.time;
							ApplyDamageEffect (damageSnapshots [i]);
						}
					}
				}
			}

			// check to see if the emitters should be visible as well
			if (damagedEmitter != null) {
				// Damage is the remaining fraction, so 1 means intact. Below 0.99 shows damage
				// smoke and below 0.01 shows the killed emitter. For example, 30 of 40 endurance
				// gives 0.75, which is damaged.
				damagedEmitter.emit = GetDamageAtPlaybackTime (BattleGlobals.Instance.PlaybackTimeTotal) < 0.99f && emittersEnabled;
			}
			if (killedEmitter != null) {
				killedEmitter.emit = GetDamageAtPlaybackTime (BattleGlobals.Instance.PlaybackTimeTotal) < 0.01f && emittersEnabled;
			}
			
			// Remembering the time stops a paused playback from rescanning and replaying effects
			// every frame.
			previousPlaybackTime = BattleGlobals.Instance.PlaybackTimeTotal;
		}
		// see if the emitters should be visible
		else if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) {
			if (damagedEmitter != null) {
				damagedEmitter.emit = Damage < 0.99f && emittersEnabled;
			}
			if (killedEmitter != null) {
				killedEmitter.emit = Damage < 0.01f && emittersEnabled;
			}
		}
	}

	public void SetStageMode ()
	{
		enabled = false;
	}

	public bool EmittersEnabled {
		get { return emittersEnabled; }
		set { emittersEnabled = value; }
	}

	/// <summary>
	/// Normal non-fatal damage audio + visual effects are handled here, though
	/// firstKilled is handled by the casualty sound and emitter
	/// </summary>
	void ApplyDamageEffect (DamageSnapshot snap)
	{
		// don't do the fancy effect when it's just a small dent in the armor
		
		if (snap.effectTypeMask != 0) {
			// Only snapshots with a nonzero mask get here. The undamaged time-0 snapshot and burn
			// damage record 0, so they only set endurance.
			AudioClip randomKillClip = Utility.GetRandomItem(killClips);
			
			// check for first kill
			if (snap.enduranceRemaining < 0.01f && randomKillClip != null) {
				Utility.PlayAudioClip(randomKillClip, xform.position, 1f, killClipMinDistance, killClipMaxDistance, killSoundPriority);

				if (firstKillEmitter != null) {
					firstKillEmitter.Emit();
				}

			}
			// show damage effect for non-fatal damage
			else if (damageClip != null) {
				Utility.PlayAudioClip(damageClip, xform.position, 1f, damageClipMinDistance, damageClipMaxDistance);
			}
		}
		
		// finally, update the endurance
		endurance = snap.enduranceRemaining;
	}

	/// <summary>
	/// Absorbs damage, returns amount of damage left over
	/// </summary>
	public float AbsorbDamage (float amount)
	{
		return AbsorbDamage (amount, false);
	}
	
	/// <summary>
	/// Returns amount minus endurance, which is negative when the hit is fully absorbed: endurance
	/// 10 and amount 4 returns -6 and leaves 6. When nothing is absorbed (invincible, amount 0 or
	/// less, or endurance already 0), it returns the whole amount.
	/// </summary>
	public float AbsorbDamage (float amount, bool isCausedByEntireElementBurning)
	{
		/* Any damage not absorbed by this component can pass on to other components or the entire element */
		float leftover = amount; 

		/* Ignore invincible elements, and components with no endurance left */
		if (!Element.IsInvincible && amount > 0f && endurance > 0f) {
			
			if (damageSnapshots == null) {
				damageSnapshots = new List<DamageSnapshot> ();
			}

			/* add first snapshot if none exists, because that is the undamaged state */
			if (damageSnapshots.Count == 0) {
				// The time-0 snapshot holds the pre-hit endurance, so playback before the first
				// hit shows the part intact.
				damageSnapshots.Add (new DamageSnapshot () {
					SimulationObjectId = Element.SimulationObjectId, 
					time = 0, 
					componentName = componentName, 
					effectTypeMask = 0, 
					enduranceRemaining = endurance
				});
			}

			/* Whatever damage can't be absorbed is leftover damage */
			leftover = amount - endurance;
			endurance -= amount;
			
			if (endurance < 0f) {
				endurance = 0f;
			}
			
			// Losing a vital part marks the parent Vehicle dead. Without a Vehicle above this
			// object, nothing happens.
			if (isVital && endurance == 0f) {
				Vehicle vehicle = Utility.GetComponentInParents (gameObject, typeof(Vehicle)) as Vehicle;
				if (vehicle != null) {
					vehicle.Element.BehaviorState = BehaviorStateSnapshot.BehaviorState.Dead;
				}
			}

			/* Nonexistent components give attackers a break */
			if (endurance == 0f && burnChanceOnKill > 0f && UnityEngine.Random.value <= burnChanceOnKill) {
				// BroadcastMessage also reaches this component's own Burn. The flag makes that
				// call skip, so the part isn't burned again from inside its own damage call.
				isApplyingBurn = true;
				Element.gameObject.BroadcastMessage ("Burn");
				isApplyingBurn = false;
			}

			/* Record the results for battle replay */
			damageSnapshots.Add (new DamageSnapshot () {
				SimulationObjectId = Element.simulationObjectId, 
				time = BattleGlobals.Instance.SimulationTimeTotal, 
				componentName = componentName, 
				effectTypeMask = isCausedByEntireElementBurning ? 0 : (int)damageEffectType, 
				enduranceRemaining = endurance
			});

		}
		
		return leftover;
	}

	public void Burn ()
	{
		// Can't burn invincible elements, and don't automatically burn components that are
		// already being burned.
		if (!Element.IsInvincible && !isApplyingBurn) {
			// Absorbing all remaining endurance zeroes the part. The true flag records mask 0, so
			// replay plays no hit sound for the burn.
			AbsorbDamage (endurance, true);
		}
	}

	public float Damage {
		// Remaining over starting endurance. For example, 25 of 100 gives 0.25.
		get { return endurance / originalEndurance; }
	}

	public float GetDamageAtPlaybackTime (float time)
	{
		// Takes the lowest endurance up to the given time, starting from the current value. Unlike
		// the scrub in Update, it never reports more than the current endurance.
		float playbackEndurance = endurance;
		
		// scrub through damage snapshots
		if (damageSnapshots != null && damageSnapshots.Count > 0) {
			for (int i = 0; i < damageSnapshots.Count; i++) {
				if (damageSnapshots [i].time > time) {
					break;
				}
				
				if (damageSnapshots [i].enduranceRemaining < playbackEndurance) {
					playbackEndurance = damageSnapshots [i].enduranceRemaining;
				}
			}
		}

		return playbackEndurance / originalEndurance;
	}

	/// <summary>
	/// Hack for arty that skips calcs
	/// </summary>
	public void HandleSimulationStarting ()
	{
		// A new simulation records from scratch. The next hit re-adds the time-0 snapshot.
		if (damageSnapshots != null) {
			damageSnapshots.Clear ();
		}
	}

	/// <summary>
	/// Records snapshots after the last damage calculation
	/// </summary>
	public void HandleSimulationEnded ()
	{
		if (damageSnapshots != null && damageSnapshots.Count > 0) {
			BattleGlobals.Instance.RecordSnapshots (Element, damageSnapshots);
		}
	}

	public void ClearSnapshots ()
	{
		if (damageSnapshots != null) {
			damageSnapshots.Clear ();
		}
	}

	public void AddDamageSnapshot (DamageSnapshot snap)
	{
		if (damageSnapshots == null) {
			damageSnapshots = new List<DamageSnapshot> ();
		}
		damageSnapshots.Add (snap);
	}

	private ElementComponent GetElementComponent (GameObject root, string name)
	{
		ElementComponent theComponent = null;
		
		// Returns the first child component with a matching name, this object included, or null if
		// there is none.
		foreach (ElementComponent comp in root.GetComponentsInChildren<ElementComponent>()) {
			if (comp.componentName == name) {
				theComponent = comp;
				break;
			}
		}

		return theComponent;
	}

	public class AlphabeticComparer : IComparer<ElementComponent>
	{
		#region IComparer<ElementComponent> implementation

		public int Compare (ElementComponent x, ElementComponent y)
		{
			// Uses string.CompareTo, which is culture-sensitive. A null name on x throws.
			return x.componentName.CompareTo (y.componentName);
		}

		#endregion


	}
}
