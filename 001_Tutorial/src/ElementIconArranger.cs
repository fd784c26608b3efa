/*
 * Pushes apart the viewport icons of active elements in the Calculation and Orders phases so no
 * two visible icons sit closer than a minimum distance, rerunning only once the camera intro is
 * done, the camera is still and it has moved since the last pass.
 */
using UnityEngine;

public class ElementIconArranger : MonoBehaviour {

	
	void Start ()
	{
		minDist = 0.12f;
		sqrMinDist = minDist * minDist;
	}

	float minDist, sqrMinDist;

	Vector3 previousCameraPos, arrangedCameraPos;

	void LateUpdate ()
	{
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation
			|| BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Orders)
		{
			if (!BattleGlobals.Instance.CameraController.HasFinishedIntro
				|| BattleGlobals.Instance.CameraController.IsMoving)
			{
				return;
			}

			Vector3 delta = previousCameraPos - Camera.main.transform.position;
			if (Utility.AreEqual2D (Vector3.zero, delta, 0.1f)) {
				return;
			}
			previousCameraPos = Camera.main.transform.position;

			foreach (Element e1 in BattleGlobals.Instance.ActiveElements) {
				if (e1.IsIconVisible) {
					foreach (Element e2 in BattleGlobals.Instance.ActiveElements) {
						if (e2.IsIconVisible && e1 != e2) {
							Vector3 deltaPos = e2.IconViewportPos - e1.IconViewportPos;

							// Each step lifts e2 by minDist in viewport y, so with e2 directly
							// above e1 at 0.05 one step leaves the pair 0.17 apart.
							while (deltaPos.sqrMagnitude < sqrMinDist) {
								e2.IconViewportPos = new Vector3 (e2.IconViewportPos.x, e2.IconViewportPos.y + minDist, e2.IconViewportPos.z);
								deltaPos = e2.IconViewportPos - e1.IconViewportPos;
							}
						}
					}
				}
			}
		}
	}
}
