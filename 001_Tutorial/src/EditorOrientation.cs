using UnityEngine;

/// <summary>
/// Just a script that does nothing but hold data needed for editor only orientations
/// </summary>
public class EditorOrientation : MonoBehaviour
{
  public Vector3 center;
  public Vector3 p1;
  public Vector3 p2;
  
  /// <summary>
  /// Removes only this component at runtime, leaving the GameObject.
  /// </summary>
  public void Start()
  {
    Destroy(this);
  }
}
