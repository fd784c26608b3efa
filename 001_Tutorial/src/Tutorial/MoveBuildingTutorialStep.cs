/*
 * Defines a tutorial step in which the player drags a move order from an element onto a building.
 * Its camera and drag animation start at the element, and its completion check rejects wrong
 * orders or drop points, then redirects an accepted waypoint to the building.
 */
using UnityEngine;

using static Tutorial;

    public class MoveBuildingTutorialStep : TutorialStep
    {
        private Element element;
        private Building building;

        public MoveBuildingTutorialStep(Element element, Building building)
        {
            this.element = element;
            this.building = building;

            Animation = TutorialAnimation.Drag;
            AnimationDuration = 3f;
            ShowTarget = true;
            ShowTargetSize = 8f;
            OnStart = (step) => { InitMoveBuildingTutorialStep(step); };
            IsComplete = (step) => { return MoveIsComplete(step); };
        }

        public void InitMoveBuildingTutorialStep(TutorialStep step)
        {
            step.CameraTargetPos = element.transform.position;
            step.AnimationStartWorldPos = element.transform.position;
        }

        public bool MoveIsComplete(TutorialStep step)
        {
            var complete = false;
            // Rejections are checked only when the touch count is not 1, that is, after the drag
            // is released or with several fingers down, so an order still being dragged is left
            // alone.
            if (EasyTouch.GetTouchCount() != 1 && element.CurrentWaypoint != null && (element.CurrentWaypoint.command != Command.Move) && (element.CurrentWaypoint.command != Command.MoveFast))
            {
                step.CurrentFeedback = TutorialStep.Feedback.WrongOrder;
                element.ClearWaypoints();
            }
            else if (EasyTouch.GetTouchCount() != 1 && element.CurrentWaypoint != null)
            {
                // Distance is measured in 3D, height included; a waypoint 15 units from the target
                // passes, one 25 away is cleared as a wrong location.
                var distanceDiff = (element.CurrentWaypoint.transform.position - step.AnimationEndWorldPos).magnitude;
                if (distanceDiff >= 20f)
                {
                    step.CurrentFeedback = TutorialStep.Feedback.WrongLocation;
                    element.ClearWaypoints();
                }
            }

            complete = EasyTouch.GetTouchCount() == 0
                && element.CurrentWaypoint != null
                && ((element.CurrentWaypoint.command == Command.Move) || (element.CurrentWaypoint.command == Command.MoveFast))
                && (element.CurrentWaypoint.transform.position - step.AnimationEndWorldPos).magnitude < 20f;

            if (complete)
            {
                // The waypoint is moved to the building's aimPoint converted from building-local
                // to world space, and both the waypoint and the element are pointed at the
                // building.
                element.CurrentWaypoint.transform.position = building.transform.TransformPoint(building.aimPoint);

                element.CurrentWaypoint.destinationBuilding = building;

                element.DestinationBuilding = building;
            }

            return complete;
        }
    }
