/*
 * Holds a card's sprites and index and drives its looks: face or back on the UI Image, a selection
 * outline, a grey overlay that also disables the card's Button, and a blinking green overlay.
 * Playability is read back from that Button, so greying out is what makes a card unplayable.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class CardModel : MonoBehaviour
{
    private Image image;
    public Sprite[] cardFaces;
    public Sprite cardBack;
    public Image selectionOutline;
    public GameObject greyOutImage;
    public GameObject greenOutImage;
    /// <summary>
    /// Index into cardFaces that ToggleFace uses.
    /// </summary>
    public int cardIndex;

    private void OnEnable()
    {
        // Fetched on enable, so ToggleFace works only after the object has been enabled.
        image = GetComponent<Image>();
    }

    public void SelectCard(bool isSelected)
    {
        if (isSelected)
        {
            selectionOutline.enabled = true;
        }
        else
        {
            selectionOutline.enabled = false;
        }
    }
    
    public void AnimateGreenColor()
	{
        StartCoroutine(AnimateGreenColorCoroutine());
    }

    /// <summary>
    /// Blinks the green overlay on, off, on, off at half-second steps, about 1.5 seconds in all,
    /// and leaves it hidden.
    /// </summary>
    public IEnumerator AnimateGreenColorCoroutine()
	{
        GreenOut(true);
        yield return new WaitForSeconds(0.5f);
        GreenOut(false);
        yield return new WaitForSeconds(0.5f);
        GreenOut(true);
        yield return new WaitForSeconds(0.5f);
        GreenOut(false);
    }

    public bool IsCardAvailableToPlay()
	{
        return GetComponent<Button>().interactable;
	}

    public void GreyOut(bool _greyOut)
	{
        if (_greyOut)
        {
            greyOutImage.SetActive(true);
            GetComponent<Button>().interactable = false;
        }
        else
        {
            greyOutImage.SetActive(false);
            GetComponent<Button>().interactable = true;
        }
    }
    void GreenOut(bool _greenOut)
    {
        if (_greenOut)
        {
            greenOutImage.SetActive(true);
        }
        else
        {
            greenOutImage.SetActive(false);
        }
    }

    public void ToggleFace(bool isShowFace)
    {
        if (isShowFace)
        {
            image.sprite = cardFaces[cardIndex];
        }
        else
        {
            Debug.Log("ToggleFace : Flipped");
            image.sprite = cardBack;
        }
    }
}
