// The Bootcamp battle's tutorial, made in code as the scripts look it up: Tutorial and BootcampTutorial on one object
// with their sound, gesture hint, narration label and target marker, blank placeholder clips and textures, and the
// units and buildings their fields name, as the tutorial records of Resources/Bootcamp.txt list them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using static MenuScene;

public static class BootcampScene
{
	// Minutes the tutorial's battle lasts in real time.
	const int Minutes = 30;

	public static void Build (BattleGlobals battle)
	{
		battle.turnsRemaining = Minutes;
		GameObject go = new GameObject ("Tutorial");
		go.AddComponent<AudioSource> ();
		Tutorial tutorial = go.AddComponent<Tutorial> ();
		BootcampTutorial bootcamp = go.AddComponent<BootcampTutorial> ();
		foreach (Component component in new Component[] { tutorial, bootcamp }) {
			foreach (FieldInfo field in component.GetType ().GetFields (BindingFlags.Public | BindingFlags.Instance)) {
				if (field.FieldType == typeof(AudioClip)) {
					field.SetValue (component, new AudioClip { name = field.Name });
				} else if (field.FieldType == typeof(AudioClip[])) {
					field.SetValue (component, new[] { new AudioClip { name = field.Name } });
				} else if (field.FieldType == typeof(Texture2D)) {
					field.SetValue (component, new Texture2D { name = field.Name });
				}
			}
		}
		tutorial.gestureGuiTexture = Child (go, "Gesture").AddComponent<GUITexture> ();
		tutorial.narrationLabel = Child (go, "Narration").AddComponent<UILabel> ();
		Child (go, "TutorialTarget").AddComponent<TutorialTarget> ();
		List<GameObject> hiddenObjects = new List<GameObject> ();

		// tutorial <field> <object>[,<object>...] [hidden]: the objects the field names; hidden ones wait, inactive, for
		// the tutorial to bring them on.
		foreach (string line in ((TextAsset)Resources.Load ("Bootcamp")).text.Split ('\n').Where (l => l.StartsWith ("tutorial "))) {
			List<string> w = line.Trim ().Split (' ').ToList ();
			bool hidden = w.Last () == "hidden";
			GameObject[] objects = string.Join (" ", w.Skip (2).Take (w.Count - (hidden ? 3 : 2))).Split (',').Select (GameObject.Find).ToArray ();
			FieldInfo field = typeof(BootcampTutorial).GetField (w [1]);
			Type type = field.FieldType.IsArray ? field.FieldType.GetElementType () : field.FieldType;
			Array values = Array.CreateInstance (type, objects.Length);
			for (int i = 0; i < objects.Length; i++) {
				values.SetValue (type == typeof(GameObject) ? (object)objects [i] : objects [i].GetComponentsInChildren<Component> ().First (type.IsInstanceOfType), i);
			}
			field.SetValue (bootcamp, field.FieldType.IsArray ? values : values.GetValue (0));
			hiddenObjects.AddRange (hidden ? objects : new GameObject[0]);
		}
		foreach (GameObject hiddenObject in hiddenObjects) {
			hiddenObject.SetActive (false);
		}
	}
}
