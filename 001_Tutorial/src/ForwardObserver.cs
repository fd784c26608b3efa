/*
 * Links a spotting element to its support batteries. Start gathers the Munition components of each
 * battery and hands them to the element. Each Update step compares the element's ordered target
 * with the one last acted on. When it differs, the batteries are called on the new ground position
 * or target object, or cancelled when neither is set; movement cancels active missions instead.
 * The late step drops the ordered position when a battery is idle, and the element's weapons stay
 * on safety while spotting.
 */
using System.Collections.Generic;
using UnityEngine;

public class ForwardObserver : MonoBehaviour, ISimulator
{
    public SupportBattery[] batteries;

    private Element element;
    private Vector3 previousTargetPos = new Vector3(-1,-1,-1);
    private GameObject previousTarget;

    public List<Munition> munitions = new List<Munition>();

    Spotter spotter;

    Weapon[] weapons;

	// Use this for initialization
	void Start () {
        weapons = GetComponentsInChildren<Weapon>();
        spotter = GetComponent<Spotter>();
        element = GetComponent<Element>();
        foreach (SupportBattery battery in batteries)
        {
            foreach (Munition ammo in battery.GetComponents<Munition>())
            {
                munitions.Add(ammo);
            }
        }
        element.AddExternalMunitions(munitions);
	}

    public bool IsSpotting { get; set; }

    public SimulationStep Steps
    {
        get { return SimulationStep.Update | SimulationStep.LateUpdate; }
    }

    public void SimulationEarlyUpdate()
    {
        
    }

    public void SimulationLateUpdate()
    {
        //if we have a target in mind, and are not calling in arty, remove the target
        if (element.OrderedTargetPos.x > 0.0f)
        {
            foreach (SupportBattery battery in this.batteries)
            {
                if (battery.CurrentActivity == SupportBattery.SupportActivity.Idle)
                {
                    element.OrderedTargetPos = Vector3.zero;
                    IsSpotting = false;
                }
            }
        }
    }

    public void SimulationEarliestUpdate()
    {
    }

    public Element OwningElement
    {
        get { return this.element; }
    }

    public void SimulationUpdate()
    {
        // Any movement cancels batteries at any stage of a mission and forgets the last target, so
        // a standing order is called again once the element stops.
        if (element.Velocity.sqrMagnitude > 0.0f)
        {
            foreach (SupportBattery battery in this.batteries)
            {
                if (battery.CurrentActivity == SupportBattery.SupportActivity.Calling ||
                    battery.CurrentActivity == SupportBattery.SupportActivity.Preparing ||
                    battery.CurrentActivity == SupportBattery.SupportActivity.Spotting ||
                    battery.CurrentActivity == SupportBattery.SupportActivity.SpottingFinished)
                {
                    battery.Cancel();
                }
            }
            previousTargetPos = Vector3.zero;
            previousTarget = null;
            this.IsSpotting = false;
        }
        //if we have a target which isn't the one we checked last, call for arty
        else if (!Utility.AreEqual2D(previousTargetPos, element.OrderedTargetPos) || 
            element.OrderedTarget != previousTarget)
        {
            // For human players, a ground position outside the spotter's line of sight is dropped
            // before any call.
            if (element.OrderedTargetPos.x > 0.0f && !BattleGlobals.Instance.GetPlayer(element.playerId).IsAI && !spotter.HasLOS(element.OrderedTargetPos))
            {
                element.OrderedTargetPos = Vector3.zero;
                IsSpotting = false;
            }
            if (element.OrderedTargetPos.x > 0.0f)
            {
                foreach(SupportBattery battery in this.batteries)
                {
                    battery.Call(element.OrderedTargetPos);
                }
                IsSpotting = true;
            }
            else
            {
                // With no usable ground position, an ordered object is called at its current
                // position, captured once per change.
                if (element.OrderedTarget != null)
                {
                    foreach (SupportBattery battery in this.batteries)
                    {
                        battery.Call(element.OrderedTarget.transform.position);
                    }
                    IsSpotting = true;
                }
                else
                {
                    foreach (SupportBattery battery in this.batteries)
                    {
                        battery.Cancel();
                    }
                    this.IsSpotting = false;
                }
            }
            // Remembering what was acted on keeps the batteries from being called again every
            // update for an unchanged order.
            previousTargetPos = element.OrderedTargetPos;
            previousTarget = element.OrderedTarget;
        }

        foreach (Weapon wep in weapons)
        {
            //your main gun is locked when you're spotting
            wep.IsSafetyOn = this.IsSpotting;
        }
	}
}
