// The battlefield of a battle scene, made in code from Resources/Battlefield.txt (or the scenario's own file, as
// Resources/Bootcamp.txt) as the scripts look it up:
// the ground, buildings, victory locations, deployment zones and both forces' units, each assembled from its
// components with the inspector fields the scripts read, and blank placeholder art.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Builds the battlefield of a battle scene from a text resource of records, one per line, each
/// handled by its first word. Build resets the per-build state, then walks the records in order.
/// The ground record must come before anything placed, because Place reads the heightfield that
/// Ground sets. Weapon records must come before any team, observer or vehicle that names them,
/// because Arm looks them up by name. The unit builders share the helpers Unit, Arm, Selectable,
/// Child and Place, and Apply copies each record's trailing name=value words onto component fields
/// by reflection.
/// </summary>
public static class Units
{
	// Every clip Soldier plays by name, the random idle and death variants included.
	static readonly string[] Clips = {
		"BinocKneelIdle", "CloseAssault", "CowerIdle", "GunCrewFire", "GunCrewKneelIdle", "GunCrewReload", "KneelIdle", "KneelShoot",
		"LightJog", "ProneCower", "ProneIdle", "ProneShoot", "StandIdleLooking", "StandIdleNormal", "StandShoot", "TransportDeath1",
		"TransportDrive", "TransportIdle", "TransportMGFire", "TransportMGIdle", "Walk", "WalkSlow", "ShotInChest", "QuickDeath", "DeathDrop"
	};
	/// <summary>
	/// Metres between neighbouring men in a team's line.
	/// </summary>
	const float Spacing = 4f;

	static Heightfield heightfield;
	static TextAsset behaviorTree;
	static Dictionary<string, string[]> weapons;
	/// <summary>
	/// Numbers buildings from 1 in record order; Build resets it, so ids restart with each
	/// battlefield.
	/// </summary>
	static int buildingId;
	/// <summary>
	/// One prefab, made in Build, that every weapon uses for both of its hit emitter fields.
	/// </summary>
	static GameObject hitEmitterPrefab;

	// Builds the battlefield, the same for every scenario without a file of its own, and returns its ground for
	// BattleGlobals.Heightfield.
	public static Heightfield Build (string scenario)
	{
		behaviorTree = (TextAsset)Resources.Load ("ArmorBehavior");
		weapons = new Dictionary<string, string[]> ();
		buildingId = 0;
		hitEmitterPrefab = Engine.CreatePrefab ("HitEmitter");
		hitEmitterPrefab.AddComponent<ParticleEmitter> ();
		// The scene "BootcampLowQuality" looks for the resource "Bootcamp" and falls back to
		// "Battlefield" when that load returns null. Blank and "#" lines are dropped before
		// indexing, so the rows a ground record counts are kept lines only.
		string[] lines = ((TextAsset)(Resources.Load (scenario.Replace ("LowQuality", "")) ?? Resources.Load ("Battlefield"))).text.Split ('\n').Select (l => l.Trim ()).Where (l => l.Length > 0 && !l.StartsWith ("#")).ToArray ();
		for (int i = 0; i < lines.Length; i++) {
			// A null separator splits on any whitespace.
			string[] w = lines [i].Split ((char[])null, StringSplitOptions.RemoveEmptyEntries);
			switch (w [0]) {
			case "ground":
				// The ground record's fourth word is its row count. The next that many lines are
				// height rows; they are handed over and skipped. For example, "ground 2 64 32 0"
				// consumes the following 32 lines.
				Ground (w, lines.Skip (i + 1).Take ((int)F (w [3])).ToArray ());
				i += (int)F (w [3]);
				break;
			case "bridge":
				// The record is bridge x1 z1 x2 z2 height, giving a box between the two corners,
				// from y 0 up to the height. For example, "bridge 10 20 14 30 3" gives centre (12,
				// 1.5, 25) and size (4, 3, 10). The array is rebuilt with the box appended.
				heightfield.bridges = heightfield.bridges.Concat (new[] { new Bounds (new Vector3 ((F (w [1]) + F (w [3])) / 2, F (w [5]) / 2, (F (w [2]) + F (w [4])) / 2), new Vector3 (F (w [3]) - F (w [1]), F (w [5]), F (w [4]) - F (w [2]))) }).ToArray ();
				break;
			case "building":
				Building (w);
				break;
			case "victory":
				GameObject location = Place (new GameObject (w [1]), F (w [2]), F (w [3]), 0);
				Apply (location, w, location.AddComponent<VictoryLocation> ());
				break;
			case "zone":
				// The record is zone force x1 z1 x2 z2. The box is centred between the corners and
				// is 50 high, on the layer that ordinary raycasts skip.
				GameObject zone = Place (new GameObject ("Deployment zone " + w [1]), (F (w [2]) + F (w [4])) / 2, (F (w [3]) + F (w [5])) / 2, 0);
				zone.layer = LayerMask.NameToLayer ("Ignore Raycast");
				zone.AddComponent<BoxCollider> ().size = new Vector3 (F (w [4]) - F (w [2]), 50, F (w [5]) - F (w [3]));
				zone.AddComponent<DeploymentZone> ().forceIndex = (int)F (w [1]);
				break;
			case "weapon":
				// The whole record is kept by name for Arm. A later record with the same name
				// replaces the earlier one.
				weapons [w [1]] = w;
				break;
			case "team":
				Team (w);
				break;
			case "observer":
				Observer (w);
				break;
			case "vehicle":
				Vehicle (w);
				break;
			case "tutorial":
				// read by BootcampScene
				break;
			// An unknown record is logged and skipped; the remaining records are still read.
			default:
				Debug.LogError ("Battlefield: unknown record " + w [0]);
				break;
			}
		}
		return heightfield;
	}

