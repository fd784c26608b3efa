using UnityEngine;

/// <summary>
/// A unit's level-of-detail models, shown or hidden with the unit.
/// </summary>
public class LODManager : MonoBehaviour
{
	public bool IsVisible { get; set; }
}
