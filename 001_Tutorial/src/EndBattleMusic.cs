/*
 * Plays an end-of-battle track once, unless the battle runs at terrible quality. After the battle
 * GUI reports the after-action report was shown, Update starts a WWW load of the mp3 from
 * streaming assets. It then polls the load each frame and plays the clip when it is done;
 * hasPlayed stops all further work.
 */
using System;
using UnityEngine;

public class EndBattleMusic : MonoBehaviour
{
	private bool hasPlayed;
	private WWW audioClipRequest;
	
	private void Update()
	{
		if (!BattleGlobals.Instance.IsTerribleQuality && !hasPlayed)
		{
			if (this.audioClipRequest != null)
			{
				Debug.Log("Error = [" + this.audioClipRequest.error + "]");
				if (this.audioClipRequest.isDone)
				{
					Debug.Log("Request for music complete");
					this.audio.clip = this.audioClipRequest.GetAudioClip(false, false, AudioType.MPEG);
					Debug.Log("audio.clip = [" + this.audio.clip + "]");
					this.audio.Play();
					hasPlayed = true;
				}
			}
			else if (this.audioClipRequest == null && BattleGlobals.Instance != null && BattleGlobals.Instance.BattleGUI != null)
			{
				if (BattleGlobals.Instance.BattleGUI.HasShownAAR)
				{
					// Backslashes become forward slashes so a Windows path forms a valid file URL.
					string path = "file://" + Application.streamingAssetsPath.Replace("\\", "/") + "/MusicEndOfBattle.mp3";
					
					Debug.Log ("Readying end music from [" + path + "]");
					
					this.audioClipRequest = new WWW(path);
				}				
			}
		}
	}
}
