/*
 * Polls the mouse each frame for a GUITexture button: a press must start inside its screen rect
 * while the modal mask allows it, and a release inside the rect raises OnButtonTapped.
 */
using System;
using UnityEngine;

public class Button : MonoBehaviour {
	
	
	public static readonly Color downColor = new Color(0.65f, 0.65f, 0.25f, 0.5f);
	public static readonly Color upColor = new Color(0.5f, 0.5f, 0.5f, 0.5f);
	
	public static int ButtonsModalMask = 0;
	public int ModalMask = 0;
	private bool isDown = false;
	
	public delegate void ButtonTapHandler();
	public event ButtonTapHandler OnButtonTapped;
	
	void Start () {
		Debug.LogError("Button in use on " + gameObject.name);
	}
	
	// Update is called once per frame
	void Update () {
		if (Input.GetMouseButtonDown(0)) {
			if (this.guiTexture.GetScreenRect().Contains(Input.mousePosition) && MatchesModalMask) {
				isDown = true;
			}
		}
		
		if (isDown && Input.GetMouseButtonUp(0)) {
			if (this.guiTexture.GetScreenRect().Contains(Input.mousePosition)) {
				if (OnButtonTapped != null) {
					OnButtonTapped();
				}	
			} 
			
		} 
		
		// Clears the pressed state once the mouse is no longer held, including on the release
		// frame after the tap check.
		if (!Input.GetMouseButton(0)) {
			isDown = false;
		} 

		this.guiTexture.color = isDown ? downColor : upColor;


	}
	
	private bool MatchesModalMask {
		get {
			// A global mask of 0 lets every button through; otherwise a bit must be shared, so
			// global 2 with ModalMask 3 passes and ModalMask 1 does not.
			bool modalMaskMatches = (ButtonsModalMask == 0);
			if (!modalMaskMatches) {
				modalMaskMatches = (ModalMask & ButtonsModalMask) > 0;
			}
			return modalMaskMatches;
		}
	}
}
