// Stand-in for the ad service: playing an ad only logs.
using UnityEngine;

namespace Elbedor {
	public class AdManager : MonoBehaviour {
		public void PlayAd() { Debug.Log("Ad requested"); }
	}
}
