/*
 * Advances a fired round one fixed simulation step at a time and works out what it strikes. Shoot
 * stores the launch state (position, direction, munition, shooter, weapon, snapshot) and must run
 * before SimulationUpdate, which the caller repeats until it returns true. Each step casts a ray
 * one step long, and terrain, tree groves, enemy elements and buildings in turn can shorten a
 * single hitDistance; whatever is nearest at the end becomes the impact. On impact it settles
 * penetration, building cover and component damage, hands an ImpactSnapshot to the weapon and
 * applies blast effects around the point. Every step also suppresses enemy infantry near the
 * segment just travelled.
 */
using System;
using UnityEngine;

public class Projectile {
	

    /// <summary>
    /// Launch record shared with the caller: its LaunchPosition gives the range passed to
    /// Penetrates, and its EndSimulationTime is stamped when an impact is recorded.
    /// </summary>
    public  ProjectileLaunch recordedLaunch;

    private Element shooterElement;
    private Munition munition;
    private Vector3 direction;
    private float speed;
    private Vector3 position;
    private RaycastHit hitInfo;
    /// <summary>
    /// Snapshot whose duration is filled in when the round lands, from the distance flown divided
    /// by speed.
    /// </summary>
    private ShotSnapshot shotSnapshot;
    private Weapon weapon;

    /// <summary>
    /// Grove hits only count once this is true. A round that starts inside a grove therefore passes
    /// through trees until a step's ray touches no grove at all.
    /// </summary>
    private bool hasBeenOutsideTreeGroves;
	
	public Projectile() {
    }
	
	/// <summary>
	/// Only stores state for SimulationUpdate and does not move the round; speed is copied from the
	/// munition once, here.
	/// </summary>
	public void Shoot(Munition munition, Vector3 position, Vector3 direction, ShotSnapshot shotSnapshot,
					  Weapon weapon, Element shooterElement) {

        this.position = position;
        this.munition = munition;
        this.direction = direction;
        this.shotSnapshot = shotSnapshot;
        this.weapon = weapon;
        this.shooterElement = shooterElement;

        speed = munition.projectileSpeed;

        // A 0.2-radius sphere on layer 24, the same layer queried for groves below, tests whether
        // the round starts inside tree cover.
        hasBeenOutsideTreeGroves = !Physics.CheckSphere(position, 0.2f, 1 << 24);

    }