	// The heightfield, and an engine Terrain with the same heights; a flat ground collider takes the setup drags.
	static void Ground (string[] w, string[] rows)
	{
		GameObject go = new GameObject ("Terrain");
		heightfield = go.AddComponent<Heightfield> ();
		heightfield.cellSize = F (w [1]);
		heightfield.numColumns = (int)F (w [2]);
		heightfield.numRows = (int)F (w [3]);
		heightfield.waterLevel = F (w [4]);
		// The heights run row by row, numColumns values per row, across all the rows handed in.
		heightfield.heights = rows.SelectMany (r => r.Split ((char[])null, StringSplitOptions.RemoveEmptyEntries)).Select (F).ToArray ();
		// Terrain heights are fractions of top, and top is at least 1. With a highest value of 25,
		// a height of 10 becomes 0.4 and the terrain is 25 high. Negative heights are clamped to
		// 0.
		float top = Math.Max (1, heightfield.heights.Max ());
		float[,] samples = new float[heightfield.numRows, heightfield.numColumns];
		for (int i = 0; i < heightfield.heights.Length; i++) {
			samples [i / heightfield.numColumns, i % heightfield.numColumns] = Math.Max (0, heightfield.heights [i]) / top;
		}
		TerrainData data = new TerrainData { heightmapResolution = heightfield.numColumns, size = new Vector3 (heightfield.Width, top, heightfield.Length) };
		data.SetHeights (0, 0, samples);
		go.AddComponent<Terrain> ().terrainData = data;
		GameObject ground = Child (go, "Ground", new Vector3 (heightfield.Width / 2, -0.5f, heightfield.Length / 2));
		ground.layer = 10;
		// The collider is 1 thick with its centre at -0.5, so its top face lies at y 0, on layer
		// 10.
		ground.AddComponent<BoxCollider> ().size = new Vector3 (heightfield.Width, 1, heightfield.Length);
	}

