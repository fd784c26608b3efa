/*
 * Error popup that starts hidden; Show fills the title and message labels and shows it, and the
 * dismiss button hides it again.
 */
using UnityEngine;

public class ErrorDialog : MonoBehaviour {
    public UILabel title;
    public UILabel message;
    public UIButtonAdapter dismissButton;

    void Start() {
        gameObject.SetActive(false);
        dismissButton.OnButtonTapped += delegate { gameObject.SetActive(false); };
    }
    
    public void Show(string errorTitle, string errorMessage) {
        title.text = errorTitle;
        message.text = errorMessage;
        gameObject.SetActive(true);
    }
}
