using UnityEngine;

/// <summary>
/// Tells the battle's input handlers whether the pointer is over the on-screen interface, so a tap
/// there does not also reach the battlefield.
/// </summary>
public class InputGUIChecker : MonoBehaviour
{
	public bool isMouseOnGUI;
}
