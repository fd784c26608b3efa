/*
 * Static helpers for Unity: a stopwatch that adds up ticks per category, time-based pools that
 * reuse prefab instances and standalone AudioSources, hierarchy searches, vector and rectangle
 * comparisons, word wrapping, and clamped viewport projection. Pooled objects and audio sources
 * carry an end time, and once Time.time passes it the next request may hand the same object out
 * again. The stopwatch tracks one category at a time, so each StartStopwatch closes the previous
 * category before opening the next. Reset forgets both pools without destroying their objects,
 * while CleanCaches trims them and destroys the surplus.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;

using UnityEngine;

using Debug = UnityEngine.Debug;

public static class Utility
{
	/// <summary>
	/// Default tolerance for the two-argument AreEqual2D and AreEqual3D overloads.
	/// </summary>
	private const float epsilon = 0.001f;

	/// <summary>
	/// Each entry owns its own GameObject with one AudioSource; this list has no cap of its own,
	/// and only CleanCaches trims it.
	/// </summary>
	private static List<OrphanAudioSource> orphanAudioSources = new List<OrphanAudioSource> ();
	/// <summary>
	/// Keyed by prefab asset, so each prefab has an independent list of clones.
	/// </summary>
	private static Dictionary<GameObject, List<PooledInstance>> prefabPools = new Dictionary<GameObject, List<PooledInstance>>();
	private static Stopwatch stopWatch = new Stopwatch();
	private static Dictionary<string, long> timings = new Dictionary<string, long>();
	private static string currentTimingCategory;

	/// <summary>
	/// GetPooledInstance never grows a pool past this count, and CleanCaches trims both collections
	/// back to it.
	/// </summary>
	private const int MaxPooledInstances = 100;
	private static char[] splitChars = new char[] { ' ', '-', '\t' };
	private static void CaptureTiming (long elapsed)
	{
		// A null category means no timing is open, so the ticks are dropped.
		if (null != currentTimingCategory)
		{
			if (true == timings.ContainsKey(currentTimingCategory))
			{
				timings[currentTimingCategory] += elapsed;
			}
			else
			{
				timings[currentTimingCategory] = elapsed;
			}
		}
	}
	/// <summary>
	/// Logs every category in ascending order of total ticks, so the most expensive appears last;
	/// "n0" adds group separators for the current culture.
	/// </summary>
	public static void ReportTimings ()
	{
		Debug.Log ("Timing results...");
		List<TimingRecord> records = new List<TimingRecord> ();
		foreach (KeyValuePair<string, long> pair in timings)
		{
			records.Add (new TimingRecord
			{
				Category = pair.Key,
				Ticks = pair.Value,
				TicksDisplay = string.Format("{0:n0}", pair.Value)
			});
		}
		records.Sort (delegate (TimingRecord l, TimingRecord r)
		{
			return l.Ticks.CompareTo (r.Ticks);
		});
		foreach (TimingRecord record in records)
		{
			Debug.Log (record.Category + " = " + record.TicksDisplay);
		}
	}
	/// <summary>
	/// Ticks since the last Reset are credited to the category that was running, and only then is
	/// the new category set and the watch restarted.
	/// </summary>
	public static void StartStopwatch (string category)
	{
		CaptureTiming (stopWatch.ElapsedTicks);
		currentTimingCategory = category;
		stopWatch.Reset ();
		stopWatch.Start ();
	}
	public static void StopStopwatch ()
	{
		// ElapsedTicks is read before Stop, and the count is not zeroed here; the next
		// StartStopwatch captures with a null category and then resets.
		CaptureTiming (stopWatch.ElapsedTicks);
		stopWatch.Stop ();
		currentTimingCategory = null;
	}
	/// <summary>
	/// Pre-order depth-first walk: the action sees a parent before any of its children.
	/// </summary>
	public static void VisitDescendants (GameObject root, Action<GameObject> action)
	{
		action (root);
		for (int i = 0; i < root.transform.childCount; i++)
		{
			VisitDescendants (root.transform.GetChild (i).gameObject, action);
		}
	}
	/// <summary>
	/// Walks up from child one parent at a time; it returns true when child is parent itself or any
	/// of its ancestors is parent.
	/// </summary>
	public static bool IsDescendant (GameObject child, GameObject parent)
	{
		bool areEqual = child == parent;
		while (false == areEqual)
		{
			if (null == child.transform.parent)
			{
				break;
			}
			child = child.transform.parent.gameObject;
			areEqual = child == parent;
		}
		return areEqual;
	}
	/// <summary>
	/// Depth-first search that checks go itself first and returns the first match; the loop
	/// condition stops it from visiting further siblings once a match is found.
	/// </summary>
	public static GameObject FindChild (GameObject go, string childName)
	{
		GameObject childObject = null;
		if (go.name == childName)
		{
			childObject = go;
		}
		else
		{
			for (int i = 0; i < go.transform.childCount && null == childObject; i++)
			{
				childObject = FindChild (go.transform.GetChild(i).gameObject, childName);
			}
		}
		return childObject;
	}
	/// <summary>
	/// Only the bookkeeping is cleared; the pooled GameObjects stay in the scene.
	/// </summary>
	public static void Reset ()
	{
		orphanAudioSources.Clear ();
		prefabPools.Clear ();
	}
	public static void CleanCaches ()
	{
		foreach (KeyValuePair<GameObject, List<PooledInstance> > pair in Utility.prefabPools)
		{
			if (pair.Value.Count > MaxPooledInstances)
			{
				// Entries past index 99 are destroyed, then removed from the list in one
				// RemoveRange call.
				for (int i = MaxPooledInstances; i < pair.Value.Count; i++)
				{
					UnityEngine.Object.Destroy (pair.Value [i].instance);
				}
				pair.Value.RemoveRange (MaxPooledInstances, pair.Value.Count - MaxPooledInstances);
			}
		}
		if (Utility.orphanAudioSources.Count > MaxPooledInstances)
		{
			for (int i = Utility.MaxPooledInstances; i < Utility.orphanAudioSources.Count; i++)
			{
				UnityEngine.Object.Destroy (Utility.orphanAudioSources [i].audioSource.gameObject);
			}
			Utility.orphanAudioSources.RemoveRange (Utility.MaxPooledInstances, Utility.orphanAudioSources.Count - Utility.MaxPooledInstances);
		}
		GC.Collect ();
	}
	public static GameObject GetPooledInstance (GameObject prefab, float timeNeeded)
	{
		List<PooledInstance> instances = null;
		if (true == prefabPools.ContainsKey(prefab))
		{
			instances = prefabPools[prefab];
		}
		else
		{
			instances = new List<PooledInstance> ();
			prefabPools[prefab] = instances;
		}
		PooledInstance instance = null;
		// Reuses the first entry whose end time has passed, searching in list order.
		foreach (PooledInstance thisInstance in instances)
		{
			if (Time.time > thisInstance.endTime)
			{
				instance = thisInstance;
				break;
			}
		}
		if (null == instance)
		{
			// With a full pool, the entry with the earliest end time is taken even though it is
			// still reserved.
			if (instances.Count >= MaxPooledInstances)
			{
				instance = instances [0];
				for (int i = 1; i < instances.Count; i++)
				{
					if (instances[i].endTime < instance.endTime)
					{
						instance = instances[i];
					}
				}
			}
			else
			{
				instance = new PooledInstance ();
				instance.instance = (GameObject) UnityEngine.Object.Instantiate (prefab);
				instances.Add (instance);
			}
		}
		// Reserves the instance: with timeNeeded 2 at Time.time 10, it becomes reusable only once
		// Time.time exceeds 12.
		instance.endTime = Time.time + timeNeeded;
		return instance.instance;
	}
	private static OrphanAudioSource GetFreeOrphanSource (AudioClip clip)
	{
		OrphanAudioSource oas = null;
		// A null clip logs a warning and returns null, and PlayAudioClip then plays nothing.
		if (null == clip)
		{
			Debug.LogWarning ("null clip passed to GetFreeOrphanSource");
		}
		else
		{
			foreach (OrphanAudioSource thisOas in orphanAudioSources)
			{
				if (Time.time > thisOas.endTime)
				{
					oas = thisOas;
					break;
				}
			}
			if (null == oas)
			{
				GameObject go = new GameObject ("Orphan audio");
				AudioSource audioSource = (AudioSource) go.AddComponent (typeof (AudioSource));
				oas = new OrphanAudioSource ();
				oas.audioSource = audioSource;
				orphanAudioSources.Add (oas);
			}
			oas.audioSource.clip = clip;
			// The extra 0.1 s keeps the source reserved slightly past the clip: a 2 s clip started
			// at time 5 stays in use until after 7.1.
			oas.endTime = Time.time + clip.length + 0.1f;
		}
		return oas;
	}
	public static void PlayAudioClip (AudioClip clip, Vector3 position, float volume, float minDistance, float maxDistance)
	{
		// Uses 112 as the default priority.
		PlayAudioClip (clip, position, volume, minDistance, maxDistance, 112);
	}
	public static void PlayAudioClip (AudioClip clip, Vector3 position, float volume, float minDistance, float maxDistance, int priority)
	{
		OrphanAudioSource oas = GetFreeOrphanSource (clip);
		if (null == oas)
		{
			return;
		}
		oas.audioSource.transform.position = position;
		oas.audioSource.volume = volume;
		oas.audioSource.minDistance = minDistance;
		oas.audioSource.maxDistance = maxDistance;
		oas.audioSource.priority = priority;
		oas.audioSource.Play ();
	}
	public static T GetRandomItem<T> (this T[] items)
	{
		// Null or empty arrays return default(T).
		T item = default(T);
		if (null != items && items.Length > 0)
		{
			int index = 0;
			// Random.value can return exactly 1, giving index == Length; for 4 items, 1.0 gives 4
			// and is drawn again, while 0.6 gives 2.
			do
			{
				index = (int) (UnityEngine.Random.value * items.Length);
			} while (index == items.Length);
			item = items[index];
		}
		return item;
	}
	/// <summary>
	/// Grows the rectangle by amount on every side: x 10, width 20, amount 5 gives x 5, width 30.
	/// Each field of source is read before the same field of dest is written, so source and dest
	/// may be the same Rect.
	/// </summary>
	public static void ExpandRect (ref Rect source, ref Rect dest, int amount)
	{
		dest.x = source.x - amount;
		dest.y = source.y - amount;
		dest.width = source.width + amount * 2;
		dest.height = source.height + amount * 2;
	}
	/// <summary>
	/// Appends tokens until the next one would pass width, then starts a new line. A token longer
	/// than width is cut into pieces of width-1 characters plus a hyphen: width 5 and "abcdefgh"
	/// give "abcd-", a newline, then "efgh".
	/// </summary>
	public static string WordWrap (this string str, int width)
	{
		string[] words = Explode (str, splitChars);
		int curLineLength = 0;
		StringBuilder strBuilder = new StringBuilder();
		for (int i = 0; i < words.Length; i += 1) 
		{
			string word = words[i];
			
			if (curLineLength + word.Length > width)
			{
				if(curLineLength > 0) 
				{
					strBuilder.Append(Environment.NewLine);
					curLineLength = 0;
				}
				
				while (word.Length > width)
				{
					strBuilder.Append(word.Substring(0, width - 1) + "-");

					word = word.Substring(width - 1);

					strBuilder.Append(Environment.NewLine);
				}
				
				// Remove leading whitespace.
				word = word.TrimStart();
			}
			
			strBuilder.Append(word);
			curLineLength += word.Length;
		}

		return strBuilder.ToString ();
	}
	/// <summary>
	/// Splits on splitChars but keeps the delimiters: whitespace becomes its own token, while a
	/// hyphen stays attached to the word before it. For example, "well-known fact" becomes "well-",
	/// "known", " ", "fact"; adjacent delimiters produce empty tokens.
	/// </summary>
	private static string[] Explode(string str, char[] splitChars) 
	{
		List<string> parts = new List<string>();
		int startIndex = 0;
		while (true) 
		{
			int index = str.IndexOfAny(splitChars, startIndex);
			
			if (index == -1)
			{
				parts.Add(str.Substring(startIndex));
				return parts.ToArray();
			}
			
			string word = str.Substring(startIndex, index - startIndex);
			char nextChar = str.Substring(index, 1)[0];
			if (Char.IsWhiteSpace(nextChar))
			{
				parts.Add(word);
				parts.Add(nextChar.ToString());
			}
			else
			{
				parts.Add(word + nextChar);
			}
			
			startIndex = index + 1;
		}
	}
	/// <summary>
	/// Climbs from go through its parents and returns the first component of type t, or null once
	/// the top is passed without a match.
	/// </summary>
	public static object GetComponentInParents (GameObject go, Type t)
	{
		object result = null;
		while (null == result && null != go)
		{
			result = go.GetComponent (t);
			if (null == result && null != go.transform.parent)
			{
				go = go.transform.parent.gameObject;
			}
			else if (null == go.transform.parent)
			{
				go = null;
			}
		}
		return result;
	}
	/// <summary>
	/// Stops climbing below a parent tagged "Group", so the result is the highest ancestor under
	/// such a group, or the scene root if none exists.
	/// </summary>
	public static GameObject GetRootObject (GameObject child)
	{
		GameObject root = child;
		while (null != root.transform.parent && "Group" != root.transform.parent.gameObject.tag)
		{
			root = root.transform.parent.gameObject;
		}
		return root;
	
	}
	/// <summary>
	/// Compares distance on the XZ plane only, with the threshold inclusive.
	/// </summary>
	public static bool IsWithin2D (Vector3 v1, Vector3 v2, float threshold)
	{
		Vector3 offset = v2 - v1;
		offset.y = 0.0f;
		return offset.magnitude <= threshold;
	}
	/// <summary>
	/// Checks each axis separately with a strict limit, a square region, unlike the circular
	/// IsWithin2D.
	/// </summary>
	public static bool AreEqual2D (Vector3 v1, Vector3 v2, float threshold)
	{
		return Mathf.Abs(v1.x - v2.x) < threshold && Mathf.Abs(v1.z - v2.z) < threshold;
	}
	public static bool AreEqual2D (Vector3 v1, Vector3 v2)
	{
		return Mathf.Abs(v1.x - v2.x) < epsilon && Mathf.Abs(v1.z - v2.z) < epsilon;
	}
	public static bool AreEqual3D (Vector3 v1, Vector3 v2, float threshold)
	{
		return Mathf.Abs(v1.x - v2.x) < threshold && Mathf.Abs(v1.z - v2.z) < threshold && Mathf.Abs(v1.y - v2.y) < threshold;
	}
	
	public static bool AreEqual3D (Vector3 v1, Vector3 v2)
	{
		return AreEqual3D (v1, v2, Utility.epsilon);
	}
	public static Vector3 CalcClamped2DScreenPos (Vector3 worldPos, float clampBorderWidth, float clampBorderHeight)
	{
		Vector3 localPos = Camera.main.transform.InverseTransformPoint (worldPos);
		
		// Points behind or very near the camera are pushed to one unit in front, keeping their x
		// and y, so they still project to a usable position.
		localPos.z = Mathf.Max (localPos.z, 1.0f);
		
		Vector3 screenPos = Camera.main.WorldToViewportPoint (Camera.main.transform.TransformPoint (localPos));
		
		// Viewport x and y run from 0 to 1; a border of 0.05 keeps x within 0.05 to 0.95, while z
		// keeps the depth.
		screenPos = new Vector3 (Mathf.Clamp (screenPos.x, clampBorderWidth, 1.0f - clampBorderWidth),
								      Mathf.Clamp (screenPos.y, clampBorderHeight, 1.0f - clampBorderHeight),
								      screenPos.z);

		return screenPos;
	}

	#region Nested type: TimingRecord

	/// <summary>
	/// One row of the ReportTimings output.
	/// </summary>
	internal class TimingRecord
	{
		#region Internal Properties

		internal string Category { get; set; }

		internal string TicksDisplay { get; set; }

		internal long Ticks { get; set; }

		#endregion
	}

	#endregion
}
/// <summary>
/// endTime is the Time.time after which GetFreeOrphanSource may reuse this source.
/// </summary>
internal class OrphanAudioSource
{
	#region Internal Fields

	internal AudioSource audioSource;
	internal float endTime;

	#endregion
}
/// <summary>
/// endTime is the Time.time after which GetPooledInstance may hand out this instance again.
/// </summary>
internal class PooledInstance
{
	#region Internal Fields

	internal GameObject instance;
	internal float endTime;

	#endregion
}
