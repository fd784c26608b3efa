/*
 * Unity component with five public numbers and a flag, editable in the Inspector; contains no
 * logic.
 */
using UnityEngine;

public class Armor : MonoBehaviour
{
    public float armorFront;
    public float armorSide;
    public float armorRear;
    public float armorTop;
    public float burnChanceOnPenetrate;
    public bool angleMatters;
}
