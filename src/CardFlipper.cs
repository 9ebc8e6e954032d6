/*
 * Animates a card turning over by squeezing its x scale along an inspector curve and swapping the
 * sprite halfway. FlipCard and HideCard share one coroutine handle, so a new request cancels the
 * turn in progress. Both end by telling the CardModel on the same object which side now shows.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CardFlipper : MonoBehaviour
{
    private SpriteRenderer spriteRenderer;
    private CardModel model;
    public AnimationCurve curve;
    public float duration = 0.5f;
    /// <summary>
    /// Handle of the running turn, kept so the next request can stop it.
    /// </summary>
    private Coroutine turning;
    // Start is called before the first frame update
    void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        model = GetComponent<CardModel>();
    }

    public void FlipCard(int cardIndex)
    {
        // Stops a flip or hide still running, so only one turns the card at a time.
        if (turning != null) StopCoroutine(turning);
        turning = StartCoroutine(Flip(cardIndex));
        Debug.LogError("Flip Cards Called");
    }

    public void HideCard(int cardIndex)
    {
        if (turning != null) StopCoroutine(turning);
        turning = StartCoroutine(Hide(cardIndex));
    }

    private IEnumerator Flip(int cardIndex)
    {
        Debug.LogError("Now Flipping Cards");

        // Starts from the back. time is a 0-to-1 fraction: with duration 0.5 at 60 frames per
        // second each frame adds about 0.033, so the turn lasts about 30 frames and switches to
        // the face once time reaches 0.5.
        spriteRenderer.sprite = model.cardBack;
        float time = 0f;
        while(time <= 1f)
        {
            float scale = curve.Evaluate(time);
            time += Time.deltaTime / duration;

            Vector3 localScale = transform.localScale;
            localScale.x = scale;
            transform.localScale = localScale;

            if(time >= 0.5f)
            {
                spriteRenderer.sprite = model.cardFaces[cardIndex];
            }
            yield return new WaitForEndOfFrame();
        }
        // Restores full width, since the last curve sample need not be 1.
        transform.localScale = Vector3.one;
        model.ToggleFace(true);
    }

    private IEnumerator Hide(int cardIndex)
    {
        spriteRenderer.sprite = model.cardFaces[cardIndex];
        float time = 0f;
        while (time <= 1f)
        {
            float scale = curve.Evaluate(time);
            time += Time.deltaTime / duration;

            Vector3 localScale = transform.localScale;
            localScale.x = scale;
            transform.localScale = localScale;

            if (time >= 0.5f)
            {
                spriteRenderer.sprite = model.cardBack;
            }
            yield return new WaitForEndOfFrame();
        }
        model.ToggleFace(false);
    }

}
