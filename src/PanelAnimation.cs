/*
 * Tweens the object's scale with LeanTween, up to scaleUp when enabled and toward scaleDown when
 * disabled, each over timeSpan seconds.
 */
using UnityEngine;

public class PanelAnimation : MonoBehaviour
{
    public float timeSpan = 0.6f;
    public Vector3 scaleUp = new Vector3(1, 1, 1);
    public Vector3 scaleDown = new Vector3(0.3f, 0.3f, 0.3f);

    private void OnEnable()
    {
        LeanTween.scale(gameObject, scaleUp, timeSpan);
    }

    private void OnDisable()
    {
        LeanTween.scale(gameObject, scaleDown, timeSpan);
    }
}
