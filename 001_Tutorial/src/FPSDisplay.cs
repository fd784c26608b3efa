using UnityEngine;

public class FPSDisplay : MonoBehaviour
{
		private float previousTime; // Vars to store frame calculation
		private int accumulatedFrames;
		private UILabel label;
	
	
		// Use this for initialization
		void Start ()
		{
				label = GetComponent<UILabel> ();	
				previousTime = Time.time;
				accumulatedFrames = 0;
		}
	
		// Update is called once per frame
		void Update ()
		{
				// The label is refreshed every 100 frames; e.g. 100 frames over 2.5 seconds shows
				// 40.00 FPS.
				if ((++accumulatedFrames) == 100) {
						float interval = Time.time - previousTime;
						float fps = accumulatedFrames / interval;
		
						label.text = string.Format ("{0:n} FPS", fps);

						previousTime = Time.time;
						accumulatedFrames = 0;
				}
		}
}
