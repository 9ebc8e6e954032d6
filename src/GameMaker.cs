/*
 * Moves cards between the two DeckView components on the Player and Dealer objects, and toggles
 * and shuffles their displayed decks. Start fetches both components and calls
 * CardsValue.MakeCardsValue before initializing either deck. Each transfer pops card indices from
 * one deck and pushes them into the other, then rebuilds both decks with MakeDeck. The show
 * methods keep their own visibility flag per deck.
 */
using UnityEngine;
using UnityEngine.UI;

public class GameMaker : MonoBehaviour{

    private DeckView playerDeckView;
    private DeckView dealerDeckView;

    public GameObject Player;
    public GameObject Dealer;

    /// <summary>
    /// Both flags start false, so the first show call on a non-empty deck flips it rather than
    /// hiding it.
    /// </summary>
    private bool isDealerDeckVisible;
    private bool isPlayerDeckVisible;

    public int numberOfPlayers = 1;

    void Start(){

        playerDeckView = Player.GetComponent<DeckView>();
        dealerDeckView = Dealer.GetComponent<DeckView>();
        CardsValue.MakeCardsValue();
        playerDeckView.Initialize();
        dealerDeckView.Initialize();

    }//Start();

    void DisplayPlayerHandsValues(){

        for(int i = 0; i < playerDeckView.values.Count; i++){

            Debug.Log(playerDeckView.values[i] + " " + playerDeckView.values[i]);

        }//for();

    }//DisplayPlayerHandsValues();

    public void MakeDeckToPlayerDeck(int _numberOfCards){

        for(int i = 0; i < _numberOfCards; i++){

            // PopoutCardFromDeck returns -1 when no card can be taken from the dealer's deck.
            int _cardIndex = dealerDeckView.PopoutCardFromDeck();

            // On a -1 the method returns at once: cards already moved stay in the player's deck,
            // and neither MakeDeck nor the value log runs. Both decks are rebuilt only after every
            // requested card has moved.
            if(_cardIndex != -1){

                playerDeckView.PushInCardToDeck(_cardIndex);

            }else {

                Debug.Log("[ Message ]: First Make Deck For Dealer");

                return;

            }//Else If Checker For > Popout Card From Deck [];

        }

        //Pushed The Cards To The Deck;

        dealerDeckView.MakeDeck();
        playerDeckView.MakeDeck();

        DisplayPlayerHandsValues();

    }//MakeDeckToPlayerDeck();

    public void GetPlayerCardValue(){

    }//GetPlayerCardValue();

    public void GetPlayerCardFamily(){

    }//GetPlayerCardFamily();

    public void MakeDeckToDealerDeck(int _numberOfCards){

        Debug.Log("[ Message ]: Adding cards to Dealer's Deck");

        for(int i = 0; i < _numberOfCards; i++){

            // Mirrors MakeDeckToPlayerDeck in the other direction, with the same early return on
            // -1.
            int _cardIndex = playerDeckView.PopoutCardFromDeck();

            if(_cardIndex != -1){

                dealerDeckView.PushInCardToDeck(_cardIndex);

            }else {

                Debug.Log("[ Message ]: First Make Deck For Dealer");

                return;

            }//Else If Checker For > Popout Card From Deck[];

        }

        // Both decks are rebuilt only after the full requested count has moved.
        playerDeckView.MakeDeck();
        dealerDeckView.MakeDeck();


    }//MakeDeckToDealerDeck();

    public void ShowPlayerDeck(){

        if(!playerDeckView.isEmpty){

            // The flag changes only here, so each call alternates between HideDeck and FlipDeck;
            // an empty deck leaves the flag unchanged.
            if(isPlayerDeckVisible){

                isPlayerDeckVisible = false;

                playerDeckView.HideDeck();

            }else{

                isPlayerDeckVisible = true;

                playerDeckView.FlipDeck();

            }//Else If Player Deck Visible Checker;

        }

    }//ShowPlayerDeck();

    public void ShowDealerDeck(){

        if(!dealerDeckView.isEmpty){

            if(isDealerDeckVisible){

                isDealerDeckVisible = false;

                dealerDeckView.HideDeck();

            }else {

                isDealerDeckVisible = true;

                dealerDeckView.FlipDeck();

            }//Dealer Deck Visible
                
        }

    }//ShowDealerDeck();

    public void ShufflePlayerDeck(){

        playerDeckView.ShuffleDeck();

    }//ShufflePlayerDeck();

    public void ShuffleDealerDeck(){

        dealerDeckView.ShuffleDeck();

    }//ShuffleDealerDeck();

}//C>GameMaker;
