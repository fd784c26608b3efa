/*
 * Defines one ammunition type and simulates its projectiles. SpawnProjectile creates and shoots a
 * Projectile and adds it to a live list. Each SimulationUpdate advances that list and drops
 * projectiles that report an impact. Penetrates judges a hit against the target's armor by
 * quadrant and distance, while HandleImpact and InstantiateCrater pass impacts on to the camera,
 * explosion snapshots and craters. weapon must be set before OwningElement or crater creation is
 * used.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// A (Recreation) ammunition defintion
/// </summary>
public class Munition : MonoBehaviour, ISimulator {
	
	//DATA MODEL
	public string munitionName;
	public int id;
	public float projectileSpeed;
	public int armorPriority;
	public int infantryPriority;
	public int buildingPriority;
	public float penetration;
	public float softDamage;
	public float hardDamage;
	public int numAvailable;
	
	public float armorThreatLevel;
	public float infantryThreatLevel;
	public float softVehicleThreatLevel;
	public float buildingThreatLevel;
	
	//RUNTIME DATA
	private List<Projectile> projectiles = new List<Projectile>();
	private List<Projectile> impactedProjectiles = new List<Projectile>();
	
	//OWNING DATA EXTERNAL TO MUNITION
	public Weapon weapon;
	
	//PREFAB REFERENCES
	public GameObject genericHitEmitterPrefab;
	public bool hitEmittersFaceShot;
	public AudioClip[] penetrateMetalSounds;
	public AudioClip[] hitMetalSounds;
	public AudioClip[] hitWoodSounds;
	public AudioClip[] hitEarthSounds;
	public float impactSoundMinDistance;
	public float impactSoundMaxDistance;
	
	//EXPLOSION FACTORS
	public float craterRadius;
	public GameObject craterPrefab;
	public float explosionForceFactor;
	public bool significantRicochet;
	public bool significantNonPenetrate;
	public bool suffersPenetrationLoss;
	
	public float impactSuppressionRadius;
	public float impactSuppressionAmount;
	
    #region ISimulator implementation
    /// <summary>
    /// Only the Update step is requested, so SimulationUpdate does the work and the other hooks
    /// stay empty.
    /// </summary>
    public SimulationStep Steps {
        get { return SimulationStep.Update; }
    }
    
    public void SimulationEarlyUpdate()
    {
    }

    public void SimulationLateUpdate()
    {
    }

    public void SimulationEarliestUpdate()
    {
    }

    public Element OwningElement
    {
        get { return weapon.OwningElement; }
    }

    public bool isAffectedByTrees=true;
    
    public void SimulationUpdate()
    {
        if (projectiles.Count > 0)
        {
            // Projectile.SimulationUpdate returns true on impact; removal waits until after the
            // loop because changing projectiles inside this foreach would break the enumerator.
            foreach (Projectile p in projectiles)
            {
                bool impacted = p.SimulationUpdate();
                if (impacted)
                {
                    impactedProjectiles.Add(p);
                }
            }
            
            foreach (Projectile p in impactedProjectiles)
            {
                projectiles.Remove(p);
            }
            impactedProjectiles.Clear();
        }
    }
    #endregion

    #region instance methods


    /// <summary>
    /// Called on Fire effect by Weapon, instantiates a actual bullet object and inits it
    /// </summary>
    public Projectile SpawnProjectile(Vector3 source, Vector3 direction, ShotSnapshot shotSnapshot, Weapon weapon, Element element) {
        Projectile projectile = new Projectile();
        projectile.Shoot(this, source, direction, shotSnapshot, weapon, element);
        
        projectiles.Add(projectile);
        return projectile;
    }

    public void InstantiateCrater(Vector3 pos, float birthTime) {
        if(!BattleGlobals.Instance.IsTerribleQuality)
        {
            if(craterPrefab == null)
            {Debug.LogWarning("No crater prefab for munition "+munitionName+" on "+weapon.OwningElement.gameObject.name);}
            else
            {
                GameObject craterObject = (GameObject)Instantiate(craterPrefab, pos, Quaternion.identity);
                // The crater prefab must carry a TimedVisibility component, which receives the
                // caller's impact time.
                craterObject.GetComponent<TimedVisibility>().birthTime = birthTime;
                
                if(Globals.Instance.IsHost)
                {
                    // Only the host records craters, keyed by owning element, weapon id and this
                    // munition's id.
                    BattleGlobals.Instance.RecordCrater(weapon.OwningElement, weapon.WeaponId, id,  pos,  birthTime  );
                }
            }
        }
    }
    
    public void HandleImpact(Vector3 pos)
    {
        // Munitions without a positive force factor produce no explosion; in realtime the camera
        // controller reacts at once, otherwise a snapshot stamped with total simulation time is
        // recorded.
        if(explosionForceFactor > 0)
        {
            if(Globals.Instance.IsRealtime)
            {
                BattleGlobals.Instance.CameraController.HandleExplosion(pos, explosionForceFactor);
            }
            else
            {
                ExplosionSnapshot snapshot = new ExplosionSnapshot();
                snapshot.Time = BattleGlobals.Instance.SimulationTimeTotal;
                snapshot.Position = pos;
                snapshot.ForceFactor = explosionForceFactor;
                BattleGlobals.Instance.RecordExplosionSnapshot(snapshot);
            }
        }
    }

    /// <summary>
    /// returns whether the shot penetrates the target's armor
    /// </summary>
    public bool Penetrates(float distanceTravelled, GameObject target, Vector3 direction) {
        // Targets without an Armor component are always penetrated.
        bool result = true;
        Armor armorData = target.GetComponent<Armor>();
        if(armorData != null)
        {
            // Reverses the shot into target-local space and flattens it, so a frontal hit has z
            // near 1; a purely vertical shot flattens to zero and counts as Front.
            Vector3 normalDirection = target.transform.InverseTransformDirection(-direction);
            normalDirection.y = 0;
            normalDirection = normalDirection.normalized;
            
            Quadrant impactQuadrant = Quadrant.Front;
            // 0.7 is close to sin 45°, so local (0.8, 0, 0.6) is Side and (0.3, 0, -0.95) is Rear.
            if(Mathf.Abs(normalDirection.x) > .7f)
            {
                impactQuadrant = Quadrant.Side;
            }
            else if(normalDirection.z < 0)
            {
                impactQuadrant = Quadrant.Rear;
            }
            
            float penLocal = penetration;
            
            if(suffersPenetrationLoss)
            {
                // Loss starts past 50 units, since below that range clamps to 1 and Log gives 0;
                // at 1000 units range is 39, loss ≈ 6 × 3.66 ≈ 22, so penetration 100 becomes
                // about 78, never below half.
                float range = distanceTravelled * 0.04f - 1;
                if(range < 1)
                {
                    range = 1;
                }
                penLocal -= Mathf.Log(range) * 6f;
            
                if(penLocal < penetration * .5f)
                {
                    penLocal = penetration * .5f;
                }
            }
            
            // Random.value * .5 - .5 lies in [-0.5, 0], so penetration drops by up to 5% and never
            // rises.
            penLocal += penLocal * (UnityEngine.Random.value * .5f - .5f) * .1f;
            
            float armor = armorData.armorFront;
            if(impactQuadrant == Quadrant.Side)
            {
                armor = armorData.armorSide;
            }
            else if(impactQuadrant == Quadrant.Rear)
            {
                armor = armorData.armorRear;
            }
            
            // Strictly greater: penetration equal to the quadrant's armor fails.
            result = penLocal > armor;
        }
        return result;
    }
    
    private const float quadrantSize = 45f;
    private const float twoQuadrantSize = 90f;

    public enum Quadrant
    {
        Front,
        Side,
        Rear,
        Top,
		None
    }
    
    /// <summary>
    /// Above 90 degrees is Front, above 45 up to 90 is Side, otherwise Rear; e.g. 30 → Rear, 60 →
    /// Side, 120 → Front.
    /// </summary>
    private Quadrant GetQuadrantForAbsoluteAngle(float degrees)
    {
        Quadrant result = Quadrant.Rear;
            
        if(degrees > quadrantSize)
        {
            if(degrees > twoQuadrantSize) 
            {
                result = Quadrant.Front;
            }
            else
            {
                result = Quadrant.Side;
            }
        }
        return result;
    }
    #endregion
}