    /// <summary>
    /// Projectiles use the simulation time increment to update
    /// </summary>
    /// <returns><c>true</c>, if there was a hit, <c>false</c> otherwise.</returns>
    public bool SimulationUpdate() {

        bool result = false;

        // Step length is speed times the fixed frame time plus 0.01; for example, speed 800 and
        // frame time 0.02 give 16.01 units per step.
        float distanceToTravel = speed*BattleGlobals.Instance.SimulationFrameTime + 0.01f;

        Ray ray = new Ray(position, direction);

        // Defaults to a ground hit with no collider; the later checks overwrite these only when
        // they find something nearer than the current hitDistance.
        ImpactSnapshot.ImpactType impactType = ImpactSnapshot.ImpactType.HitGround;
        GameObject colliderGO = null;

        // Longest distance possible

			Vector3 pointHit = Vector3.zero;
        // A negative result means no terrain hit within the step. It becomes float.MaxValue so any
        // other hit wins, and no impact is recorded if nothing else is found.
        float hitDistance = BattleGlobals.Instance.Heightfield.RayTrace(ray, distanceToTravel, ref pointHit);
        if(hitDistance < 0) {
            hitDistance = float.MaxValue;
        }

        // Check if outta bounds
        if(position.x < -1000 || position.x > (BattleGlobals.Instance.Heightfield.Width+1000) || position.z < -1000 || position.z > (BattleGlobals.Instance.Heightfield.Length+1000)) {
            // Beyond the heightfield plus a 1000-unit margin, hitDistance 1 ends the round as an
            // impact 1 unit ahead whenever the step is at least 1 unit long. Later checks can
            // still lower it.
            hitDistance = 1;
        }

        bool hitTreeWithProjectile = false;

        // Shortcut: if we set the munition so it doesn't interact with trees, or we are inside a tree zone, skip this section
        if(munition.isAffectedByTrees) {

            bool isTouchingTreeGrove = false;
            // Collects grove colliders on layer 24 along this step.
            RaycastHit[] allTreeHits = Physics.RaycastAll(ray, distanceToTravel, 1 << 24);

            // The grove RayCast will detect objects that are beyond the bounds of simulation
            foreach(RaycastHit hit in allTreeHits) {
                // Only if the intersection is within range
                if(hit.distance <= distanceToTravel) {
                    // The break below means only the first in-range result is used, and RaycastAll
                    // returns hits in no guaranteed order.
                    isTouchingTreeGrove = true;

                    if(hasBeenOutsideTreeGroves) {
                        TreeGrove grove = Utility.GetComponentInParents(hit.collider.gameObject, typeof(TreeGrove)) as TreeGrove;
                        if(grove == null) {
                            Debug.LogWarning("Object [" + hit.collider.gameObject.name + "] has no TreeGrove component!");
                        }
                        else {
                            // The grove's cover is the chance of stopping the round this step; for
                            // example, cover 0.3 stops it on about 30% of steps. The stop lands at
                            // a random fraction of the step as HitWood, and the element and
                            // building checks are then skipped.
                            if(UnityEngine.Random.value <= grove.cover) {
                                hitDistance = distanceToTravel * UnityEngine.Random.value;
                                impactType = ImpactSnapshot.ImpactType.HitWood;
                                hitTreeWithProjectile = true;
                            }
                        }
                    }
                    break;
                }
            }

            // One step clear of groves enables grove hits for every later step.
            if(!isTouchingTreeGrove) {
                hasBeenOutsideTreeGroves = true;
            }
        }

        float damage = 0;
        if(!hitTreeWithProjectile) {
			// Candidate elements are the colliders on layer 11 along this step.
			RaycastHit[] hits = Physics.RaycastAll(ray, distanceToTravel, 1 << 11);
            int numHits = hits.Length;

            for(int i = 0; i < numHits; ++i) {
                if(hits[i].collider == null)
                    continue;

                RaycastHit hit = hits[i];

                // Hits past the step, or at or beyond the nearest hit so far, are skipped. Because
                // hitDistance shrinks with each accepted hit, the loop ends on the nearest
                // qualifying element whatever the array order.
                if(hit.distance > distanceToTravel || hit.distance >= hitDistance) {
                    continue;
                }

                Element element = Utility.GetComponentInParents(hit.collider.gameObject, typeof(Element)) as Element;
                // The shooter's own element, its teammates by playerId, and burning or dead
                // elements are passed through.
                if(element == weapon.OwningElement || element.playerId == weapon.OwningElement.playerId) {
                    continue;
                }
                if(element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning) {
                    continue;
                }
                if(element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead) {
                    continue;
                }
                CollisionManager collisionManager = element.CollisionManager;
                // hitDistance is taken before the CollisionManager check. An element without a
                // manager still blocks farther hits, but it leaves impactType and colliderGO
                // unchanged.
                hitDistance = hit.distance;
                if(collisionManager == null) {
                    continue;
                }

                // Flesh and wood take softDamage and metal takes hardDamage. Any other material
                // keeps the type and damage set earlier.
                if(collisionManager.materialType == CollisionManager.MaterialType.Flesh) {
                    impactType = ImpactSnapshot.ImpactType.HitFlesh;
                    damage = munition.softDamage;
                }
                else if(collisionManager.materialType == CollisionManager.MaterialType.Metal) {
                    impactType = ImpactSnapshot.ImpactType.HitMetal;
                    damage = munition.hardDamage;
                }
                else if(collisionManager.materialType == CollisionManager.MaterialType.Wood) {
                    impactType = ImpactSnapshot.ImpactType.HitWood;
                    damage = munition.softDamage;
                }

                // An Armor component on the exact collider keeps that collider as the target for
                // the penetration test; otherwise the manager's object is used.
                if(hit.collider.gameObject.GetComponent(typeof(Armor)) as Armor != null) {
                    // We hit an armor component on the armored part of the object
                    colliderGO = hit.collider.gameObject;
                }
                else {
                    colliderGO = collisionManager.gameObject;
                }
            } // for
        } // if not hit tree


        Building coverBuilding = null;

        // Shortcut: if we've already hit a tree grove, stop looking
        if(!hitTreeWithProjectile) {
            // if the shooter is it building, we need to collide with window/door walls
            if(shooterElement.OccupiedBuilding != null) {
                // if the shooter is firing from a building window, we need to ignore that window wall
                float buildingHitDistance = float.MaxValue;
				
                // Layers 13 and 25 are searched for building hits along the step.
                RaycastHit[] hits = Physics.RaycastAll(ray, distanceToTravel, (1 << 13) | (1 << 25));
	
                for(int i = 0; i < hits.Length; ++i) {
                    if(hits[i].collider == null)
                        continue;

                    RaycastHit hit = hits[i];
                    Building building = Utility.GetComponentInParents(hit.collider.gameObject, typeof(Building)) as Building;

                    // Keeps the nearest hit on a building other than the shooter's own, and only
                    // if it is also nearer than every earlier hit and inside the step.
                    if(building != null && building != shooterElement.OccupiedBuilding && hit.distance < buildingHitDistance && hit.distance < hitDistance && hit.distance <= distanceToTravel) {
                        buildingHitDistance = hit.distance;
                        coverBuilding = building;
                    }
                }
                if(coverBuilding != null) {
                    hitDistance = buildingHitDistance;
                    impactType = ImpactSnapshot.ImpactType.HitWood;
                    damage = munition.softDamage;
                    colliderGO = coverBuilding.gameObject;
                }
            }
            else if(Physics.Raycast(ray, out hitInfo, distanceToTravel, (1 << 13) | (1 << 25)) && hitInfo.distance <= distanceToTravel) {
                if(hitInfo.distance < hitDistance) {
                    hitDistance = hitInfo.distance;
                    impactType = ImpactSnapshot.ImpactType.HitWood;
                    damage = munition.softDamage;
                    colliderGO = hitInfo.collider.gameObject;
                    coverBuilding = Utility.GetComponentInParents(colliderGO, typeof(Building)) as Building;
                }
            }
        }
			
		
        // Where we started
        Vector3 startPos = position;

        // Where we ended up
        Vector3 finalPos = Vector3.zero;

        // Where an impact ocurred
        Vector3 impactPos = Vector3.zero;
		
		
        // An impact happens only when some check left hitDistance within the step; otherwise the
        // else branch advances the round.
        if(hitDistance <= distanceToTravel) { // record impact

            impactPos = position + direction*hitDistance;
            ImpactSnapshot.AnnouncementType announcementType = ImpactSnapshot.AnnouncementType.None;

            result = true;
            recordedLaunch.EndSimulationTime = BattleGlobals.Instance.SimulationTimeTotal;

            // Grove hits, and impacts with no struck object such as bare ground, skip penetration,
            // cover and damage entirely.
            if(!hitTreeWithProjectile && colliderGO != null) {

                Element elementHit = null;
                // Are we penetrating that armor
                if(munition.Penetrates((impactPos-recordedLaunch.LaunchPosition).magnitude, colliderGO, direction)) {

                    if(coverBuilding != null) {
                        // coverFactor is the chance that the building absorbs the round; 0.7 lets
                        // it through about 30% of the time. A 1000-unit ray on layer 11 then
                        // retargets the impact to the nearest element sheltering in that building,
                        // as flesh with softDamage.
                        if(UnityEngine.Random.value > coverBuilding.coverFactor) {
                            // See if we hit an element
                            float elementHitDistance = float.MaxValue;
							
							RaycastHit[] hits = Physics.RaycastAll(ray, 1000, 1 << 11);
                            for(int i = 0; i < hits.Length; ++i) {
                                if(hits[i].collider == null)
                                    continue;
	
                                RaycastHit hit = hits[i];
                                elementHit = Utility.GetComponentInParents(hit.collider.gameObject, typeof(Element)) as Element;

                                if(elementHit != null && elementHit.OccupiedBuilding == coverBuilding && hit.distance < elementHitDistance) {
                                    elementHitDistance = hit.distance;
                                    colliderGO = elementHit.gameObject;
                                    coverBuilding = null;
                                    impactType = ImpactSnapshot.ImpactType.HitFlesh;
                                    damage = munition.softDamage;
                                }
                            }
                        }
                    }
                    else {
                        // A direct hit on an element sheltering in a building becomes wood damage
                        // on that building when the occupant is invincible, and otherwise with
                        // probability coverFactor.
                        elementHit = Utility.GetComponentInParents(colliderGO, typeof(Element)) as Element;

                        if(elementHit != null && elementHit.OccupiedBuilding != null) {
                            if(elementHit.IsInvincible || UnityEngine.Random.value <= elementHit.OccupiedBuilding.coverFactor) {
                                impactType = ImpactSnapshot.ImpactType.HitWood;
                                damage = munition.softDamage;
                                colliderGO = elementHit.OccupiedBuilding.gameObject;
                                coverBuilding = elementHit.OccupiedBuilding;
                            }
                        }
                    }

                    // A Vehicle anywhere up the hierarchy makes this a metal penetration; the
                    // announcement is raised only for munitions flagged as significant.
                    if(Utility.GetComponentInParents(colliderGO, typeof(Vehicle)) != null) {
                        impactType = ImpactSnapshot.ImpactType.PenetrateMetal;
                        if(munition.significantRicochet || munition.significantNonPenetrate) {
                            announcementType = ImpactSnapshot.AnnouncementType.Penetrate;
                        }
                    }

                    // Damage is spread in order over the struck object's components. Each one with
                    // endurance takes a random 25–100% of the remaining damage, capped at its
                    // endurance. For example, damage 40, roll 0.5 and endurance 12 gives 10+15=25,
                    // capped to 12, leaving 28.
                    ElementComponent[] components = colliderGO.GetComponents<ElementComponent>();
                    if(components != null) {
                        foreach(ElementComponent c in components) {
                            if(c.endurance > 0) {
                                float componentDamage = 0.25f*damage + UnityEngine.Random.value*(0.75f*damage); // Slightly randomize component damage
                                if(componentDamage > c.endurance) {
                                    componentDamage = c.endurance;
                                }
                                
                                c.AbsorbDamage(componentDamage);
                                damage -= componentDamage;
                            }
                        }
                    }
                }
                else { // restitution
                    // A non-penetrating hit is announced only against infantry, guns and soft
                    // vehicles, and a ricochet takes precedence over a plain non-penetration.
                    elementHit = Utility.GetComponentInParents(colliderGO, typeof(Element)) as Element;
                    if(elementHit != null) {
                        if(elementHit.classification == Element.Classification.Infantry ||
                           elementHit.classification == Element.Classification.Gun ||
                           elementHit.classification == Element.Classification.SoftVehicle) {

                            if(munition.significantRicochet) {
                                announcementType = ImpactSnapshot.AnnouncementType.Ricochet;
                            }
                            else if(munition.significantNonPenetrate) {
                                announcementType = ImpactSnapshot.AnnouncementType.NoPenetrate;
                            }
                        }
                    }
                }
            }

            // The snapshot is credited to the firing element's id and the weapon, and stamped with
            // the current simulation time.
            ImpactSnapshot newImpactSnapshot = new ImpactSnapshot();
            newImpactSnapshot.announcementType = announcementType;
            newImpactSnapshot.SimulationObjectId = weapon.OwningElement.SimulationObjectId;
            newImpactSnapshot.WeaponId = weapon.WeaponId;
            newImpactSnapshot.impactPos = impactPos;
            newImpactSnapshot.impactTime = BattleGlobals.Instance.SimulationTimeTotal;
            newImpactSnapshot.munitionId = munition.id;
            newImpactSnapshot.impactType = impactType;

            // Crater
            if(munition.craterPrefab != null && newImpactSnapshot.impactType != ImpactSnapshot.ImpactType.HitWood) {
                munition.InstantiateCrater(newImpactSnapshot.impactPos, BattleGlobals.Instance.SimulationTimeTotal);
            }

            munition.HandleImpact(newImpactSnapshot.impactPos);

			if(munition.impactSuppressionRadius>0f){
				// The blast search covers layer 11 within impactSuppressionRadius of the impact
				// point.
				Collider[] colliders = Physics.OverlapSphere(newImpactSnapshot.impactPos, munition.impactSuppressionRadius, 1 << 11);
				for(int i = 0; i < colliders.Length; ++i) {
					if(colliders[i] == null)
						continue;
					Element suppressedElement = Utility.GetComponentInParents(colliders[i].gameObject, typeof(Element)) as Element;

					Vector3 offset = suppressedElement.xform.position - newImpactSnapshot.impactPos;
					offset.y = 0;
					float dist = offset.magnitude;
					// distFactor falls linearly from 1 at the impact to 0 at the radius, measured
					// flat because y was zeroed; with radius 10, an element 1.5 away gets 0.85.
					float distFactor = 1f - dist/munition.impactSuppressionRadius;

					if(distFactor>0.0f){

						//Kill infantry
						if(suppressedElement.classification == Element.Classification.Infantry){
							if(suppressedElement.OccupiedBuilding == null){
								// Infantry outside buildings die above 0.85 when prone or riding a
								// vehicle and above 0.75 otherwise; with radius 10, that is within
								// 1.5 and 2.5 units respectively.
								if(suppressedElement.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneIdle ||
									suppressedElement.BehaviorState == BehaviorStateSnapshot.BehaviorState.PronePanic ||
									suppressedElement.BehaviorState == BehaviorStateSnapshot.BehaviorState.ProneShooting ||
									suppressedElement.OccupiedVehicle != null
									){
									if(distFactor>0.85f){
										suppressedElement.BehaviorState = BehaviorStateSnapshot.BehaviorState.Dead;
									}
								}else{
									if(distFactor>0.75f){
										suppressedElement.BehaviorState = BehaviorStateSnapshot.BehaviorState.Dead;
									}
								}
							}
						}

						//Disable vehicle
						else if(suppressedElement.classification == Element.Classification.Gun){if(distFactor>0.9f){
							// Guns are hit only above 0.9, and then only through propulsion, which
							// takes a random 0–100.
							Vehicle vehicle = suppressedElement.GetComponent<Vehicle>();
							//Mobile AT Gun
							if (vehicle.Propulsion != null) {
								vehicle.Propulsion.AbsorbDamage (UnityEngine.Random.value * 100f);
							}
						}}else{if(distFactor>0.8f){
							// Every other classification is hit above 0.8: propulsion takes a
							// random 0–100 if present, otherwise each child component takes its
							// own random 0–100.
							Vehicle vehicle = suppressedElement.GetComponent<Vehicle>();
							//Mobile weapon
							if (vehicle.Propulsion != null) {
								vehicle.Propulsion.AbsorbDamage (UnityEngine.Random.value * 100f);
							//Immobile weapon
							} else {
								ElementComponent[] ElementComponents=vehicle.GetComponentsInChildren<ElementComponent>();
								for(int j=0; j<ElementComponents.Length; j++){
									ElementComponents[j].AbsorbDamage (UnityEngine.Random.value * 100f);
								}
							}
						}}
						// Blast suppression scales with distFactor squared, so 0.5 gives a quarter
						// of impactSuppressionAmount. It reaches infantry on foot or crewing a gun
						// on either side.
						if(suppressedElement.classification == Element.Classification.Infantry){
							if((suppressedElement.OccupiedVehicle == null || suppressedElement.OccupiedVehicle.Element.classification == Element.Classification.Gun)){
								suppressedElement.Suppress(distFactor*distFactor*munition.impactSuppressionAmount);
							}
						}
					}
				}
			}
			
            weapon.AddImpactSnapshot(newImpactSnapshot);
            finalPos = newImpactSnapshot.impactPos;

            // Duration uses the position at the start of this step, because position is not
            // advanced on impact, so the final partial step is left out.
            shotSnapshot.duration = (shotSnapshot.origin - position).magnitude/speed;
            if(shotSnapshot.duration < 0f){
                shotSnapshot.duration = 0;
            }
        }
        else { // record no hit/cover end points
			
            // With no impact the round moves the full step, and the next call starts from here.
            position = position + direction*distanceToTravel;
			
            finalPos = position;
        }


        // A 5-radius sphere swept from the step start to the impact or new position suppresses
        // enemy infantry by a flat 0.1 each step, but only those on foot or crewing a gun.
        RaycastHit[] suppressionTargetHits = Physics.SphereCastAll(startPos, 5f, direction, (finalPos-startPos).magnitude, 1 << 11);
        for(int i = 0; i < suppressionTargetHits.Length; ++i) {
            if(suppressionTargetHits[i].collider == null)
                continue;
            RaycastHit hit = suppressionTargetHits[i];
            if(hit.collider!=null){
                Element suppressedElement=Utility.GetComponentInParents(hit.collider.gameObject, typeof(Element)) as Element;
                if(suppressedElement!=null && (suppressedElement.classification == Element.Classification.Infantry && shooterElement.Force!=suppressedElement.Force)){
                    if((suppressedElement.OccupiedVehicle == null || suppressedElement.OccupiedVehicle.Element.classification == Element.Classification.Gun)){
                        suppressedElement.Suppress(0.1f);
                    }
                }
            }
        }


        // True only on the step that recorded an impact.
        return result;
    }

}