	// building <name> <x> <z> <width> <depth> <height> <slots>
	static void Building (string[] w)
	{
		float width = F (w [4]), depth = F (w [5]), height = F (w [6]);
		GameObject go = Place (new GameObject (w [1]), F (w [2]), F (w [3]), 0);
		go.layer = LayerMask.NameToLayer ("Building");
		// The walls run from the ground up to the record's height, and their centre doubles as the
		// aim point.
		BoxCollider walls = go.AddComponent<BoxCollider> ();
		walls.size = new Vector3 (width, height, depth);
		walls.center = new Vector3 (0, height / 2, 0);
		Building building = go.AddComponent<Building> ();
		building.aimPoint = walls.center;
		building.id = ++buildingId;
		// The doors stand 1.5 beyond each face across the depth.
		Child (go, "Door 1", new Vector3 (0, 0, depth / 2 + 1.5f)).AddComponent<BuildingEntry> ();
		Child (go, "Door 2", new Vector3 (0, 0, -depth / 2 - 1.5f)).AddComponent<BuildingEntry> ();
		int slots = (int)F (w [7]);
		for (int i = 0; i < slots; i++) {
			// Slots pair up across the depth, even ones at +depth/4 and odd ones at -depth/4, with
			// pairs spread over 80% of the width. With 4 slots, (slots+1)/2 is 2: slots 0 and 1
			// sit at x = -0.2 width, and slots 2 and 3 at +0.2 width.
			OccupationSlot slot = Child (go, "Slot " + (i + 1), new Vector3 (width * 0.8f * ((i / 2 + 0.5f) / ((slots + 1) / 2) - 0.5f), 0, i % 2 == 0 ? depth / 4 : -depth / 4)).AddComponent<OccupationSlot> ();
			slot.index = slot.priority = i;
		}
		// Applied last, so the record's name=value words replace the defaults set above.
		Apply (go, w, building);
	}

	// team <force> <name> <x> <z> <facing> <men> <weapons>: a group of soldiers in a line, the first one leading.
	static GameObject Team (string[] w)
	{
		GameObject group = Place (new GameObject (w [2]) { tag = "Group" }, F (w [3]), F (w [4]), F (w [5]));
		group.AddComponent<Group> ();
		// This is the facing turned a quarter clockwise. Facing north (0,0,1) gives right as east
		// (1,0,0).
		Vector3 facing = group.transform.forward, right = new Vector3 (facing.z, 0, -facing.x);
		int men = (int)F (w [6]);
		for (int i = 0; i < men; i++) {
			// The men alternate outward from the centre. Man 0 stands at 0, then +4, -4, +8, -8
			// along right.
			Vector3 pos = group.transform.position + right * (Spacing * ((i + 1) / 2) * (i % 2 == 1 ? 1 : -1));
			GameObject man = Man (group, w [2] + " " + (i + 1), pos, facing, (int)F (w [1]), w [7]);
			// Every component of the man is offered each word. A warning comes only when none of
			// them has that field.
			Apply (man, w, man.GetComponents<Component> ());
			// isDedicatedCrew can come from the record through Apply; men with it set get no
			// BasicElementAI.
			if (!man.GetComponent<Soldier> ().isDedicatedCrew) {
				man.AddComponent<BasicElementAI> ();
			}
		}
		return group;
	}

