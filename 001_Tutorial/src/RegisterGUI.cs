/*
 * Runs the account registration page. A tap validates the three inputs, then sends the nickname
 * and password to the network layer and swaps the button for a progress indicator. The network
 * callback only sets flags and the error text. Update applies them while the Register page is
 * current: it restores the button, and on success it saves the nickname to PlayerPrefs and leaves
 * the page.
 */
using System;
using System.Text.RegularExpressions;
using UnityEngine;

public class RegisterGUI : MonoBehaviour {
    private const string MissingNicknameErrorText = "You must provide a nickname";
    private const string MissingPasswordErrorText = "You must provide a password";
    private const string MissingConfirmPasswordErrorText = "You must provide the password again in the 'confirm password' field";
    private const string InvalidNicknameErrorText = "The nickname must be 20 characters or less and may only contain letters, numerals, and spaces";
    private const string MismatchPasswordErrorText = "The password and confirm password fields must match";
    private const string NicknameTakenErrorText = "That nickname is already registered";
    private const string InvalidPasswordErrorText = "Invalid password";
    private const string UnknownErrorText = "There was an internal error on the server. Please try again later.";
	
	public RegisterGUI() {
	}
	
    public GameObject indeterminateProgressObject;
    public UIButtonAdapter registerButton;
    public UILabel errorGuiText;
    public UIInput usernameInput;
    public UIInput passwordInput;
    public UIInput confirmPasswordInput;

    private string error;

    /// <summary>
    /// Set by the network callback and consumed and cleared by Update; they wait if the Register
    /// page is not current.
    /// </summary>
    private bool hasAsyncCompleted;
    private bool hasSuccessfullyRegistered;

	
	private void Start(){
		registerButton.OnButtonTapped += OnRegisterButtonTapped;
		// In the editor the fields start already filled.
		if(Application.isEditor){
			usernameInput.value = "Solvotix";
			passwordInput.value = confirmPasswordInput.value = "PASSWORD_PLACEHOLDER";
		}
	}
	
	private void Update() {
        if(SplashGUIGlobals.Instance.CurrentPage == SplashGUIGlobals.Page.Register) {
            // The error label is visible only while an error string is set.
            errorGuiText.gameObject.SetActive(error != null);
            if(error != null) {
                errorGuiText.text = error;
            }

            if(hasAsyncCompleted) {
                indeterminateProgressObject.SetActive(false);
                registerButton.gameObject.SetActive(true);
                hasAsyncCompleted = false;
            }

            if(hasSuccessfullyRegistered) {
                PlayerPrefs.SetString("Nickname", usernameInput.value);
                SplashGUIGlobals.Instance.TransitionBack();
                hasSuccessfullyRegistered = false;
            }
        }
    }
	
	private void OnRegisterButtonTapped() {
	    if(ValidateParams()) {
		    error = null;
            indeterminateProgressObject.SetActive(true);
            registerButton.gameObject.SetActive(false);
		    // The callback disconnects after either outcome, and on failure it shows the server's
		    // message instead of a local one.
		    NetworkManager.Instance.Network.Register(usernameInput.value, passwordInput.value, 
				String.Empty, (success, errorMsg) => {
				
				hasAsyncCompleted = true;      
                error = success ? null : errorMsg;
                if(success) {
                    hasSuccessfullyRegistered = true;
                }

				NetworkManager.Instance.Network.Disconnect(null);
            });
    	}
	}
	
    private bool ValidateParams() {
        error = null;
        // Checks run in order and the first failure wins; an empty nickname with mismatched
        // passwords reports only the missing nickname.
        bool params_valid = false;
        if(String.IsNullOrEmpty(usernameInput.value)) {
            error = MissingNicknameErrorText;
        }
        else if(String.IsNullOrEmpty(passwordInput.value)) {
            error = MissingPasswordErrorText;
        }
        else if(String.IsNullOrEmpty(confirmPasswordInput.value)) {
            error = MissingConfirmPasswordErrorText;
        }
        else if(passwordInput.value != confirmPasswordInput.value) {
            error = MismatchPasswordErrorText;
        }
        else if(!Regex.IsMatch(usernameInput.value, @"^[A-Za-z0-9\ ]*$") ||
                 usernameInput.value.Length > 20) {
            // The pattern alone would accept an empty nickname, but the first check has already
            // rejected that case.
            error = InvalidNicknameErrorText;
        }
        else {
            params_valid = true;
        }

        if(error != null) {
            // Errors are wrapped at 40 columns before Update shows them.
            error = Utility.WordWrap(error, 40);
        }
        return params_valid;
    }
}
