/*
 * Snaps the object to one edge of the main camera's orthographic view each time the component is
 * enabled. Edges come from orthographicSize and aspect only, not from the camera's position.
 */
using UnityEngine;

public class ScreenRelativePosition : MonoBehaviour
{
    public enum ScreenEdge {
        LEFT,
        RIGHT,
        TOP,
        BOTTOM
    }

    public ScreenEdge screenEdge;
    public float yOffset;
    public float xOffset;

    void OnEnable()
    {
        // Only the axis for the chosen edge is overwritten; the other coordinates keep their
        // current values.
        Vector3 position = transform.position;

        Camera cam = Camera.main;

        switch(screenEdge) {
            case ScreenEdge.RIGHT:
                // Half the view width is aspect times size. Size 5 and aspect 1.6 give x = 8
                // before xOffset.
                position.x = cam.aspect * cam.orthographicSize + xOffset;
                break;
            case ScreenEdge.TOP:
                position.y = cam.orthographicSize + yOffset;
                break;
            case ScreenEdge.LEFT:
                position.x = -cam.aspect * cam.orthographicSize + xOffset;
                break;
            case ScreenEdge.BOTTOM:
                position.y = -cam.orthographicSize + yOffset;
                break;
        }

        transform.position = position;
        
    }
}
