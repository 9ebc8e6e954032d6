/*
 * Turns button clicks on a player's card into selection changes reported to a PlayerInputManager
 * found by name. It also forwards highlight and grey-out requests to the CardModel on the same
 * object. A selected card is raised 0.15 world units, and deselecting lowers it by the same
 * amount.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardSelection : MonoBehaviour
{
    PlayerInputManager inputManager;
    public bool isSelected;
    public bool isPlayersCard;
    public bool success;

    private void OnEnable()
    {
        // The listener is removed before it is added, so enabling the object again keeps one
        // click handler.
        if (gameObject.GetComponent<Button>() != null)
        {
            gameObject.GetComponent<Button>().onClick.RemoveListener(OnMouseClick);
            gameObject.GetComponent<Button>().onClick.AddListener(OnMouseClick);
        }
        // Needs a scene object named InputManager that carries a PlayerInputManager, or this line
        // throws.
        inputManager = GameObject.Find("InputManager").GetComponent<PlayerInputManager>();
    }

    /// <summary>
    /// Clicks on cards that are not the player's do nothing.
    /// </summary>
    private void OnMouseClick()
    {

        if (isPlayersCard)
        {
            if (!isSelected)
            {
                inputManager.SetSelectedCards(this, GetComponent<CardModel>().cardIndex, true);

                // success is read right after the manager call, so whatever that call leaves here
                // decides whether the card is raised.
                if (success)
                {
                    SelectCard();
                }
               
            }
            else
            {
                DeselectCard();
            }
        }
       

    }

    public bool IsCardAvailableToPlay()
	{
        return GetComponent<CardModel>().IsCardAvailableToPlay();
	}
    public void HighlightCards()
	{
        GetComponent<CardModel>().SelectCard(true);
    }
    public void UnHighlightCards()
    {
        GetComponent<CardModel>().SelectCard(false);
    }

    public void GreyOutCards()
	{
        GetComponent<CardModel>().GreyOut(true);
    }
    public void RemoveGreyOut()
    {
        GetComponent<CardModel>().GreyOut(false);
    }
    public void SelectCard()
    {
        // Moves by a fixed offset, not to a stored position, so each SelectCard needs one matching
        // DeselectCard or the card drifts.
        Vector3 moveCard = transform.position;
        moveCard.y += 0.15f;

        transform.position = moveCard;
        GetComponent<CardModel>().SelectCard(true);
    }

    public void DeselectCard()
    {
        Vector3 moveCard = transform.position;
        moveCard.y -= 0.15f;

        transform.position = moveCard;
        GetComponent<CardModel>().SelectCard(false);

        inputManager.SetSelectedCards(this, GetComponent<CardModel>().cardIndex, false);
    }


}