	static GameObject Man (GameObject group, string name, Vector3 pos, Vector3 facing, int force, string weaponNames)
	{
		// Place sets the world position, so being a child of the group does not shift the man.
		GameObject go = Place (Child (group, name, Vector3.zero), pos.x, pos.z, 0);
		Element element = Unit (go, force, group.name, Element.Classification.Infantry, Weapon.TargetType.Infantry, facing, 1.2f);
		go.AddComponent<ElementComponent> ().componentName = "Soldier";
		go.AddComponent<CollisionManager> ().materialType = CollisionManager.MaterialType.Flesh;
		Soldier soldier = go.AddComponent<Soldier> ();
		Animation animation = Child (go, "Model", Vector3.zero).AddComponent<Animation> ();
		foreach (string clip in Clips) {
			animation.AddClip (new AnimationClip { length = 1, wrapMode = clip.Contains ("Idle") || clip.StartsWith ("Walk") || clip == "LightJog" ? WrapMode.Loop : WrapMode.Once }, clip);
		}
		soldier.bipedAnimations = new[] { animation };
		soldier.standingCollider = Box (go, "Standing", new Vector3 (0.6f, 1.8f, 0.4f));
		soldier.kneelingCollider = Box (go, "Kneeling", new Vector3 (0.6f, 1.1f, 0.6f));
		soldier.proneCollider = Box (go, "Prone", new Vector3 (0.6f, 0.4f, 1.8f));
		// One blank clip array is shared by all six fields.
		soldier.moveClips = soldier.moveFastClips = soldier.panicClips = soldier.rallyClips = soldier.spotClips = soldier.suppressionClips = Blank ();
		// The names are comma-separated, and each gets its own child. A name with no weapon record
		// makes the lookup in Arm throw.
		foreach (string weaponName in weaponNames.Split (',')) {
			Weapon weapon = Arm (Child (go, weaponName, Vector3.zero), weaponName, new Vector3 (0, 1.4f, 0.3f));
			// These are set after Arm, so they replace any value the weapon record gave these two
			// fields.
			weapon.lowLocalPosition = new Vector3 (0, 0.9f, 0.3f);
			weapon.proneLocalPosition = new Vector3 (0, 0.3f, 0.5f);
		}
		Selectable (go, 1.5f, 1f);
		go.AddComponent<SetupPositioner> ();
		go.AddComponent<DeadReckoner> ();
		go.AddComponent<DeadReckonBroadcaster> ();
		return go;
	}

	// observer: a team whose leader calls the fire of a battery off the map.
	static void Observer (string[] w)
	{
		// An observer record carries the battery's weapon as its ninth word. Dropping that word
		// leaves a team record, with the team's weapons still in the eighth.
		GameObject team = Team (w.Take (8).Concat (w.Skip (9)).ToArray ());
		GameObject go = Place (new GameObject (w [2] + " Battery"), -2000, -2000, 0);
		// A soft vehicle rather than a gun: the scripts take every gun for one with a crew in its Vehicle.
		Unit (go, (int)F (w [1]), go.name, Element.Classification.SoftVehicle, Weapon.TargetType.Soft, Vector3.forward, 0);
		SupportBattery battery = go.AddComponent<SupportBattery> ();
		Arm (go, w [8], Vector3.zero);
		// Child 0 is the first man built, who stands at the line's centre.
		team.transform.GetChild (0).gameObject.AddComponent<ForwardObserver> ().batteries = new[] { battery };
	}

	// vehicle <force> <name> <x> <z> <facing> <weapons> <seats> <parts>
	static void Vehicle (string[] w)
	{
		GameObject go = Place (new GameObject (w [2]), F (w [3]), F (w [4]), 0);
		go.layer = LayerMask.NameToLayer ("Soldier");
		// Place is given facing 0, and Unit then turns the vehicle to the record's facing.
		Element element = Unit (go, (int)F (w [1]), w [2], Element.Classification.Vehicle, Weapon.TargetType.Armor, Facing (F (w [5])), 1.5f);
		go.AddComponent<Armor> ();
		go.AddComponent<CollisionManager> ().materialType = CollisionManager.MaterialType.Metal;
		BoxCollider hull = go.AddComponent<BoxCollider> ();
		hull.size = new Vector3 (3, 2.5f, 6);
		hull.center = new Vector3 (0, 1.25f, 0);
		string[] parts = w [8].Split (',');
		foreach (string part in parts) {
			ElementComponent component = go.AddComponent<ElementComponent> ();
			component.componentName = part;
			// The first listed part is vital, as is any part with the same name.
			component.isVital = part == parts [0];
			component.damageEffectType = ElementComponent.DamageEffectType.MechanicalDamage;
		}
		Vehicle vehicle = go.AddComponent<Vehicle> ();
		GameObject turret = Child (go, "Turret", new Vector3 (0, 2, 0));
		vehicle.turret = turret.transform;
		foreach (string weaponName in w [6].Split (',')) {
			Arm (Child (turret, weaponName, Vector3.zero), weaponName, new Vector3 (0, 0, 2));
		}
		Selectable (go, 4f, 1.5f);
		go.AddComponent<SetupPositioner> ();
		go.AddComponent<DeadReckoner> ();
		go.AddComponent<DeadReckonBroadcaster> ();
		ArmorAgent agent = go.AddComponent<ArmorAgent> ();
		agent.behaviorTree = behaviorTree;
		agent.scriptedWaypoints = new List<ScriptedWaypoint> ();
		agent.scriptedSetupPositions = new List<ScriptedSetupPosition> ();
		agent.scriptedTargets = new List<ScriptedTarget> ();
		// This runs before the seats are made, so a classification=Gun word turns the seats into
		// gun crew places.
		Apply (go, w, go.GetComponents<Component> ());
		// A gun's crew serve it from behind; passengers ride in the back, the first one driving.
		int seats = (int)F (w [7]);
		for (int i = 0; i < seats; i++) {
			// Seats go two abreast, rows of two stepping back 1 each. Seat 0 is at (-0.6, 1, -1),
			// seat 1 at (0.6, 1, -1), and seat 2 at (-0.6, 1, -2).
			OccupationSlot slot = Child (go, "Seat " + (i + 1), new Vector3 ((i % 2 - 0.5f) * 1.2f, 1, -1 - i / 2)).AddComponent<OccupationSlot> ();
			slot.index = slot.priority = i;
			if (element.classification == Element.Classification.Gun) {
				slot.defaultBehaviorState = i == 0 ? BehaviorStateSnapshot.BehaviorState.GunCrewShooting : BehaviorStateSnapshot.BehaviorState.GunCrewLoading;
				slot.isFixedFacing = true;
			} else if (i == 0) {
				slot.defaultBehaviorState = BehaviorStateSnapshot.BehaviorState.PassengerDrive;
			}
		}
	}

