/*
 * Shows an error in a panel, wrapped by Utility.WordWrap at width 40, and hides the panel when the
 * OK button is tapped.
 */
using UnityEngine;

public class ErrorManager : MonoBehaviour
{	
	public GameObject errorPanel;
	public UILabel errorText;
	public UIButtonAdapter okButton;
	
	private void Start()
	{
		okButton.OnButtonTapped += HandleOKTapped;
	}
	
	private void HandleOKTapped ()
	{
		HideError();
	}
		
	public void ShowError(string error)
	{
		Debug.Log ("Showing error [" + error + "]");
		
		errorPanel.SetActive(true);
		errorText.text = Utility.WordWrap(error, 40);		
	}
	
	public void HideError()
	{
		errorPanel.SetActive(false);
	}
}
