/*
 * Destroys its game object in the simulation update step once the Element on this object or a
 * parent is Dead or Burning. Steps reports only Update, so the other simulation hooks stay empty.
 * OnDisable unregisters it from BattleGlobals.
 */
using UnityEngine;

[RequireComponent(typeof(Element))]
public class DestroyWhenDead : MonoBehaviour, ISimulator
{
  private Element element;
  
  void Start( )
  {
    element = Utility.GetComponentInParents(this.gameObject, typeof(Element)) as Element;
  }
  
  void OnDisable( )
  {
    BattleGlobals.Instance.UnregisterSimulator( this );
  }
  
  public SimulationStep Steps
  {
    get { return ( SimulationStep.Update ); }
  }

  public void SimulationEarlyUpdate( )
  {  }

  public void SimulationLateUpdate( )
  {  }

  public void SimulationEarliestUpdate( )
  {  }
  
  public Element OwningElement
  {
    get { return ( element ); }
  }
  
  public void SimulationUpdate( )
  {
    if ( element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Dead ||
         element.BehaviorState == BehaviorStateSnapshot.BehaviorState.Burning)
    {
      Destroy(this.gameObject);
    }
  }
}