	// The parts every unit has: its record and facing; and on the map its icon, visibility and spotting.
	static Element Unit (GameObject go, int force, string typeName, Element.Classification classification, Weapon.TargetType targetType, Vector3 facing, float height)
	{
		Element element = go.AddComponent<Element> ();
		// The force number serves as both force index and player id.
		element.forceIndex = element.playerId = force;
		element.classification = classification;
		element.targetType = targetType;
		element.elementTypeName = typeName;
		element.aimPoint = new Vector3 (0, height, 0);
		go.AddComponent<OrientableItem> ().facing = facing;
		// This overrides whatever turn Place gave the object.
		go.transform.LookAt (go.transform.position + facing, Vector3.up);
		// Only units on the map, meaning a height above 0, get an icon, visibility and spotting.
		if (height > 0) {
			GameObject icon = new GameObject (go.name + " Icon");
			icon.AddComponent<UISprite> ().spriteName = classification.ToString ();
			element.icon = icon.AddComponent<UIButtonAdapter> ();
			go.AddComponent<VisibilityManager> ();
			// The spotting offset is 0.4 above the aim point.
			go.AddComponent<Spotter> ().spottingOffset = new Vector3 (0, height + 0.4f, 0);
		}
		return element;
	}

	// A weapon and its round on an object; the record's fields set both.
	static Weapon Arm (GameObject go, string weaponName, Vector3 localPosition)
	{
		Weapon weapon = go.AddComponent<Weapon> ();
		Munition munition = go.AddComponent<Munition> ();
		munition.weapon = weapon;
		munition.id = 1;
		munition.munitionName = weaponName;
		// All three positions start equal; Man moves the low and prone ones afterwards.
		weapon.localPosition = weapon.lowLocalPosition = weapon.proneLocalPosition = localPosition;
		weapon.shootEmitter = Child (go, "ShootEmitter", Vector3.zero).AddComponent<ParticleEmitter> ();
		weapon.projectileEmitter = Child (go, "ProjectileEmitter", Vector3.zero).AddComponent<ParticleEmitter> ();
		weapon.metalHitEmitterPrefab = weapon.genericHitEmitterPrefab = hitEmitterPrefab;
		weapon.shootAudioSource = go.AddComponent<AudioSource> ();
		weapon.shootAudioSource.clip = new AudioClip ();
		weapon.shootClips = weapon.hitEarthSounds = weapon.hitMetalSounds = weapon.hitWoodSounds = weapon.penetrateMetalSounds = Blank ();
		// The weapon record's words go to both components, and a field present on both is set on
		// both.
		Apply (go, weapons [weaponName], weapon, munition);
		return weapon;
	}

