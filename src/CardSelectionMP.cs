/*
 * Handles taps on a card's Button. For the player's own cards, tapping an unselected card asks
 * InputManagerMP to take it and raises the card only if success is then true. Tapping a selected
 * card lowers it and tells the manager to drop it. The other methods forward highlight and
 * grey-out to CardModel.
 */
using UnityEngine;
using UnityEngine.UI;

public class CardSelectionMP : MonoBehaviour
{
    InputManagerMP inputManager;
    public bool isSelected = false;
    public bool isPlayersCard=false;
    public bool success= false;

    private void OnEnable()
    {
        if (gameObject.GetComponent<Button>() != null)
        {
            // Removed first, so enabling the card again leaves one listener.
            gameObject.GetComponent<Button>().onClick.RemoveListener(OnMouseClick);
            gameObject.GetComponent<Button>().onClick.AddListener(OnMouseClick);
        }

        // The lookup is by object name on every enable, so a scene object named Manager that
        // carries InputManagerMP must exist before any click.
        inputManager = GameObject.Find("Manager").GetComponent<InputManagerMP>();

    }
    void OnMouseClick()
    {
        if (this.isPlayersCard)
        {
            if (!isSelected)
            {
                inputManager.SetSelectedCards(this, this.GetComponent<CardModel>().cardIndex, true);
                // Only the value of success after SetSelectedCards decides whether the card is
                // raised; nothing here resets it, so a true value carries over to later clicks.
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


        return this.GetComponent<CardModel>().IsCardAvailableToPlay();
    }

    public void HighlightCards()
    {
        this.GetComponent<CardModel>().SelectCard(true);
    }

    public void UnHighlightCards()
    {
        this.GetComponent<CardModel>().SelectCard(false);
    }
    public void GreyOutCards()
    {

        this.GetComponent<CardModel>().GreyOut(true);
    }

    public void RemoveGreyOut()
    {
        this.GetComponent<CardModel>().GreyOut(false);
    }

    public void SelectCard()
    {
        Vector3 temp = this.transform.position;
        // Select raises by 0.15 world units and Deselect lowers by the same amount, so the two
        // must alternate or the card drifts off its row.
        temp.y += 0.15f;
        this.transform.position = temp;
        this.GetComponent<CardModel>().SelectCard(true);
    }

    public void DeselectCard()
    {
        Vector3 temp = this.transform.position;
        temp.y -= 0.15f;
        this.transform.position = temp;
        this.GetComponent<CardModel>().SelectCard(false);
        inputManager.SetSelectedCards(this, this.GetComponent<CardModel>().cardIndex, false);

    }

}
