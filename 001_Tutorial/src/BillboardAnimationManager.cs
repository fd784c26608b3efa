using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Manages a set of BillboardAnimation children that control the visuals for engagement
/// </summary>
public class BillboardAnimationManager : MonoBehaviour
{
    private Element element;
    private float loopingAnimationsOffset;
    private Dictionary<BehaviorStateSnapshot.BehaviorState, BillboardAnimation> animations = new Dictionary<BehaviorStateSnapshot.BehaviorState, BillboardAnimation>();
    private BehaviorStateSnapshot.BehaviorState currentState = BehaviorStateSnapshot.BehaviorState.Unknown;

    void Start()
    {
        element = gameObject.GetComponent<Element>();
        // Looks on this object first, then in its parents.
        if (null == element) { element = (Element)Utility.GetComponentInParents(this.gameObject, typeof(Element)); }

        animations = new Dictionary<BehaviorStateSnapshot.BehaviorState, BillboardAnimation>();
        foreach (BillboardAnimation billboardAnimation in this.GetComponentsInChildren<BillboardAnimation>())
        {
            // One animation per state; a later child with the same state replaces an earlier one.
            animations[billboardAnimation.behaviorState] = billboardAnimation;
            // Only Idle is shown until the first state change.
            billboardAnimation.enabled = (billboardAnimation.behaviorState == BehaviorStateSnapshot.BehaviorState.Idle);
        }
    }

    /// <summary>
    /// Sets the current animation on a character item
    /// </summary>
    /// <param name="behaviorState">The behavior state to set the item to</param>
    public void SetBehaviorState(BehaviorStateSnapshot.BehaviorState behaviorState)
    {
        if (behaviorState == BehaviorStateSnapshot.BehaviorState.WalkShooting)
        {
            // WalkShooting is shown with the Moving animation.
            behaviorState = BehaviorStateSnapshot.BehaviorState.Moving;
        }

        // Setting the same state again does nothing, so looping animations are not restarted.
        if (currentState != behaviorState)
        {
            currentState = behaviorState;
            foreach (BillboardAnimation billboardAnimation in animations.Values)
            {
                billboardAnimation.enabled = (billboardAnimation.behaviorState == behaviorState);
                // Idle and CrouchIdle are reset to the unit's offset on every change, even when
                // they are disabled, so each unit resumes with its own phase.
                if (billboardAnimation.behaviorState == BehaviorStateSnapshot.BehaviorState.Idle || billboardAnimation.behaviorState == BehaviorStateSnapshot.BehaviorState.CrouchIdle)
                {
                    billboardAnimation.Reset(loopingAnimationsOffset);
                }
            }
        }
    }

    /// <summary>
    /// Set the offset for the looping animations so it doesn't look synchronized
    /// </summary>
    /// <param name="offset"></param>
    public void SetLoopingAnimationsOffset(float offset)
    {
        // Takes effect only at the next state change.
        loopingAnimationsOffset = offset;
    }
}
