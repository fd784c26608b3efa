/*
 * Defines a tutorial step where the player drags an element to issue a given order, Move unless
 * another command is passed, to a target point. Both constructors share Setup, which configures
 * the drag animation and hooks the start and completion callbacks.
 */
using UnityEngine;

using static Tutorial;

    public class MoveTutorialStep : TutorialStep
    {
        private Element element;
        private Command command;

        public MoveTutorialStep(Element element)
        {
            Setup(element, Command.Move);
        }

        public MoveTutorialStep(Element element, Command command)
        {
            Setup(element, command);
        }

        public bool MoveIsComplete(TutorialStep step)
        {
            var complete = false;

            Vector3 offset = Vector3.zero;

            // The offset ignores height: (12, 30, 16) becomes (12, 0, 16), length 20, which
            // already counts as too far.
            if (element.CurrentWaypoint != null)
            {
                offset = element.CurrentWaypoint.transform.position - step.AnimationEndWorldPos;
                offset.y = 0;
            }

            if (EasyTouch.GetTouchCount() != 1 && element.CurrentWaypoint != null && element.CurrentWaypoint.command != command)
            {
                step.CurrentFeedback = TutorialStep.Feedback.WrongOrder;
                element.ClearWaypoints();
            }
            else if (EasyTouch.GetTouchCount() != 1 && element.CurrentWaypoint != null && offset.magnitude >= 20f)
            {
                step.CurrentFeedback = TutorialStep.Feedback.WrongLocation;
                element.ClearWaypoints();
            }

            // Completion needs no touches, the expected command and a horizontal offset under 20;
            // with one finger still down nothing is rejected or accepted.
            complete = EasyTouch.GetTouchCount() == 0
                && element.CurrentWaypoint != null
                && element.CurrentWaypoint.command == command
                && offset.magnitude < 20f;

            if (complete)
            {
                // On success the waypoint is snapped exactly onto the target point, height
                // included.
                element.CurrentWaypoint.transform.position = step.AnimationEndWorldPos;
            }

            return complete;
        }

        public void InitMoveTutorialStep(TutorialStep step)
        {
            // Vector3.zero means unset here: positions configured in advance are kept and only
            // zero ones fall back to the element's position, so a value set to exactly the origin
            // is also treated as unset.
            if (step.CameraTargetPos == Vector3.zero)
            {
                step.CameraTargetPos = element.transform.position;
            }

            if (step.AnimationStartWorldPos == Vector3.zero)
            {
                step.AnimationStartWorldPos = element.transform.position;
            }
        }

        private void Setup(Element element, Command command)
        {
            this.element = element;
            this.command = command;

            Animation = TutorialAnimation.Drag;
            AnimationDuration = 3f;
            ShowTarget = true;
            ShowTargetSize = 8f;
            OnStart = (step) => { InitMoveTutorialStep(step); };
            IsComplete = (step) => { return MoveIsComplete(step); };
        }
    }
