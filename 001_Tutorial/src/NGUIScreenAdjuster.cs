/*
 * At startup, sets the UIRoot's manual height from screen height: 1200 gives 600, 900 gives 750,
 * and below 768 it is left unchanged.
 */
using UnityEngine;

public class NGUIScreenAdjuster : MonoBehaviour
{
    private void Awake()
    {
        var uiRoot = GetComponent<UIRoot>();

        if (Screen.height >= 1024)
        {
            uiRoot.manualHeight = (int)(Screen.height / 2.0f);
        }
        else if (Screen.height >= 768)
        {
            uiRoot.manualHeight = (int)(Screen.height / 1.2f);
        }
    }
}
