using System;
using UnityEngine;

/// <summary>
/// The battle camera and the player's touch input on the battlefield: panning, zooming and
/// rotating the view, selecting units, and picking the point for an order that asks for one.
/// </summary>
public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Set once the calculation background has been drawn.
	/// </summary>
	public bool hasBakedCalculationTexture;

	/// <summary>
	/// Raised when the camera's opening fly-over ends.
	/// </summary>
	public event Action OnIntroComplete;

	public bool IsZoomLocked { get; set; }
	public bool IsPanLocked { get; set; }

	/// <summary>
	/// Set while a script moves the camera rather than the player.
	/// </summary>
	public bool IsCoreographed { get; set; }

	public float Zoom
	{
		get { throw new NotImplementedException(); }
		set { throw new NotImplementedException(); }
	}

	public float MinZoom
	{
		get { throw new NotImplementedException(); }
	}

	public float MaxZoom
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// The flat direction the camera looks in.
	/// </summary>
	public Vector3 TargetFacing
	{
		get { throw new NotImplementedException(); }
		set { throw new NotImplementedException(); }
	}

	/// <summary>
	/// The ground point the camera orbits.
	/// </summary>
	public Vector3 OrbitTargetPosition
	{
		get { throw new NotImplementedException(); }
	}

	public bool HasFinishedIntro
	{
		get { throw new NotImplementedException(); }
	}

	/// <summary>
	/// True while an order waits for the player to pick its point.
	/// </summary>
	public bool IsPrompting
	{
		get { throw new NotImplementedException(); }
	}

	public bool IsViewLocked
	{
		get { throw new NotImplementedException(); }
	}

	public bool IsDraggingWaypoint
	{
		get { throw new NotImplementedException(); }
	}

	public bool IsMoving
	{
		get { throw new NotImplementedException(); }
	}

	public bool IsCalculationBackgroundReady
	{
		get { throw new NotImplementedException(); }
	}

	public void SpeedupIntro()
	{
		throw new NotImplementedException();
	}

	public void HandlePromptPointPicked(Vector3 point)
	{
		throw new NotImplementedException();
	}

	public void FinishPromptForPoint()
	{
		throw new NotImplementedException();
	}

	public void CancelCommand()
	{
		throw new NotImplementedException();
	}

	public void LockView(Element element)
	{
		throw new NotImplementedException();
	}

	public void UnlockView()
	{
		throw new NotImplementedException();
	}

	public void MoveTo(Vector3 position)
	{
		throw new NotImplementedException();
	}

	/// <summary>
	/// Shakes the camera for an explosion at pos, scaled by forceFactor.
	/// </summary>
	public void HandleExplosion(Vector3 pos, float forceFactor)
	{
		throw new NotImplementedException();
	}
}
