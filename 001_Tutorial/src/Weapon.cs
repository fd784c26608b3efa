using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class Weapon : MonoBehaviour, ISimulator {  
	// Configuration parameters
	public float maxTargetAzimuth = 0.0f; // The maximum absolute angle of azimuth to other elements that the weapon can be commanded to fire at. If this is 0, then the weapon can be commanded to fire at anything.
	public float reloadTime;
	public float aimTime;
	public Vector3 localPosition; // The local position of the weapon
	public bool canFireFromVehicle = true;
	public Vector3 lowLocalPosition; // The local position of the weapon when combat unit if in low profile
	public Vector3 proneLocalPosition; // The local position of the weapon when combat unit is forced prone
	private Vector3 normalLocalPosition; // Cached off local position of the weapon
	public ParticleEmitter shootEmitter; // The emitter of the particle that represents effects for shooting
	public ParticleEmitter projectileEmitter; // The emitter of the particle that represents the particle
	public GameObject metalHitEmitterPrefab; // The emitter that represents an impact on metal (vehicle)
	public GameObject genericHitEmitterPrefab; // Generic hit emitter if munition hit emitter not set
	public bool hitEmittersFaceShot = true; // Whether hit emitters face the shot (metal ones will still face it)
	public float nominalMaxRange = 200.0f; // The maximum range that the weapon will fire at
	public float nominalMaxRangeSqr; // cached off for performance
	public float nominalMinRange;
	public float groupSpecialWeaponTime = 0; // The minimum amount of time between uses of special weapons in a group. Zero for no limiting. Not really special weapons.
	public float weaponAccuracy = 0.5f; // The factor for determining how accurately an element will shoot at range
	
	// The special sounds this weapon can play
	public AudioClip[] shootClips;
	public AudioClip[] penetrateMetalSounds;
	public AudioClip[] hitMetalSounds;
	public AudioClip[] hitWoodSounds;
	public AudioClip[] hitEarthSounds;
	
	public AudioSource shootAudioSource; // Audio source that holds audio related to noisemaking (sneak) for this weapon
	public bool isShootAudioGlobal = false; // Whether the sound should be played at the listener's position instead of from the attached audio source
	private float previousPlayedShootSoundTime = 0f; // The time the shoot sound was last played
	
	public int numShotsBeforeAim = 0; // The number of round to load before resetting aim for the magazine/belt
	public float projectileParticleSize = 0.0f; // The size of the particle for the shot
	
	public bool isReloadTimeVariable = false; // Whether the reload time of this weapon should vary, usually because it is manually loaded
	
	public bool isATOnly = false; // Whether an anti tank mount, which cannot fire on infantry
	
	public float minSpread = 0.0f; // The minimum spread in radians for this weapon
	
	// Internal Structures
	private List<ProjectileLaunch> launches = new List<ProjectileLaunch>(); // The list of launches culled during a calculation phase; tabbed by playback time for later playback and analysis
	private float previousPlaybackTime = -1f; // The previously handled playback time
	
	// Cached off
	public Transform xform;
	
	// State
	private float currentAimTime;
	private float currentReloadTime;
	private float previousShootTime;
	private float beginAimTime;
	private GameObject target;
	private Element targetElement;
	private Element owningElement;
	private Building targetBuilding;
	private bool isTraversing;
	private bool isLoaded;
	private int numShotsSinceAim;
	private int absoluteId; // The ID used for determining a weapon's order in an element's weapon list
	private Munition loadedMunition;
	private IList<Munition> availableMunitions;
	private List<ShotSnapshot> shotSnapshots;
	private List<ImpactSnapshot> impactSnapshots;
	private int[] munitionTurnStartNumRemainings;
	private ElementComponent gunner; // Crew operating the weapon
	private ElementComponent magazine; // The capacity represents whether the magazine is good
	private ElementComponent gun; // The capacity represents whether the gun is in good working order
	private Vector3 previousTargetPos;
	private Vector3 previousFiringPos;
	private float timeOnTarget; // Time the element has had the same target; used to make shots more realistic towards hide and move to contact
	private FriendlyFireZone friendlyFireZone; // Friendly fire zone that this weapon is a part of, if any
	private float currentGunnerAccuracy = 1.0f; // Set by the owning element; modifies estimated accuracy
	public class WeaponComparer : IComparer<Weapon>
	{
	    public int Compare(Weapon x, Weapon y)
	    {
			return x.absoluteId.CompareTo(y.absoluteId);
	    }
	}
	private static int nextAbsoluteId = 1;
	
	// Safety
	private bool isSafetyOn;
	
	// Cached stuff
	private Vehicle vehicle;
	private Transform shootEmitterTransform;
	private Transform projectileEmitterTransform;
	private ShootMessage shootMessage;
	private ImpactMessage impactMessage;
	
	// Enums
	public enum TargetType {
		Armor,
		Soft,
		Building,
		Infantry,
		Area,
		Aircraft
	}
	public enum LocalPosition {
		Normal,
		Low,
		Prone
	}
	
	/******************************
	 * Regular Unity Stuff
	 *******************************/
	
	private void Awake() {
		xform = transform;
		if (shootEmitter != null) {
			shootEmitterTransform = shootEmitter.transform;
		}
		if (projectileEmitter != null) {
			projectileEmitterTransform = projectileEmitter.transform;
		}
	}
	private void Start() {
		friendlyFireZone = Utility.GetComponentInParents(gameObject, typeof(FriendlyFireZone)) as FriendlyFireZone;
		if (friendlyFireZone == null) {
			friendlyFireZone = GetComponentInChildren<FriendlyFireZone>();
		}
		Spotter spotter = Utility.GetComponentInParents(gameObject, typeof(Spotter)) as Spotter;
		if (spotter != null) {
			spotter.OnTargetPicked += delegate(GameObject target) {
				if (target == null) { ClearTarget(); }
				else { SetTarget(target); }
			};
		}
		// Computed once here, so changing nominalMaxRange after Start does not change the range
		// check.
		nominalMaxRangeSqr = nominalMaxRange * nominalMaxRange;
		if (shootAudioSource == null) {
			Debug.LogError("Missing shoot audio source for weapon on " + gameObject.name);
		}
		
		normalLocalPosition = localPosition;
		
		owningElement = GetComponent<Element>();
		if (owningElement == null) {
			owningElement = Utility.GetComponentInParents(gameObject, typeof(Element)) as Element;
		}
		if (owningElement == null) {
			Debug.LogError("Weapon has no Element");
		}
		// Ids rise in Start order, which is the order WeaponComparer sorts weapons in.
		absoluteId = nextAbsoluteId++;
		previousShootTime = beginAimTime = -1f;
		isLoaded = true;
		shotSnapshots = new List<ShotSnapshot>();
		impactSnapshots = new List<ImpactSnapshot>();
		
		ResetVariableFactors();
		
		availableMunitions = new List<Munition>();
		
		foreach (Munition munition in GetComponents<Munition>()) {
			if (munition.weapon == this) {
				availableMunitions.Add(munition);
			}
		}
		
		AssignComponents(owningElement.gameObject.GetComponentsInChildren<ElementComponent>());
		// The first turn's playback starts from the ammunition the weapon begins with.
		StoreMunitionTurnStartNumRemainings();
		
		BattleGlobals.Instance.OnPhaseChanged += delegate(BattleGlobals.Phase a) {
			// At the start of each Orders phase the ammo counts are stored as the playback
			// baseline, and last turn's launches are dropped.
			if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders) {
				StoreMunitionTurnStartNumRemainings();
				launches.Clear();
			}
		};
		vehicle = Utility.GetComponentInParents(gameObject, typeof(Vehicle)) as Vehicle;
	}
	/// <summary>
	/// Layout is the weapon id, then the impact count and impacts, then the shot count and shots.
	/// Read must consume the fields in exactly this order and width.
	/// </summary>
	public void Write(BinaryWriter writer) {
		writer.Write(WeaponId);
		
		writer.Write((impactSnapshots == null) ? 0 : impactSnapshots.Count);
		if (impactSnapshots != null) {
			foreach (ImpactSnapshot impactSnapshot in impactSnapshots) {
				writer.Write((byte)impactSnapshot.announcementType);
				writer.Write(impactSnapshot.impactPos.x);
				writer.Write(impactSnapshot.impactPos.y);
				writer.Write(impactSnapshot.impactPos.z);
				writer.Write(impactSnapshot.impactTime);
				writer.Write((byte)impactSnapshot.impactType);
				writer.Write(impactSnapshot.munitionId);
			}
		}
		
		writer.Write((shotSnapshots == null) ? 0 : shotSnapshots.Count);
		if (shotSnapshots != null) {
			foreach (ShotSnapshot shotSnapshot in shotSnapshots) {
				writer.Write(shotSnapshot.munitionId);
				writer.Write(shotSnapshot.duration);
				writer.Write(shotSnapshot.munitionRemaining);
				writer.Write(shotSnapshot.shootTime);
				writer.Write(shotSnapshot.origin.x);
				writer.Write(shotSnapshot.origin.y);
				writer.Write(shotSnapshot.origin.z);
				writer.Write(shotSnapshot.velocity.x);
				writer.Write(shotSnapshot.velocity.y);
				writer.Write(shotSnapshot.velocity.z);
			}
		}
	}
	public void Read(BinaryReader reader) {
		// Skips the weapon id that Write puts first.
		reader.ReadInt32();
		int count = reader.ReadInt32();
		for (int i = 0; i < count; i++) {
			ImpactSnapshot impactSnapshot = new ImpactSnapshot();
			impactSnapshot.announcementType = (ImpactSnapshot.AnnouncementType)reader.ReadByte();
			impactSnapshot.impactPos = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			impactSnapshot.impactTime = reader.ReadSingle();
			impactSnapshot.impactType = (ImpactSnapshot.ImpactType)reader.ReadByte();
			impactSnapshot.munitionId = reader.ReadInt32();
			// Appends rather than replaces, so any snapshots already held are kept ahead of the
			// read ones.
			impactSnapshots.Add(impactSnapshot);
		}
		count = reader.ReadInt32();
		for (int i = 0; i < count; i++) {
			ShotSnapshot shotSnapshot = new ShotSnapshot();
			shotSnapshot.munitionId = reader.ReadInt32();
			shotSnapshot.duration = reader.ReadSingle();
			// Read as a 16-bit value, so Write must emit munitionRemaining as a 16-bit value or
			// every later field shifts.
			shotSnapshot.munitionRemaining = reader.ReadInt16();
			shotSnapshot.shootTime = reader.ReadSingle();
			shotSnapshot.origin = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			shotSnapshot.velocity = new Vector3(reader.ReadSingle(), reader.ReadSingle(), reader.ReadSingle());
			shotSnapshots.Add(shotSnapshot);
		}
		
		// Playback restores counts from this baseline, so it is refreshed after loading a turn's
		// snapshots.
		StoreMunitionTurnStartNumRemainings();
	}
	public Element OwningElement {
		get { return owningElement; }
	}
	public void SetPosition(LocalPosition position) {
		if (position == LocalPosition.Low) {
			localPosition = lowLocalPosition;
		}
		else if (position == LocalPosition.Prone) {
			localPosition = proneLocalPosition;
		}
		else {
			localPosition = normalLocalPosition;
		}
		// The emitters' transforms are cached in Awake only when assigned; a missing one is skipped.
		if (shootEmitterTransform != null) {
			shootEmitterTransform.localPosition = localPosition;
		}
		if (projectileEmitterTransform != null) {
			projectileEmitterTransform.localPosition = localPosition;
		}
	}
	public void SetAccuracy(float accuracy) {
		currentGunnerAccuracy = accuracy;
	}
	private void AssignComponents(ElementComponent[] components) {
		foreach (ElementComponent component in components) {
			// For infantry every component matches. The last component found therefore becomes
			// gun, magazine and gunner together.
			if (component.componentName == "Gun" || owningElement.classification == Element.Classification.Infantry) {
				gun = component;
			}
			if (component.componentName == "Magazine" || owningElement.classification == Element.Classification.Infantry) {
				magazine = component;
			}
			if (component.componentName == "Gunner" || owningElement.classification == Element.Classification.Infantry) {
				gunner = component;
			}
		}
	}
	
	public void SetStageMode() {
		enabled = false;
	}
	
	private void Update() {
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback && BattleGlobals.Instance.PlaybackTimeTotal != previousPlaybackTime) {
			// Playback phase, so look for events to pull from the snapshots that were built in the calculation phase
			previousPlaybackTime = BattleGlobals.Instance.PlaybackTimeTotal;
			
			// Playback can be scrubbed backwards, so ammo counts are rebuilt each frame. Counts
			// are reset to the turn-start values, then every shot at or before the playback time
			// overwrites them with its recorded remaining count.
			if (shotSnapshots != null && shotSnapshots.Count > 0) {
				// Start at turn's start state
				for (int i = 0; i < availableMunitions.Count; i++) {
					availableMunitions[i].numAvailable = munitionTurnStartNumRemainings[i];
				}
				
				// Reset 1) the number of available munitions to the right turn value for shot snapshots that haven't had a chance to play yet
				// and 2) hasPlayed to the right value
				// (because user might have stepped back in time and we might have incorrect data)
				for (int i = 0; i < shotSnapshots.Count; i++) {
					if (shotSnapshots[i].shootTime <= BattleGlobals.Instance.PlaybackTimeTotal) {
						GetMunition(shotSnapshots[i].munitionId).numAvailable = shotSnapshots[i].munitionRemaining;
					}
					
					// A shot plays once when playback reaches it. Shots ahead of the playback time
					// are re-armed so they play again after stepping back.
					if (shotSnapshots[i].shootTime <= BattleGlobals.Instance.PlaybackTimeTotal && !shotSnapshots[i].hasPlayed) {
						Shoot(GetMunition(shotSnapshots[i].munitionId), shotSnapshots[i].velocity, shotSnapshots[i].duration);
						shotSnapshots[i].hasPlayed = true;
					} else if (shotSnapshots[i].shootTime > BattleGlobals.Instance.PlaybackTimeTotal) {
						shotSnapshots[i].hasPlayed = false;
					}
				}
			}
			if (impactSnapshots != null && impactSnapshots.Count > 0) {
				for (int i = 0; i < impactSnapshots.Count; i++) {
					// Impacts play only if they fall in the last 3 seconds of playback time. A
					// jump forward over older impacts skips their effects instead of firing them
					// all at once.
					if (impactSnapshots[i].impactTime <= BattleGlobals.Instance.PlaybackTimeTotal && !impactSnapshots[i].hasPlayed && impactSnapshots[i].impactTime > BattleGlobals.Instance.PlaybackTimeTotal - 3f) {
						impactSnapshots[i].hasPlayed = true;
						Impact(impactSnapshots[i]);
					} else if (impactSnapshots[i].impactTime > BattleGlobals.Instance.PlaybackTimeTotal) {
						impactSnapshots[i].hasPlayed = false;
					}
				}
			}
			
			ProcessZipBys();
		}
	}
	private void ProcessZipBys() {
	}
	public IEnumerable<Munition> Munitions {
		get {
			foreach (Munition m in availableMunitions) {
				yield return m;
			}
		}
	}
	public Munition GetMunition(int id) {
		// Falls back to the first munition when no id matches. This requires at least one munition
		// and throws on an empty list.
		Munition ret = availableMunitions[0];
		for (int i = 0; i < availableMunitions.Count; ++i) {
			if (availableMunitions[i].id == id) {
				ret = availableMunitions[i];
				break;
			}
		}
		return ret;
	}

	public void LoadForTarget(TargetType targetType) {
		if (availableMunitions == null || availableMunitions.Count == 0) {
			Debug.LogError("No munitions on weapon from " + gameObject.name + "!");
		}
		Munition bestMunition = PickBestMunition(targetType);
		// Reloading starts over only when the munition type actually changes.
		if (bestMunition != null && bestMunition != loadedMunition) {
			loadedMunition = bestMunition;
			previousShootTime = BattleGlobals.Instance.SimulationTimeTotal; // Count the reload time as starting when the new ammo type is loaded
		}
	}
	public Munition PickBestMunition(TargetType targetType) {
		Munition bestMunition = null;
		// Anti-tank-only mounts never get a munition for infantry targets and return null.
		if (!isATOnly || targetType != TargetType.Infantry) {
			// Starting below zero lets a munition with priority 0 still be chosen. On equal scores
			// the earlier munition in the list wins.
			int bestScore = -1;
			foreach (Munition munition in availableMunitions) {
				int score = 0;
				if (munition.numAvailable > 0) {
					switch (targetType) {
					// Area and Soft targets share the building priority, and Aircraft shares the
					// infantry priority.
					case TargetType.Area:
						score = munition.buildingPriority;
						break;
					case TargetType.Armor:
						score = munition.armorPriority;
						break;
					case TargetType.Building:
						score = munition.buildingPriority;
						break;
					case TargetType.Infantry:
						score = munition.infantryPriority;
						break;
					case TargetType.Soft:
						score = munition.buildingPriority;
						break;
					case TargetType.Aircraft:
						score = munition.infantryPriority;
						break;
					default:
						Debug.LogWarning("Unknown target type!");
						break;
					}
				}
				// Returns null when no munition has rounds left.
				if (score > bestScore && munition.numAvailable > 0) {
					bestMunition = munition;
					bestScore = score;
				}
			}
		}
		return bestMunition;
	}

	public int WeaponId {
		get; set;
	}

	private void ResetVariableFactors() {
		// Varies aim time by up to ±25%. For example, aimTime 4 gives 3 to 5.
		currentAimTime = aimTime + (Random.value - 0.5f) * 0.5f * aimTime;
		
		if (isReloadTimeVariable) {
			// Same ±25% spread applied to reload time. A reloadTime of 2 gives 1.5 to 2.5.
			currentReloadTime = reloadTime + (Random.value - 0.5f) * 0.5f * reloadTime;
		}
		else {
			currentReloadTime = reloadTime;
		}
	}

	public bool IsSafetyOn {
		get { return isSafetyOn; }
		set { isSafetyOn = value; }
	}
	
	public void Unload() {
		previousShootTime = BattleGlobals.Instance.SimulationTimeTotal;
		isLoaded = false;
		ResetVariableFactors();
	}
	public float EffectiveSuppression {
		get {
			float suppression = owningElement.Suppression;
			// For vehicles that need occupants, the highest suppression among living, non-burning
			// occupants replaces the vehicle's own. With no such occupants it is 0.
			if (vehicle != null && vehicle.requiresOccupants) {
				float highest = 0;
				foreach (Element occupant in vehicle.Occupants) {
					if (occupant.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead && occupant.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning && occupant.Suppression > highest) {
						highest = occupant.Suppression;
					}
				}
				suppression = highest;
			}
			return suppression;
		}
	}
	
	/******************************
	 * Simulator Stuff
	 *********************************/
	
	public SimulationStep Steps {
		get { return SimulationStep.Update; }
	}
	public void SimulationEarlyUpdate() { }
	public void SimulationLateUpdate() { }
	public void SimulationEarliestUpdate() { }
	public void SimulationUpdate() {		
		// Check that we can shoot
		if (owningElement.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead && owningElement.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning) {
			// A missing component does not stop firing. A present one must report Damage above
			// 0.01.
			if (gunner == null || gunner.Damage > 0.01f) {
				if (magazine == null || magazine.Damage > 0.01f) {
					if (gun == null || gun.Damage > 0.01f) {
						if (EffectiveSuppression < 0.95f) {
							bool abortLogic = false;
							// Group cooldown: no member may fire this weapon until
							// groupSpecialWeaponTime has passed since the group last did.
							if (groupSpecialWeaponTime > 0f && owningElement.Group != null && BattleGlobals.Instance.SimulationTimeTotal - owningElement.Group.previousSpecialWeaponTime <= groupSpecialWeaponTime) {
								abortLogic = true;
							}
							if (!abortLogic) {
								// Determine which weapon to load
								if (owningElement.OrderedTargetPos.x > 0f) {
									LoadForTarget(TargetType.Building);
								}
								
								// Keep track of target and previous target to determine whether to increase accuracy (the element got its calibration)
								if (target != null || owningElement.OrderedTargetPos.x >= 0f) {
									Vector3 targetPos = Vector3.zero;
									if (target != null) {
										targetPos = target.transform.position;
									}
									else {
										targetPos = owningElement.OrderedTargetPos;
									}
									// Time on target accrues only while both the target and this
									// weapon stay within 4 units (2D) of last frame. Any larger
									// move resets the calibration.
									if (Utility.AreEqual2D(previousTargetPos, targetPos, 4f) && Utility.AreEqual2D(previousFiringPos, xform.position, 4f)) {
										timeOnTarget += BattleGlobals.Instance.SimulationFrameTime;
									}
									else {
										timeOnTarget = 0f;
									}
									previousTargetPos = targetPos;
								}
								else {
									timeOnTarget = 0f;
									previousTargetPos = Vector3.zero;
								}
								
								previousFiringPos = xform.position;

								if (!isLoaded && BattleGlobals.Instance.SimulationTimeTotal - previousShootTime >= currentReloadTime) {
									isLoaded = true;
								}
								
								if (isLoaded) {
									// Traversing cancels aiming and calibration, so aim time
									// starts over once traversal stops.
									if (isTraversing) {
										beginAimTime = -1.0f;
										timeOnTarget = 0f;
									} else if (target != null || owningElement.OrderedTargetPos.x > 0f) { // If we have a weapon and it's trained on something
										if (IsWithinTargetAzimuth(GetTargetPos())) { // If the target is within the weapon's azimuth limits
											// Take our time adjusting
											if (beginAimTime < 0) {
												beginAimTime = BattleGlobals.Instance.SimulationTimeTotal;
											} else if (BattleGlobals.Instance.SimulationTimeTotal - beginAimTime >= currentAimTime && !owningElement.IsBroken && !IsFriendlyInLOF() && IsWorthFiring(target)) {
												Shoot();
												// Each shot rolls new aim and reload times.
												ResetVariableFactors();
												
												// Stamping the group time starts the cooldown
												// checked above.
												if (groupSpecialWeaponTime > 0f && owningElement.Group != null) {
													owningElement.Group.previousSpecialWeaponTime = BattleGlobals.Instance.SimulationTimeTotal;
												}
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}
	}
	/// <summary>
	/// maxTargetAzimuth is compared with Acos, so it is in radians.
	/// </summary>
	private bool IsWithinTargetAzimuth(Vector3 targetPos) {
		bool res = false;
		if (maxTargetAzimuth == 0) {
			res = true;
		} else {
			Vector3 directionToTarget = (targetPos - xform.position).normalized;
			
			float dot = (xform.forward.x * directionToTarget.x) + (xform.forward.y * directionToTarget.y) + (xform.forward.z * directionToTarget.z);
			// Targets at 90 degrees or more off the forward axis are always rejected. Acos here
			// therefore lies in [0, π/2).
			if (dot > 0) {
				float angle = Mathf.Acos(dot);
				if (Mathf.Abs(angle) <= maxTargetAzimuth) {
					res = true;
				}
			}
		}
		return res;
	}
	private Vector3 GetTargetPos() {
		Vector3 targetPos = new Vector3();
		// An ordered position takes precedence over the target object. A target element's or
		// building's aim point then overrides both. With no ordered position, target must be
		// non-null.
		if (owningElement.OrderedTargetPos.x >= 0f) {
			targetPos = owningElement.OrderedTargetPos;
		} else {
			targetPos = target.transform.position;
		}
		if (targetElement != null) {
			targetPos = targetElement.transform.TransformPoint(targetElement.aimPoint);
		}
		else if (targetBuilding != null) {
			targetPos = targetBuilding.transform.TransformPoint(targetBuilding.aimPoint);
		}
		return targetPos;
	}
	public bool CanFireFromVehicle {
		get { return canFireFromVehicle; }
		set { canFireFromVehicle = value; }
	}
	public bool IsWorthFiring(GameObject target) {
		bool worthFiring = false;
		if (!IsSafetyOn) {
			if (owningElement.OccupiedVehicle == null || CanFireFromVehicle) {
				if (owningElement.OrderedTargetPos.x > 0f) {
					worthFiring = true;
				} else if (target != null) {
					Vector3 toTarget = target.transform.position - xform.position;
					float distanceSqr = toTarget.sqrMagnitude;
					if (distanceSqr <= nominalMaxRangeSqr) {
						// A hiding element holds fire until the target is within ambush range or
						// it is suppressed above 0.05. Non-leaders in a group use their leader's
						// ambush range. Firing ends the hiding.
						if (owningElement.IsHiding || (owningElement.OccupiedVehicle != null && owningElement.OccupiedVehicle.Element.IsHiding)) {
							float range = owningElement.AmbushRange;
							if (owningElement.Group != null && !owningElement.IsLeader) {
								range = owningElement.Group.leader.element.AmbushRange;
							}
							if (EffectiveSuppression > 0.05f || distanceSqr <= range * range) {
								worthFiring = true;
								owningElement.IsHiding = false;
							}
						} else {
							worthFiring = true;
						}
					}
				}
			}
		}
		return worthFiring;
	}

	private void Impact(ImpactSnapshot impactSnapshot) {
		Impact(impactSnapshot.munitionId, impactSnapshot.impactType, impactSnapshot.impactPos, impactSnapshot.announcementType);
	}
	
	public void Impact(int munitionId, ImpactSnapshot.ImpactType impactType, Vector3 impactPos, ImpactSnapshot.AnnouncementType announcementType) {
		// Spawn an appropriate particle emitter
		GameObject hitEmitter = null;
		// Shadows the field of the same name. The field is read below through this.
		bool hitEmittersFaceShot = true;
		Munition m = GetMunition(munitionId);
		if (Globals.Instance.ShouldDeadReckon) {
			m.HandleImpact(impactPos);
		}
		// Default falloff of 20 to 1000 units, overridden only by positive munition values.
		float minDistance = 20f;
		float maxDistance = 1000f;
		if (m.impactSoundMinDistance > 0) {
			minDistance = m.impactSoundMinDistance;
		}
		if (m.impactSoundMaxDistance > 0) {
			maxDistance = m.impactSoundMaxDistance;
		}
		
		// A munition's own emitter takes precedence and uses the munition's facing setting.
		// Otherwise this weapon's metal or generic emitter and facing setting are used.
		if (m.genericHitEmitterPrefab != null) { // If the munition has a generic hit emitter, we should use it
			hitEmitter = (GameObject)GameObject.Instantiate(m.genericHitEmitterPrefab);
			hitEmittersFaceShot = m.hitEmittersFaceShot;
		} else {
			// First look for special hit effects
			if (impactType == ImpactSnapshot.ImpactType.Metal || impactType == ImpactSnapshot.ImpactType.PenetrateMetal) {
				hitEmitter = Utility.GetPooledInstance(metalHitEmitterPrefab, 4f);
			}
			else if (genericHitEmitterPrefab != null) {
				hitEmitter = Utility.GetPooledInstance(genericHitEmitterPrefab, 4.0f);
			}
			hitEmittersFaceShot = this.hitEmittersFaceShot;
		}
		if (hitEmitter != null) {
			hitEmitter.transform.position = impactPos;
			if (hitEmittersFaceShot) {
				hitEmitter.transform.LookAt(xform);
			}
			if (hitEmitter.particleEmitter != null) {
				hitEmitter.particleEmitter.Emit();
			}
		}
		
		//Display a message when near the impact
		if (announcementType == ImpactSnapshot.AnnouncementType.NoPenetrate) {
			owningElement.Announce(LocalizationManager.Instance.GetString("HarmlessHit"), impactPos);
		} else if (announcementType == ImpactSnapshot.AnnouncementType.Penetrate) {
			owningElement.Announce(LocalizationManager.Instance.GetString("Penetration"), impactPos);
		} else if (announcementType == ImpactSnapshot.AnnouncementType.Ricochet) {
			owningElement.Announce(LocalizationManager.Instance.GetString("BouncedOff"), impactPos);
		}
																 
		AudioClip[] soundToPlay = null;
		if (impactType == ImpactSnapshot.ImpactType.Metal) {
			// The munition's clips are used when it has any. Otherwise the weapon's clips for the
			// same surface are used. Unknown impact types count as earth.
			if (m.hitMetalSounds != null && m.hitMetalSounds.Length > 0) {
				soundToPlay = m.hitMetalSounds;
			} else {
				soundToPlay = hitMetalSounds;
			}
		} else if (impactType == ImpactSnapshot.ImpactType.PenetrateMetal) { // Penetration sound
			if (m.penetrateMetalSounds != null && m.penetrateMetalSounds.Length > 0) {
				soundToPlay = m.penetrateMetalSounds;
			} else {
				soundToPlay = penetrateMetalSounds;
			}
		} else if (impactType == ImpactSnapshot.ImpactType.HitWood) {
			if (m.hitWoodSounds != null && m.hitWoodSounds.Length > 0) {
				soundToPlay = m.hitWoodSounds;
			} else {
				soundToPlay = hitWoodSounds;
			}
		} else {
			if (m.hitEarthSounds != null && m.hitEarthSounds.Length > 0) {
				soundToPlay = m.hitEarthSounds;
			} else {
				soundToPlay = hitEarthSounds;
			}
		}
		AudioClip toPlay = Utility.GetRandomItem(soundToPlay);
		if (toPlay != null) {
			Utility.PlayAudioClip(toPlay, impactPos, 1f, minDistance, maxDistance);
		}
		else {
			Debug.LogWarning("null impact sound on weapon on " + owningElement.gameObject.name);
		}
	}
	
	private bool IsFriendlyInLOF() {
		bool res = false;
		// Using shot line of fire, check for friendlies on it
		Vector3 shotSource = new Vector3();
		Vector3 shotDest = new Vector3();
		Vector3 direction = new Vector3();
		Vector3 offset = new Vector3();
		GetShotPath(ref shotSource, ref shotDest, ref offset, ref direction);
		
		float closest = float.MaxValue;
		
		// Only layer 20 is tested. The nearest qualifying hit decides the result, so a friendly
		// behind an enemy does not block the shot.
		foreach (RaycastHit hit in Physics.RaycastAll(shotSource, direction, 5000f, 1 << 20)) {
			if (hit.collider != null) {
				if (hit.distance < closest) {
					Element hitElement = Utility.GetComponentInParents(hit.collider.gameObject, typeof(Element)) as Element;
						// Skips this element, dead or burning elements, and elements in the same
						// building as this one.
						if (hitElement != owningElement && hitElement.BehaviorState != BehaviorStateSnapshot.BehaviorState.Dead && hitElement.BehaviorState != BehaviorStateSnapshot.BehaviorState.Burning && (hitElement.OccupiedBuilding == null || owningElement.OccupiedBuilding == null || hitElement.OccupiedBuilding != owningElement.OccupiedBuilding)) { // Don't consider ourselves
							closest = hit.distance;
							if (hitElement.playerId == owningElement.playerId) { // Can't shoot through friendly fire zone even if it is the closest
								res = true;
							}
							else {
								res = false;
							}
							
						}
					}
				}
		}
		return res;
	}
	
	// Get the START position of the shot (weapon shooting position) and the END position
	private bool GetShotPath(ref Vector3 shotSource, ref Vector3 shotDest, ref Vector3 offset, ref Vector3 direction) {
		bool res = false;
		if (targetElement != null || targetBuilding != null || owningElement.OrderedTargetPos.x >= 0f) {
			shotSource = xform.TransformPoint(localPosition);
			shotDest = GetTargetPos();
			
			// Assume a certain accuracy
			offset = shotDest - shotSource;
			direction = offset.normalized;
			res = true;
		}
		return res;
	}
	private void Shoot() {
		// Only the Calculation and Realtime phases create shots. Playback replays them through the
		// public overloads.
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) {
			// Without a loaded munition that has rounds left, nothing happens and the weapon stays
			// loaded.
			if (loadedMunition != null && loadedMunition.numAvailable > 0) { // Only shoot if we have ammo
				// Figure out what to shoot
				Vector3 shotSource = new Vector3();
				Vector3 shotDest = new Vector3();
				Vector3 direction = new Vector3();
				Vector3 offset = new Vector3();
				// With nothing to aim at, no shot is fired and the weapon stays loaded.
				if (!GetShotPath(ref shotSource, ref shotDest, ref offset, ref direction)) {
					return;
				}
				
				// Base spread shrinks with gunner and weapon accuracy. Accuracy 1 and
				// weaponAccuracy 0.5 give 0.02 + 0.3 × 0.5 = 0.17.
				float spreadDistance = .02f + .3f * (1f - (currentGunnerAccuracy * weaponAccuracy));
				float compareTime = timeOnTarget;
				if (compareTime > 40f) {
					compareTime = 40f;
				}
				// Time on target scales spread down linearly, capped at 40 s and floored at 0.15.
				// 20 s gives 0.5, so 0.17 becomes 0.085. 34 s or more gives 0.15, so 0.0255.
				float spreadScale = 1f - compareTime / 40f;
				if (spreadScale < 0.15f) {
					spreadScale = 0.15f;
				}
				spreadDistance *= spreadScale;

				if (spreadDistance < minSpread) {
					spreadDistance = minSpread;
				}

				// Each axis is jittered by up to ±spread/2 before renormalising. The destination
				// keeps the unjittered range.
				direction.x += (Random.value - 0.5f) * spreadDistance;
				direction.y += (Random.value - 0.5f) * spreadDistance;
				direction.z += (Random.value - 0.5f) * spreadDistance;
				direction = direction.normalized;

				shotDest = shotSource + direction * offset.magnitude;
				offset = shotDest - shotSource;
				
				loadedMunition.numAvailable--;
				// The snapshot stores the count after this shot, which is the value playback
				// restores once the shot time is reached.
				shotSnapshots.Add(new ShotSnapshot {WeaponId = WeaponId, SimulationObjectId = owningElement.simulationObjectId, munitionId = loadedMunition.id, munitionRemaining = (short)loadedMunition.numAvailable, shootTime = BattleGlobals.Instance.SimulationTimeTotal, velocity = direction * loadedMunition.projectileSpeed, origin = shotSource});

				Projectile projectileFired = loadedMunition.SpawnProjectile(shotSource, direction, shotSnapshots[shotSnapshots.Count - 1], this, owningElement);
				
				// Needs to reload before the next shot
				isLoaded = false;
				// Re-aims after every numShotsBeforeAim shots. With 0 the counter never matches,
				// so the weapon never re-aims between shots.
				if (++numShotsSinceAim == numShotsBeforeAim) {
					beginAimTime = -1.0f;
					numShotsSinceAim = 0;
				}
				
				owningElement.gameObject.BroadcastMessage("HandleShooting", SendMessageOptions.DontRequireReceiver);
				previousShootTime = BattleGlobals.Instance.SimulationTimeTotal;
				// Store off the recorded launch
				projectileFired.recordedLaunch = new ProjectileLaunch {
					LaunchPosition = shotSource,
					LaunchSimulationTime = BattleGlobals.Instance.SimulationTimeTotal,
					Speed = loadedMunition.projectileSpeed,
					Direction = direction,
					WeaponId = (byte)WeaponId
				};
				launches.Add(projectileFired.recordedLaunch);
				
				// If in realtime, play back immediately
				if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) {
					// Realtime has no playback phase, so the visible effects play now with a 10 s
					// tracer life.
					Shoot(xform.position, loadedMunition, direction * loadedMunition.projectileSpeed, 10.0f);
				}
			}
		} else {
			Debug.LogWarning("Wrong overload of Shoot() used outside of calculation phase");
		}
	}
	
	public void Shoot(Munition munition, Vector3 velocity, float duration) {
		Shoot(xform.position, munition, velocity, duration);
	}
	
	public void Shoot(Vector3 position, Munition munition, Vector3 velocity, float duration) {
		// Emit from the weapon
		if (shootEmitter != null) {
			shootEmitter.Emit();
		}
		
		// Play sound
		if (isShootAudioGlobal) { // Is the shoot audio global, or local and attached to the gun?
			// Global shoot audio plays at the camera's position so its volume does not depend on
			// distance.
			Vector3 toSoundSource = xform.position - Camera.main.transform.position;
			toSoundSource = toSoundSource.normalized * 20.0f;
			Utility.PlayAudioClip(Utility.GetRandomItem(shootClips), Camera.main.transform.position, 1f, 100, 2000);
		} else if (shootAudioSource.enabled && shootAudioSource.gameObject.activeInHierarchy) {
			shootAudioSource.Play();
		}
		
		// Make a tracer
		if (projectileEmitter != null) {
			// The tracer starts 5.5 units ahead of the muzzle along the shot direction.
			Vector3 launchPos = position + velocity.normalized * 5.5f; // Set the size to the bullet size, or something; I don't know how to determine that
			projectileEmitter.Emit(launchPos, velocity, projectileParticleSize, duration, Color.white);
		}
		
		if (Globals.Instance.ShouldSendDeadReckon) {
			// One message object is reused for every shot. Its position, velocity and munition are
			// overwritten before each send.
			if (shootMessage == null) {
				shootMessage = new ShootMessage {
					SimulationObjectId = (ushort)owningElement.SimulationObjectId,
					WeaponId = (byte)WeaponId
				};
			}
			shootMessage.position = position;
			shootMessage.velocity = velocity;
			// Munition and weapon ids are narrowed to a byte for the message, so ids above 255 do
			// not survive the send.
			shootMessage.MunitionId = (byte)munition.id;
			
			NetworkManager.Instance.Network.SendMessage(shootMessage);
		}
	}
	
	public void ClearTarget() {
		target = null;
		targetElement = null;
		targetBuilding = null;
	}
	public void SetTarget(GameObject target) {
		if (target == null) { ClearTarget(); }
		else if (this.target != target) {
			this.target = target;
			targetElement = target.GetComponent<Element>();
			targetBuilding = target.GetComponent<Building>();
			LoadForTarget((targetElement != null) ? targetElement.targetType : TargetType.Building);
		}
	}
	public void SetIsTraversing(bool isTraversing) {
		this.isTraversing = isTraversing;
	}
	private Weapon GetWeapon(GameObject ob, int id) {
		Weapon w = null;
		foreach (Weapon weapon in ob.GetComponentsInChildren<Weapon>()) {
			if (weapon.WeaponId == id) {
				w = weapon;
				break;
			}
		}
		return w;
	}
	private void StoreMunitionTurnStartNumRemainings() {
		// The array is sized once, so the munition list must not change after the first call.
		if (munitionTurnStartNumRemainings == null) {
			munitionTurnStartNumRemainings = new int[availableMunitions.Count];
		}
		for (int i = 0; i < availableMunitions.Count; i++) {
			munitionTurnStartNumRemainings[i] = availableMunitions[i].numAvailable;
		}
	}
	
	public void HandleSimulationStarting () {
		if (shotSnapshots != null) {
			shotSnapshots.Clear();
		}
		if (impactSnapshots != null) {
			impactSnapshots.Clear();
		}
		launches.Clear();
	}
	public void HandleSimulationEnded () {
		// Hands this turn's shots, impacts and launches to BattleGlobals at the end of
		// calculation.
		BattleGlobals.Instance.RecordSnapshots(owningElement, shotSnapshots);
		BattleGlobals.Instance.RecordSnapshots(owningElement, impactSnapshots);
		BattleGlobals.Instance.RecordLaunches(owningElement, WeaponId, launches);
	}
	public void AddShotSnapshot(ShotSnapshot snapshot) {
		if (shotSnapshots == null) {
			shotSnapshots = new List<ShotSnapshot>();
		}
		shotSnapshots.Add(snapshot);
	}
	public void AddImpactSnapshot(ImpactSnapshot snapshot) {
		if (impactSnapshots == null) {
			impactSnapshots = new List<ImpactSnapshot>();
		}
		impactSnapshots.Add(snapshot);
		// Realtime plays the impact immediately. Other phases wait for playback in Update.
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) {
			Impact(snapshot);
		}
		
		if (Globals.Instance.ShouldSendDeadReckon) {
			if (impactMessage == null) {
				impactMessage = new ImpactMessage();
			}
			// The cached message is reused, and every field is overwritten before each send.
			impactMessage.simulationObjectId = snapshot.SimulationObjectId;
			impactMessage.impactPosition = snapshot.impactPos;
			impactMessage.announcementType = snapshot.announcementType;
			impactMessage.weaponId = snapshot.WeaponId;
			impactMessage.munitionId = snapshot.munitionId;
			impactMessage.impactType = snapshot.impactType;
			
			NetworkManager.Instance.Network.SendMessage(impactMessage);
		}
	}
	public void AddLaunch(ProjectileLaunch launch) {
		if (launches == null) {
			launches = new List<ProjectileLaunch>();
		}
		launches.Add(launch);
	}
	public void ClearSnapshots() {
		if (shotSnapshots != null) {
			shotSnapshots.Clear();
		}
		if (impactSnapshots != null) {
			impactSnapshots.Clear();
		}
	}
}
