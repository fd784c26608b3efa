using System;
using UnityEngine;

/// <summary>
/// The battle camera and the player's touch input on the battlefield: panning, zooming and
/// rotating the view, selecting units, and picking the point for an order that asks for one.
/// The camera orbits a ground point: it looks along a flat facing, from a distance (the zoom) and
/// a pitch that grows with the distance.
/// </summary>
public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Set once the calculation background has been drawn.
	/// </summary>
	public bool hasBakedCalculationTexture;
	public float minZoom = 20f;
	public float maxZoom = 250f;
	public float startZoom = 80f;
	/// <summary>
	/// Seconds of the opening fly-over, which starts this many times farther out.
	/// </summary>
	public float introDuration = 4f;
	public float introZoomFactor = 3f;

	private const float TapMaxMove = 10f;
	private const float DoubleTapTime = 0.4f;
	private const float MoveSmoothTime = 0.3f;

	private Transform xform;
	private Vector3 orbitTarget;
	private Vector3 destination;
	private Vector3 facing = Vector3.forward;
	private Vector3 targetFacing = Vector3.forward;
	private float zoom;
	private float introTimeRemaining;
	private bool hasFinishedIntro;
	private Element lockedElement;
	private float shake;

	// The gesture in progress: where and when it began, whether it moved beyond a tap, the most
	// fingers it used, and the unit (if any) whose waypoint it drags.
	private bool isTouching;
	private Vector2 touchStart;
	private Vector2 previousPointer;
	private float touchStartTime;
	private bool hasMoved;
	private int maxTouches;
	private bool isIgnoringTouch;
	private SelectableItem dragItem;
	private bool isDraggingWaypoint;
	private bool isPinching;
	private Vector2 previousPinchCentre;
	private Vector2 previousPinchSpan;
	private float previousTapTime = float.MinValue;
	private Vector2 previousTapPos;

	/// <summary>
	/// Raised when the camera's opening fly-over ends.
	/// </summary>
	public event Action OnIntroComplete;

	public bool IsZoomLocked { get; set; }
	public bool IsPanLocked { get; set; }

	/// <summary>
	/// Set while a script moves the camera rather than the player; cleared when the move is done.
	/// </summary>
	public bool IsChoreographed { get; set; }

	void Awake()
	{
		xform = transform;
		zoom = startZoom * introZoomFactor;
		introTimeRemaining = introDuration;
	}

	/// <summary>
	/// The view opens over the local player's units on the map, looking toward the enemy's.
	/// </summary>
	void Start()
	{
		Vector3 own = Vector3.zero, enemy = Vector3.zero;
		int numOwn = 0, numEnemy = 0;
		foreach (Element element in BattleGlobals.Instance.ActiveElements)
		{
			if (element.GetComponent<SelectableItem>() == null)
			{
				continue;
			}
			if (element.playerId == BattleGlobals.Instance.LocalPlayer.Id)
			{
				own += element.xform.position;
				numOwn++;
			}
			else
			{
				enemy += element.xform.position;
				numEnemy++;
			}
		}
		if (numOwn > 0)
		{
			orbitTarget = own * (1f / numOwn);
		}
		if (numOwn > 0 && numEnemy > 0)
		{
			Vector3 toEnemy = enemy * (1f / numEnemy) - orbitTarget;
			toEnemy.y = 0;
			if (toEnemy.magnitude > 1f)
			{
				facing = targetFacing = toEnemy.normalized;
			}
		}
		destination = orbitTarget;
		BattleGlobals.Instance.BattleGUI.compassButton.OnButtonTapped += () => TargetFacing = Vector3.forward;
		PlaceCamera();
	}

	public float Zoom
	{
		get { return zoom; }
		set { zoom = Mathf.Clamp(value, minZoom, maxZoom); }
	}

	public float MinZoom
	{
		get { return minZoom; }
	}

	public float MaxZoom
	{
		get { return maxZoom; }
	}

	/// <summary>
	/// The flat direction the camera looks in; setting it turns the camera there.
	/// </summary>
	public Vector3 TargetFacing
	{
		get { return targetFacing; }
		set
		{
			value.y = 0;
			if (value.magnitude > 0.001f)
			{
				targetFacing = value.normalized;
			}
		}
	}

	/// <summary>
	/// The ground point the camera orbits.
	/// </summary>
	public Vector3 OrbitTargetPosition
	{
		get { return orbitTarget; }
	}

	public bool HasFinishedIntro
	{
		get { return hasFinishedIntro; }
	}

	/// <summary>
	/// True while an order waits for the player to pick its point: the selected unit's pending
	/// command is one that needs a point (set by Element.HandleCommand).
	/// </summary>
	public bool IsPrompting
	{
		get { return PromptElement != null; }
	}

	private Element PromptElement
	{
		get
		{
			Element element = BattleGlobals.Instance.SelectionManager.GetSelectedElement();
			if (element == null)
			{
				return null;
			}
			Command command = element.PendingCommand;
			return command == Command.Move || command == Command.MoveFast || command == Command.Reverse || command == Command.Hunt || command == Command.Target ? element : null;
		}
	}

	public bool IsViewLocked
	{
		get { return lockedElement != null; }
	}

	public bool IsDraggingWaypoint
	{
		get { return isDraggingWaypoint; }
	}

	public bool IsMoving
	{
		get { return (destination - orbitTarget).magnitude > 0.1f || isTouching && hasMoved; }
	}

	public bool IsCalculationBackgroundReady
	{
		get { return hasBakedCalculationTexture; }
	}

	public void SpeedupIntro()
	{
		introTimeRemaining = Math.Min(introTimeRemaining, 0.5f);
	}

	/// <summary>
	/// Gives the prompting unit its waypoint (with the pending command) or its target point.
	/// </summary>
	public void HandlePromptPointPicked(Vector3 point)
	{
		Element element = PromptElement;
		if (element == null)
		{
			return;
		}
		if (element.PendingCommand == Command.Target)
		{
			element.ClearOrderedTarget();
			element.OrderedTargetPos = point;
		}
		else
		{
			element.AddWaypoint(element.PendingCommand, point, false, false);
		}
		element.PendingCommand = Command.DoNothing;
	}

	public void FinishPromptForPoint()
	{
		CancelCommand();
	}

	public void CancelCommand()
	{
		Element element = PromptElement;
		if (element != null)
		{
			element.PendingCommand = Command.DoNothing;
		}
	}

	public void LockView(Element element)
	{
		lockedElement = element;
	}

	public void UnlockView()
	{
		lockedElement = null;
	}

	public void MoveTo(Vector3 position)
	{
		destination = position;
	}

	/// <summary>
	/// Shakes the camera for an explosion at pos, scaled by forceFactor.
	/// </summary>
	public void HandleExplosion(Vector3 pos, float forceFactor)
	{
		shake = Math.Max(shake, forceFactor / (1f + (pos - orbitTarget).magnitude / 50f));
	}

	void Update()
	{
		if (BattleGlobals.Instance.CurrentPhase != BattleGlobals.Phase.Calculation)
		{
			hasBakedCalculationTexture = false;
		}
		if (!hasFinishedIntro)
		{
			introTimeRemaining -= Time.deltaTime;
			Zoom = Mathf.Lerp(startZoom, startZoom * introZoomFactor, introTimeRemaining / introDuration);
			if (introTimeRemaining <= 0)
			{
				hasFinishedIntro = true;
				if (OnIntroComplete != null)
				{
					OnIntroComplete();
				}
			}
			return;
		}
		HandleTouches();
	}

	/// <summary>
	/// One finger taps, double-taps or drags (a waypoint from one of the player's units, else the
	/// view); two fingers pan, pinch to zoom and twist to rotate.
	/// </summary>
	private void HandleTouches()
	{
		int numTouches = EasyTouch.GetTouchCount();
		if (numTouches == 0)
		{
			if (isTouching)
			{
				EndTouch();
			}
			return;
		}
		Vector2 pointer = Input.touchCount > 0 ? Input.touches[0].position : (Vector2)Input.mousePosition;
		if (!isTouching)
		{
			BeginTouch(pointer);
		}
		maxTouches = Math.Max(maxTouches, numTouches);
		if (isIgnoringTouch)
		{
			return;
		}
		if (numTouches >= 2 && Input.touchCount >= 2)
		{
			Vector2 a = Input.touches[0].position, b = Input.touches[1].position;
			Vector2 centre = new Vector2((a.x + b.x) / 2, (a.y + b.y) / 2), span = b - a;
			if (!isPinching)
			{
				isPinching = true;
				previousPinchCentre = centre;
				previousPinchSpan = span;
			}
			hasMoved = true;
			Pan(previousPinchCentre, centre);
			float previousLength = Length(previousPinchSpan), length = Length(span);
			if (!IsZoomLocked && previousLength > 1f && length > 1f)
			{
				Zoom = zoom * previousLength / length;
			}
			if (!IsPanLocked)
			{
				float twist = Mathf.DeltaAngle(Mathf.Atan2(span.y, span.x) * Mathf.Rad2Deg, Mathf.Atan2(previousPinchSpan.y, previousPinchSpan.x) * Mathf.Rad2Deg);
				TargetFacing = facing = Quaternion.AngleAxis(twist, Vector3.up) * facing;
			}
			previousPinchCentre = centre;
			previousPinchSpan = span;
		}
		else if (maxTouches == 1)
		{
			if (!hasMoved && Length(pointer - touchStart) > TapMaxMove)
			{
				hasMoved = true;
				BeginWaypointDrag();
			}
			if (hasMoved)
			{
				Vector3 ground;
				if (isDraggingWaypoint && BattleGlobals.Instance.waypointEditor.Waypoint != null && GroundPoint(pointer, out ground))
				{
					BattleGlobals.Instance.waypointEditor.Waypoint.transform.position = ground;
				}
				else if (!isDraggingWaypoint)
				{
					Pan(previousPointer, pointer);
				}
			}
		}
		previousPointer = pointer;
	}

	/// <summary>
	/// A touch that begins while a unit is placed or a target marker dragged, or on one of the
	/// player's units during setup (which SetupPositioner drags), is left to them.
	/// </summary>
	private void BeginTouch(Vector2 pointer)
	{
		isTouching = true;
		touchStart = previousPointer = pointer;
		touchStartTime = Time.time;
		hasMoved = false;
		maxTouches = 0;
		isPinching = false;
		SelectableItem item = SelectableItem.RaycastAllActive(Camera.main.ScreenPointToRay(pointer), true);
		dragItem = item != null && item.group != null ? item.group.leader.selectableItem : item;
		isIgnoringTouch = IsChoreographed || BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation
			|| BattleGlobals.Instance.InputGUIChecker.isMouseOnGUI || SetupPositioner.IsAnyDragging || TargetPlacement.IsAnyDragging
			|| (item != null && BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Setup);
	}

	private void BeginWaypointDrag()
	{
		if (dragItem != null && !IsPrompting && CanOrder(dragItem.element))
		{
			Vector3 ground;
			BattleGlobals.Instance.SelectionManager.SelectSingle(dragItem);
			if (GroundPoint(previousPointer, out ground))
			{
				dragItem.element.AddWaypoint(Command.Move, ground, true, false);
				BattleGlobals.Instance.waypointEditor.Waypoint = dragItem.element.LastWaypoint;
				isDraggingWaypoint = true;
			}
		}
	}

	private void EndTouch()
	{
		isTouching = false;
		if (isDraggingWaypoint)
		{
			isDraggingWaypoint = false;
			BattleGlobals.Instance.waypointEditor.Waypoint = null;
		}
		else if (!isIgnoringTouch && !hasMoved && maxTouches == 1)
		{
			Tap(previousPointer);
		}
	}

	/// <summary>
	/// A tap picks the point for a pending order, selects or unselects one of the player's units,
	/// or moves the selected unit to the ground tapped. A second tap soon after the first shows a
	/// unit's details, or on the ground moves the view there.
	/// </summary>
	private void Tap(Vector2 pointer)
	{
		bool isDoubleTap = Time.time - previousTapTime < DoubleTapTime && Length(pointer - previousTapPos) < 3 * TapMaxMove;
		previousTapTime = isDoubleTap ? float.MinValue : Time.time;
		previousTapPos = pointer;
		SelectableItem item = SelectableItem.RaycastAllActive(Camera.main.ScreenPointToRay(pointer), false);
		Vector3 ground;
		bool hasGround = GroundPoint(pointer, out ground);
		Element prompting = PromptElement;
		if (isDoubleTap)
		{
			if (item != null)
			{
				item.HandleDoubleTap();
			}
			else if (hasGround)
			{
				MoveTo(ground);
			}
		}
		else if (prompting != null)
		{
			if (item != null && prompting.PendingCommand == Command.Target && item.element.playerId != prompting.playerId)
			{
				prompting.ClearOrderedTarget();
				prompting.OrderedTarget = item.gameObject;
				prompting.PendingCommand = Command.DoNothing;
			}
			else if (hasGround)
			{
				HandlePromptPointPicked(ground);
			}
		}
		else if (item != null && item.element.playerId == BattleGlobals.Instance.LocalPlayer.Id)
		{
			BattleGlobals.Instance.SelectionManager.ToggleSelectSingle(item);
		}
		else if (item == null && hasGround)
		{
			Element selected = BattleGlobals.Instance.SelectionManager.GetSelectedElement();
			if (selected != null && CanOrder(selected))
			{
				selected.AddWaypoint(Command.Move, ground, true, false);
			}
		}
	}

	/// <summary>
	/// Orders go to the local player's units in the orders phase or in realtime, unless the turn
	/// is already ended or the unit's orders are locked (which is told with the error sound).
	/// </summary>
	private bool CanOrder(Element element)
	{
		BattleGlobals battle = BattleGlobals.Instance;
		bool isOrdering = (battle.CurrentPhase == BattleGlobals.Phase.Orders || battle.CurrentPhase == BattleGlobals.Phase.Realtime)
			&& !battle.HasLocalPlayerOrdered && !battle.IsGameOver && element.playerId == battle.LocalPlayer.Id;
		if (isOrdering && element.AreOrdersLocked)
		{
			battle.BattleGUI.NotifyDisabledAction();
			return false;
		}
		return isOrdering;
	}

	/// <summary>
	/// Moves the view so the ground under the pointer stays under it.
	/// </summary>
	private void Pan(Vector2 from, Vector2 to)
	{
		Vector3 a, b;
		if (!IsPanLocked && lockedElement == null && PlanePoint(from, out a) && PlanePoint(to, out b))
		{
			orbitTarget += a - b;
			destination = orbitTarget;
			PlaceCamera();
		}
	}

	private bool GroundPoint(Vector2 pointer, out Vector3 point)
	{
		point = Vector3.zero;
		return BattleGlobals.Instance.Heightfield.RayTrace(Camera.main.ScreenPointToRay(pointer), 10000f, ref point) >= 0;
	}

	private bool PlanePoint(Vector2 pointer, out Vector3 point)
	{
		Ray ray = Camera.main.ScreenPointToRay(pointer);
		float distance = ray.direction.y < -0.001f ? (orbitTarget.y - ray.origin.y) / ray.direction.y : -1f;
		point = ray.origin + ray.direction * distance;
		return distance > 0;
	}

	private static float Length(Vector2 v)
	{
		return (float)Math.Sqrt(v.x * v.x + v.y * v.y);
	}

	/// <summary>
	/// Follows a locked unit, eases toward the target of a move and turn (which ends a scripted
	/// move), then places the camera.
	/// </summary>
	void LateUpdate()
	{
		if (BattleGlobals.Instance.CurrentPhase == BattleGlobals.Phase.Calculation)
		{
			hasBakedCalculationTexture = true;
		}
		if (lockedElement != null)
		{
			destination = lockedElement.xform.position;
		}
		Vector3 toDestination = destination - orbitTarget;
		orbitTarget = toDestination.magnitude < 0.1f ? destination : orbitTarget + toDestination * Math.Min(1f, Time.deltaTime / MoveSmoothTime);
		float turn = Mathf.DeltaAngle(Mathf.Atan2(facing.x, facing.z) * Mathf.Rad2Deg, Mathf.Atan2(targetFacing.x, targetFacing.z) * Mathf.Rad2Deg);
		facing = Math.Abs(turn) < 1f ? targetFacing : Quaternion.AngleAxis(turn * Math.Min(1f, Time.deltaTime / MoveSmoothTime), Vector3.up) * facing;
		if (IsChoreographed && orbitTarget == destination && facing == targetFacing)
		{
			IsChoreographed = false;
		}
		PlaceCamera();
	}

	private void PlaceCamera()
	{
		float pitch = Mathf.Lerp(30f, 60f, (zoom - minZoom) / (maxZoom - minZoom)) / Mathf.Rad2Deg;
		Vector3 position = orbitTarget - facing * (zoom * (float)Math.Cos(pitch)) + Vector3.up * (zoom * (float)Math.Sin(pitch));
		if (shake > 0.01f)
		{
			position += Vector3.up * (shake * (float)Math.Sin(Time.time * 60f));
			shake *= 0.9f;
		}
		xform.position = position;
		xform.LookAt(orbitTarget, Vector3.up);
	}
}
