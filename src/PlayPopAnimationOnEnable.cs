/*
 * On every enable, cancels any earlier tween and pending Hide, then grows the RectTransform's size
 * from zero to FullSize over half a second with Ease. The object hides five seconds later, or with
 * autoclose three seconds after the tween ends, 3.5 seconds in.
 */
using UnityEngine;

public class PlayPopAnimationOnEnable : MonoBehaviour
{
    public LeanTweenType Ease;
    private RectTransform rectTransform;
    public Vector2 FullSize;
    LTDescr tween;
    public bool autoclose = false;

    private void Start()
    {
    }

    private void OnEnable()
    {
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
        rectTransform.sizeDelta = Vector2.zero;

        if(tween != null)
        {
            LeanTween.cancel(tween.id);
        }
        CancelInvoke("Hide");
        tween = LeanTween.value(gameObject, size => { rectTransform.sizeDelta = size; }
        , Vector2.zero, FullSize, .5f).setEase(Ease).
            setOnComplete(delegate
            {
                if (autoclose)
                {
                    Invoke("Hide", 3);
                }
            });
        Invoke("Hide", 5);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    private void OnDisable()
    {
        // Resets the size so a later enable starts the pop from zero.
        rectTransform.sizeDelta = Vector2.zero;
    }
}
