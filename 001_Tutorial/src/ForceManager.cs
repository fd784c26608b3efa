/*
 * Keeps one persistent registry of the Force components on its object, numbering them by position.
 * When another manager wakes while one exists, it resets the surrender flag of every force in the
 * existing one and destroys itself.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ForceManager : MonoBehaviour
{
	Force[] forces;
	
	static ForceManager instance;

	void Awake ()
	{
		if (instance != null) {
			foreach (var force in instance.forces) {
				force.HasSurrendered = false;
			}
			Destroy (gameObject);
			return;
		}
		
		forces = GetComponents<Force> ();
		
		// assign indices to each
		for (int i = 0; i < forces.Length; i++) {
			forces [i].ForceIndex = i;
		}
		
		DontDestroyOnLoad (gameObject);
		instance = this;
	}
	
	public static ForceManager Instance { get { return instance; } }
	
	public Force GetForce (int index)
	{
		return forces [index];
	}
	
	/// <summary>
	/// Returns the first force with a matching id, or null if none matches.
	/// </summary>
	public Force GetForceById (int id)
	{
		Force result = null;
		foreach (Force force in forces) {
			if (force.id == id) {
				result = force;
				break;
			}
		}

		return result;
	}

	public IEnumerable<Force> Forces {
		get {
			foreach (var force in forces) {
				yield return force;
			}
		}
	}
}
