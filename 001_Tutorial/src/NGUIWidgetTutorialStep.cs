/*
 * Tutorial step that, on start, finds an NGUI widget by scene path and animates in screen
 * coordinates from 90,40 pixels down-left of its first child sprite to 40 pixels left of it.
 */
using UnityEngine;

public class NGUIWidgetTutorialStep : Tutorial.TutorialStep
{
    public NGUIWidgetTutorialStep(string widgetPath)
    {
        OnStart = (step) =>
        {
            var uiCamera = GameObject.Find("/NGUI/Camera").camera;
            var widget = GameObject.Find(widgetPath);

            if (widget != null)
            {
                var widgetSprite = widget.GetComponentInChildren<UISprite>();
                var widgetScreenPos = uiCamera.WorldToScreenPoint(widgetSprite.transform.position);

                step.AnimationStartWorldPos = new Vector3(widgetScreenPos.x - 90.0f, widgetScreenPos.y - 40.0f, 1);
                step.AnimationEndWorldPos = new Vector3(widgetScreenPos.x - 40.0f, widgetScreenPos.y - 0.0f, 1);
            }
        };

        IsScreenPositioned = true;
        AnimationDuration = 3.0f;
        AnimationRestartTime = 0.1f;
    }
}
