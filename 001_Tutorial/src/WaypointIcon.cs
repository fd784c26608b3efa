/*
 * When OnDoubleClick runs, selects the waypoint's element on its own if it is selectable and
 * closes its advanced orders popup. It then sends the element a Target command and moves the
 * camera to the waypoint.
 */
using UnityEngine;


public class WaypointIcon : MonoBehaviour
{
    public Waypoint waypoint;
    
    void OnDoubleClick()
    {
        
        SelectableItem selectableItem = waypoint.element.GetComponent<SelectableItem>();
        if (null != selectableItem)
        {
            BattleGlobals.Instance.SelectionManager.SelectSingle(selectableItem);
            selectableItem.AdvancedOrdersPopupActive = false;
        }
        
        waypoint.element.HandleCommand(Command.Target);
        BattleGlobals.Instance.CameraController.MoveTo(waypoint.xform.position);
    }
       
}
