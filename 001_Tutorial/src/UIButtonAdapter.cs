/*
 * Turns the UI system's press, click, drag and double-click messages for this object into C#
 * events, adding tap-and-hold and drag-and-drop. Update counts press time, and a press held 0.2
 * seconds without dragging fires OnTapAndHold once and suppresses the click that follows.
 */
using UnityEngine;
using System;

public class UIButtonAdapter : MonoBehaviour {
	private float maxPressTime = .2f;
	
	private float pressTime;
	private bool isPressed;
	private bool tappedAndHeld;
	
	private bool isDragging;
	
	public bool showOnlyWhenPassengers;
	public bool showOnlyWhenHiding;
	public bool showOnlyWhenNotHiding;
	public bool showDuringSetup;
	public bool showWhenGameOver;
	public bool showOnlyForVehicles;
	public bool showOnlyForInfantry;
	public bool dontShowInCMT2;
	public bool showOnlyWhenAdvancedAndMoveOrder;
	public bool showOnlyWhenAdvancedAndTargetOrder;
	
	public Vector2 finalDragLocation;

	public event Action OnButtonTapped;
	public event Action OnPressed;
	public event Action OnReleased;
	public event Action OnButtonDoubleTapped;
	public event Action OnTapAndHold;
	public event Action OnDragAndDrop;
	public event Action OnDragging;

	public Element OwnerElement { get; set; }

	void OnDoubleClick()
	{
		if(OnButtonDoubleTapped != null)
			OnButtonDoubleTapped();
	}
	
	/// <summary>
	/// Drags are tracked only when OnDragAndDrop has a handler; deltas add to finalDragLocation,
	/// which nothing in this class resets.
	/// </summary>
	void OnDrag(Vector2 delta)
	{
		if(OnDragAndDrop != null)
		{
			isDragging = true;
			
			finalDragLocation += delta;
			
			if(OnDragging != null)
				OnDragging();
		}
	}
	
	void OnClick()
	{
		if(OnButtonTapped != null && !tappedAndHeld)
			OnButtonTapped();
		
		tappedAndHeld = false;
	}
	
	void OnPress(bool isDown)
	{
		isPressed = isDown;
	
		if(isPressed)
		{
			pressTime = 0;
			// A hold released off the button gets no click to clear the flag, so a new press does.
			tappedAndHeld = false;
		}
				
		if(isDown && OnPressed != null)
			OnPressed();
		else if(!isDown && OnReleased != null)
			OnReleased();
		
		// A release after a drag fires OnDragAndDrop and ends the drag.
		if(!isDown && isDragging && OnDragAndDrop != null)
		{
			OnDragAndDrop();
			isDragging = false;
		}
	}
	
	void Update()
	{
		if(isPressed && !isDragging)
		{
			pressTime += Time.deltaTime;
			
			// tappedAndHeld keeps the hold from firing again during the same press.
			if(pressTime >= maxPressTime && tappedAndHeld == false && OnTapAndHold != null)
			{		
				OnTapAndHold();
				
				tappedAndHeld = true;
			}
		}
	}
}