	// The selection sphere and the two markers a selected unit shows.
	static void Selectable (GameObject go, float radius, float height)
	{
		// The sphere is raised by the given height above the unit's origin.
		SphereCollider selection = Child (go, "Selection", new Vector3 (0, height, 0)).AddComponent<SphereCollider> ();
		selection.radius = radius;
		go.AddComponent<SelectableItem> ().selectionCollider = selection;
		Child (go, "SelectionIndicator", Vector3.zero).AddComponent<SelectorBase> ();
		Child (go, "SelectionAlertIndicator", Vector3.zero).AddComponent<SelectorBase> ();
	}

	static BoxCollider Box (GameObject go, string name, Vector3 size)
	{
		GameObject child = Child (go, name, Vector3.zero);
		child.layer = LayerMask.NameToLayer ("Soldier");
		BoxCollider box = child.AddComponent<BoxCollider> ();
		box.size = size;
		// The centre is raised half the height, so the box stands on the object's feet.
		box.center = new Vector3 (0, size.y / 2, 0);
		return box;
	}

	static AudioClip[] Blank ()
	{
		return new[] { new AudioClip () };
	}

	static GameObject Child (GameObject parent, string name, Vector3 localPosition)
	{
		GameObject child = new GameObject (name);
		// The parent is set first, so the local position is measured from it.
		child.transform.parent = parent.transform;
		child.transform.localPosition = localPosition;
		return child;
	}

	// Stands the object on the ground at (x, z), turned to the facing.
	static GameObject Place (GameObject go, float x, float z, float facing)
	{
		// The height comes from the heightfield, so this needs the ground record already read.
		go.transform.position = new Vector3 (x, heightfield.GetElevation (x, z), z);
		go.transform.LookAt (go.transform.position + Facing (facing), Vector3.up);
		return go;
	}

	// Degrees clockwise from north as a ground direction.
	static Vector3 Facing (float degrees)
	{
		// Zero degrees gives (0,0,1) along +z; 90 degrees gives (1,0,0) along +x.
		double a = degrees * Math.PI / 180;
		return new Vector3 ((float)Math.Sin (a), 0, (float)Math.Cos (a));
	}

	// Sets each name=value of the record on every one of the components with a public field (or property) of that name.
	static void Apply (GameObject go, string[] record, params Component[] components)
	{
		foreach (string word in record.Where (x => x.Contains ("="))) {
			// The word splits at its first '=', so the value may itself contain '='.
			string name = word.Substring (0, word.IndexOf ('=')), value = word.Substring (name.Length + 1);
			bool found = false;
			foreach (Component component in components) {
				FieldInfo field = component.GetType ().GetField (name, BindingFlags.Public | BindingFlags.Instance);
				PropertyInfo property = component.GetType ().GetProperty (name, BindingFlags.Public | BindingFlags.Instance);
				// A field wins over a property; a property without a setter is ignored.
				Type type = field != null ? field.FieldType : property != null && property.CanWrite ? property.PropertyType : null;
				if (type != null) {
					// Enums parse by member name, and an unknown name throws. Other values go
					// through Convert with the invariant culture, so "150.5" becomes a float
					// 150.5.
					object v = type.IsEnum ? Enum.Parse (type, value) : Convert.ChangeType (value, type, CultureInfo.InvariantCulture);
					if (field != null) {
						field.SetValue (component, v);
					} else {
						property.SetValue (component, v);
					}
					found = true;
				}
			}
			if (!found) {
				Debug.LogWarning ("Battlefield: " + go.name + " has no field " + name);
			}
		}
	}

	/// <summary>
	/// Parsing uses the invariant culture so that "2.5" reads the same on any locale. Counts and
	/// indexes are floats here, truncated by casts at their callers.
	/// </summary>
	static float F (string word)
	{
		return float.Parse (word, CultureInfo.InvariantCulture);
	}
}
