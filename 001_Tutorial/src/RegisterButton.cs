/*
 * Logs an error naming its GameObject whenever the component starts.
 */
using UnityEngine;

public class RegisterButton : MonoBehaviour {
    public RegisterButton() {
    }
	
	void Start(){
		Debug.LogError("RegisterButton in use on "+gameObject.name);
	}
}
