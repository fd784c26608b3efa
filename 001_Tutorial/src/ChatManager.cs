/*
 * Shows incoming chat text in a fixed stack of label rows that fade out, and sends chat from a
 * touch keyboard or a desktop input. Start finds the UI objects by scene path, hides them,
 * registers the network handler and makes the chat button open a keyboard. Update shows the chat
 * button only when connected and in suitable battle phases. It also sends keyboard text once it is
 * done, and fades the rows with SmoothDamp until all are transparent, then hides them. Each
 * received message shifts older rows down and gives the top row full alpha.
 */
using UnityEngine;

public class ChatManager : MonoBehaviour
{
    /// <summary>
    /// Row 0 holds the newest line; Update and ShowChatMessage index chatRows[0], so the array
    /// needs at least one row.
    /// </summary>
    public UILabel[] chatRows;
    public UILabel chatInputLabel;
    public GameObject sentNotification;

    private UIInput chatInput;
    private GameObject desktopChatInput;
    private UIButtonAdapter chatButton;
    /// <summary>
    /// Per-row colors whose alpha is faded; chatColorSpeeds holds the matching SmoothDamp velocity
    /// for each row.
    /// </summary>
    private Color[] chatRowColors;
    private float[] chatColorSpeeds;
    /// <summary>
    /// True while some row's alpha is still at or above 0.01; Update skips all fading work while it
    /// is false.
    /// </summary>
    private bool anyActive;
    /// <summary>
    /// Non-null while a touch keyboard is open, so further taps do nothing until Update sends the
    /// text and clears it.
    /// </summary>
    private TouchScreenKeyboard keyboard;

	void Start() {
		chatButton = GameObject.Find( "NGUI/Camera/FixedMainUIPanel/UpperRightAnchor/ChatButton" ).GetComponent<UIButtonAdapter>();
        desktopChatInput = GameObject.Find("NGUI/Camera/FixedMainUIPanel/UpperRightAnchor/DesktopChatInput");

        if (sentNotification == null) {
            sentNotification = GameObject.Find("NGUI/Camera/FixedMainUIPanel/UpperRightAnchor/SentNotification");
        }
        // sentNotification must be assigned or found by path here, or SetActive is called on null.
        sentNotification.SetActive(false);
        
        desktopChatInput.SetActive(false);

		// The handler is only registered if a network exists when Start runs.
		if( NetworkManager.Instance.Network != null ) {
			NetworkManager.Instance.Network.AddMessageHandler( typeof( ChatMessage ), HandleChatMessageReceived );
		}

		chatRowColors = new Color[chatRows.Length];
        for (int i = 0; i < chatRows.Length; i++)
        {
            // White with zero alpha, so every row starts fully transparent.
            chatRowColors[i] = new Color(1.0f, 1.0f, 1.0f, 0.0f);
        }

        chatColorSpeeds = new float[chatRows.Length];

        foreach (UILabel chatRow in chatRows)
        {
            chatRow.gameObject.SetActive(false);
        }

        chatButton.OnButtonTapped += () =>
        {
            if (keyboard == null)
            {
                BattleGlobals.Instance.IsKeyboardActive = true;
                keyboard = TouchScreenKeyboard.Open("", TouchScreenKeyboardType.ASCIICapable);
            }
        };
	}

    void Update() {
        // WaitingForNetwork only counts while the network calculation progress is at or below
        // zero.
        bool shouldShowChatButton = Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None && (
            (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Unknown) ||
            (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders) ||
            (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Playback) ||
            (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Realtime) ||
            (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.WaitingForNetwork && BattleGlobals.Instance.BattleGUI.NetworkCalculationProgress <= 0.0f)
        );

        // Compared first so SetActive is only called when the visibility actually changes.
        if (shouldShowChatButton != chatButton.gameObject.activeInHierarchy) {
            chatButton.gameObject.SetActive(shouldShowChatButton);
        }

        // Whatever text the keyboard holds when done is sent. Clearing keyboard lets the next tap
        // open a new one.
        if (keyboard != null && keyboard.done) {
            NetworkManager.Instance.Network.SendMessage( new ChatMessage {
                PlayerId = (ushort)( BattleGlobals.Instance.LocalPlayer.Id ),
                Text = keyboard.text,
			} );
            BattleGlobals.Instance.IsKeyboardActive = false;
            keyboard = null;
        }

        if (Globals.Instance.ConnectionType == CombatMissionCommon.ConnectionType.None)
        {
            // All rows are toggled together, so checking row 0 tells whether any are shown.
            if (chatRows[0].gameObject.activeInHierarchy)
            {
                foreach (UILabel chatRow in chatRows)
                {
                    chatRow.gameObject.SetActive(false);
                }
            }
        }
        else
        {
            if (anyActive)
            {
                anyActive = false;
                for (int i = 0; i < chatRows.Length; i++)
                {
                    // A smooth time of 8 seconds makes the fade slow. Once alpha drops below 0.01
                    // it is snapped to zero and stops keeping anyActive true.
                    chatRowColors[i].a = Mathf.SmoothDamp(chatRowColors[i].a, 0.0f, ref chatColorSpeeds[i], 8.0f);
                    chatRows[i].material.color = chatRowColors[i];
                    if (chatRowColors[i].a < 0.01f)
                    {
                        chatRowColors[i].a = 0.0f;
                    }
                    else
                    {
                        anyActive = true;
                    }
                }
                // Rows are only hidden once every row has faded.
                if (!anyActive)
                {
                    foreach (UILabel chatRow in chatRows)
                    {
                        chatRow.gameObject.SetActive(false);
                    }
                }
            }
        }
    }

    void HandleChatMessageReceived(NetworkMessage msg)
    {
        ChatMessage chatMsg = (ChatMessage)msg;

        ShowChatMessage(chatMsg.Text);
    }

    private void ShowChatMessage(string message)
	{
        // Long text is cut to its first 150 characters plus "...", so a 200-character message
        // shows as 153 characters.
        if (message.Length > 150)
        {
            message = message.Substring(0, 150) + "...";
        }

        // Copies from the bottom up so each row is read before it is overwritten; with 3 rows, row
        // 2 gets row 1, row 1 gets row 0, and the old row 2 text is dropped.
        for (int i = chatRows.Length - 1; i > 0; i--)
        {
            chatRows[i].text = chatRows[i - 1].text;
            // The copied color keeps each older line's current fade; only the new top row is reset
            // to full alpha.
            chatRowColors[i] = chatRowColors[i - 1];
        }
        chatRows[0].text = message;
        chatRowColors[0].a = 1.0f;
        anyActive = true;
        foreach (UILabel chatRow in chatRows)
        {
            chatRow.gameObject.SetActive(true);
        }
        // Plays the AudioSource on this object through the legacy audio property.
        audio.Play();
	}

    /// <summary>
    /// Sends only when connected, but always hides the desktop input, clears the keyboard flag and
    /// shows the sent notification.
    /// </summary>
    public void HandleChatInputSubmitted(string txt)
    {
        if (Globals.Instance.ConnectionType != CombatMissionCommon.ConnectionType.None)
        {
            NetworkManager.Instance.Network.SendMessage(new ChatMessage
            {
                PlayerId = (ushort)(BattleGlobals.Instance.LocalPlayer.Id),
                Text = txt,
            });
        }

        desktopChatInput.SetActive(false);
        BattleGlobals.Instance.IsKeyboardActive = false;

        sentNotification.SetActive(true);
    }
}
