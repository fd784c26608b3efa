/*
 * Holds a cover value and a thicket flag, with no behaviour.
 */
using UnityEngine;

public class TreeGrove : MonoBehaviour {

  public float cover;
  public bool isThicket;

}
