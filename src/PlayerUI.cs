/*
 * Drives the table's seat profiles and game panels for a networked card game. Player lists arrive
 * as AllPlayersInfo and may be merged with players who left. Each list is sorted by playerIndex
 * and walked from the local player's entry, so the local player lands in profile slot 0 and the
 * others follow at an even stride across playerPositions_UI_Profiles. The methods that draw names,
 * chips, turn rings and status bubbles repeat that rotation, and turn indication relies on
 * photonID values written during the redraw. A LeanTween countdown keeps the remaining turn share
 * in timeLeftToPlay, which MyPlayerPosTapped reads to allow one time-extension request, and the
 * remaining methods show or hide panels held by MenuMultiplayer.
 */
using Newtonsoft.Json;
using Photon;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class PlayerUI : MonoBehaviour
{
    /// <summary>
    /// Filled from the MenuMultiplayer on this same GameObject in Start; every panel method below
    /// dereferences it, so none of them can run before Start.
    /// </summary>
    [HideInInspector] public MenuMultiplayer menuMultiplayer;

    public Transform dealerPosition;
    public Transform gameDeckPosition;
    public Transform highestCardPosition;

    public Transform[] playerPositions;
    /// <summary>
    /// Seat slots walked in index order; their count divided by the player count gives the stride
    /// between occupied slots, e.g. 6 slots and 3 players use slots 0, 2 and 4.
    /// </summary>
    public UI_Profile[] playerPositions_UI_Profiles;

    public GameObject chipPrefabGreen;
    public GameObject chipPrefabYellow;

    public GameObject PanelOutburst;

    /// <summary>
    /// Whole number of cards chosen on the exchange slider, kept in step by
    /// SetNumberOfCardsToExchange and zeroed by ResetExchangeSlider.
    /// </summary>
    public int numberOfCardsToExchange;

    public int numberOfPlayers;
    /// <summary>
    /// numberOfPlayers is the wrap limit and stride divisor outside Internet mode,
    /// totalNumberOfPlayers inside it; Start sets both to 0, so they must be set above zero
    /// elsewhere before any seat method divides by them.
    /// </summary>
    public int totalNumberOfPlayers;

    private int networkPlayersCount;
    /// <summary>
    /// Players who have left; in Internet mode they are appended to incoming lists when the total
    /// still fits totalNumberOfPlayers, so their seats stay drawn.
    /// </summary>
    public AllPlayersInfo leftPlayers = new AllPlayersInfo();

    [SerializeField]
    public bool IsMyTurn;

    /// <summary>
    /// Handle of the running turn countdown, kept so a new countdown can cancel the old one and so
    /// the update callback can cancel itself.
    /// </summary>
    private LTDescr PlayerTimeoutAnimation;

    /// <summary>
    /// Remaining share of the turn, from 1 down to 0, written by the countdown callback and read by
    /// MyPlayerPosTapped.
    /// </summary>
    private float timeLeftToPlay;

    /// <summary>
    /// Image the countdown recolours; the tween callbacks read this field rather than their
    /// argument, so each new TimeOutAnimation call retargets them.
    /// </summary>
    private Image TimeoutAnimationImage;

    /// <summary>
    /// Set once the local player has asked for more time; it blocks a second request and keeps the
    /// extend button hidden until PlayIndicationOn clears it.
    /// </summary>
    public bool TakenIncreaseTimeTip;

    private Coroutine HideMessagePanelCoroutine;

    private Coroutine HideEmojiPanelCoroutine;

    public GameObject OutburstSprite;

    void OnEnable()
    {
        // Added here and removed in OnDisable, so each enable adds exactly one handler and a
        // disabled component receives no outbursts.
        InGameInvitesManaget.Instance.OnOutburstRecieved += OutBurstMessage;
    }

    void OnDisable()
    {
        InGameInvitesManaget.Instance.OnOutburstRecieved -= OutBurstMessage;
    }

    /// <summary>
    /// Latch for ActiveEliminationPanel; only Start clears it, so the elimination panel opens at
    /// most once in this component's lifetime.
    /// </summary>
    private bool showEliminationPanelOnce;

    // Use this for initialization
    void Start()
    {
        showEliminationPanelOnce = false;
        menuMultiplayer = GetComponent<MenuMultiplayer>();

        numberOfPlayers = 0;
        totalNumberOfPlayers = 0;
    }

    void Update()
    {
        // Evaluated every frame so the outburst button follows CentralVariables.ALLOW_OUTBURST as
        // soon as that flag changes.
        OutburstSprite.SetActive(CentralVariables.ALLOW_OUTBURST);
    }

    /// <summary>
    /// Network receiver that stores the player count sent by a peer.
    /// </summary>
    [RPC]
    public void GetPlayersUnet(int _players)
    {
        networkPlayersCount = _players;
    }

    public void SetMaximumCardsToExchange(int _numberOfCards)
    {
        // Top of the range and current value are set to the same number, so the slider opens at
        // its maximum, e.g. 3 allows up to 3 with 3 selected.
        menuMultiplayer.ExchangeSlider.maxValue = _numberOfCards;
        menuMultiplayer.ExchangeSlider.value = _numberOfCards;
    }

    public void SetNumberOfCardsToExchange(float _numberOfCards)
    {
        // The slider's float value is truncated, so 2.9 becomes 2, and the label shows the
        // truncated count.
        numberOfCardsToExchange = (int)_numberOfCards;
        menuMultiplayer.ExchangeCount.text = numberOfCardsToExchange.ToString();
    }

    public void ResetAllPlayerPositions()
    {
        // Hides every slot; the redraw then shows only the occupied ones.
        for (int i = 0; i < playerPositions_UI_Profiles.Length; i++)
        {
            playerPositions_UI_Profiles[i].profilePanel.SetActive(false);
        }
    }

    /// <summary>
    /// Redraws every seat starting from the local player. The list is sorted by playerIndex, the
    /// local player's list position is found, and the loop walks the list from there with
    /// wraparound while stepping through slots at a fixed stride. Example online with 6 slots,
    /// totalNumberOfPlayers 3, sorted playerIndex values 0, 1, 2 and _myTurn 1: stride 2, so list
    /// entries 1, 2, 0 fill slots 0, 2, 4.
    /// </summary>
    public void GetAllPlayersInfoAndUpdateUI(AllPlayersInfo _info, int _myTurn, bool includeLeftPlayers = false)
    {
        ResetAllPlayerPositions();

        if (includeLeftPlayers)
        {
            for (int a = 0; a < leftPlayers.AllPlayersList.Count; a++)
            {
                // Departed players' chips are zeroed first, so their seats show an empty count.
                leftPlayers.AllPlayersList[a].playerChipsCount = 0;
            }

            // Merged only when the combined count fits, which keeps the list no longer than the
            // number of seats the loop fills.
            if (_info.AllPlayersList.Count + leftPlayers.AllPlayersList.Count <= totalNumberOfPlayers)
            {
                _info.AllPlayersList.AddRange(leftPlayers.AllPlayersList);
            }
        }

        _info = SortAllPlayersInfo(_info);

        int totalPerProfile = 0;
        int nextElement = 0;

        // Integer division, so 6 slots with 4 players gives stride 1 and slots 0 to 3 are used.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            nextElement = playerPositions_UI_Profiles.Length / totalNumberOfPlayers;
        else
            nextElement = playerPositions_UI_Profiles.Length / numberOfPlayers;

        int firstelement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            // Online, _myTurn is a playerIndex; it is the start position when no entry matches,
            // otherwise the matching entry's list position replaces it.
            firstelement = _myTurn;

            for (int a = 0; a < _info.AllPlayersList.Count; a++)
            {
                if (_info.AllPlayersList[a].playerIndex == _myTurn)
                {
                    firstelement = a;
                }
            }
        }
        else
        {
            // Offline the match is on playerTurn, and the start stays at 0 when nothing matches.
            for (int a = 0; a < _info.AllPlayersList.Count; a++)
            {
                if (_info.AllPlayersList[a].playerTurn == _myTurn)
                {
                    firstelement = a;
                }
            }
        }

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.P2P)
        {
            // In P2P the seat count is taken from the list itself, which sets how many times the
            // loop below runs.
            totalNumberOfPlayers = _info.AllPlayersList.Count;
        }

        // Runs totalNumberOfPlayers times and reads AllPlayersList[firstelement], so the list
        // needs at least as many entries as the wrap limit in force.
        for (int a = 0; a < totalNumberOfPlayers; a++)
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                // Wraps to the first sorted entry after the last seat, e.g. a start of 2 with 3
                // seats visits 2, 0, 1.
                if (firstelement >= totalNumberOfPlayers)
                {
                    firstelement = 0;
                }
            }
            else
            {
                if (firstelement >= numberOfPlayers)
                {
                    firstelement = 0;
                }
            }

            // Keeps the slot index inside the array when stride times seat count reaches its
            // length.
            if (totalPerProfile >= playerPositions_UI_Profiles.Length)
            {
                totalPerProfile = 0;
            }

            playerPositions_UI_Profiles[totalPerProfile].profilePanel.SetActive(true);
            playerPositions_UI_Profiles[totalPerProfile].PlayerTurn.text = _info.AllPlayersList[firstelement].playerTurn + "";
            playerPositions_UI_Profiles[totalPerProfile].textName.text = _info.AllPlayersList[firstelement].playerName + "";
            // PlayIndicationOn later compares the current turn against this photonID, so turn
            // indication is only right after this redraw has run.
            playerPositions_UI_Profiles[totalPerProfile].photonID = _info.AllPlayersList[firstelement].playerIndex;
            // OutBurstMessage matches incoming senders against this ID.
            playerPositions_UI_Profiles[totalPerProfile].playerchatID = _info.AllPlayersList[firstelement].playerChatID;
            playerPositions_UI_Profiles[totalPerProfile].textChips.text = _info.AllPlayersList[firstelement].playerChipsCount + "";
            playerPositions_UI_Profiles[totalPerProfile].SetProfilePicture(_info.AllPlayersList[firstelement].playerImageURL);
            // Mutes every seat while outbursts are disallowed.
            playerPositions_UI_Profiles[totalPerProfile].PermanentMutePlayer(!CentralVariables.ALLOW_OUTBURST);

            if (_info.AllPlayersList[firstelement].isDealer)
            {
                playerPositions_UI_Profiles[totalPerProfile].DealerIndicationImage.gameObject.SetActive(true);
            }
            else
            {
                playerPositions_UI_Profiles[totalPerProfile].DealerIndicationImage.gameObject.SetActive(false);
            }

            if (_info.AllPlayersList[firstelement].isSpectator)
            {
                playerPositions_UI_Profiles[totalPerProfile].spectatorImage.gameObject.SetActive(true);
            }
            else
            {
                playerPositions_UI_Profiles[totalPerProfile].spectatorImage.gameObject.SetActive(false);
            }

            // A player neither in the game nor spectating shows 0 chips, overriding the count
            // written above.
            if (_info.AllPlayersList[firstelement].isInGame == false && _info.AllPlayersList[firstelement].isSpectator == false)
            {
                playerPositions_UI_Profiles[totalPerProfile].textChips.text = "0";
            }

            firstelement += 1;
            totalPerProfile += nextElement;
        }

        List<GamePlayer> gamePlayers = this.GetComponent<MultiplayerManager>().GetConnectedPlayers();
    }

    public void ResetPlayerProfileUI()
    {
        for (int a = 0; a < playerPositions_UI_Profiles.Length; a++)
        {
            PanelOutburst.SetActive(false);
        }
    }

    public void ResetExchangeSlider()
    {
        numberOfCardsToExchange = 0;
        menuMultiplayer.ExchangeSlider.value = 0;
    }

    public void UpdateGamePlayUI()
    {
        menuMultiplayer.UpdatePhotonUI();
    }

    /// <summary>
    /// Lights the turn ring on the slot whose stored photonID equals _currentTurn and turns it off
    /// on the others. It does not rotate by the local player; it steps through slots at the usual
    /// stride, once per list entry, and relies on the photonID values left by
    /// GetAllPlayersInfoAndUpdateUI.
    /// </summary>
    public void PlayIndicationOn(int _currentTurn, AllPlayersInfo _info, int _myTurn)
    {
        // Online, departed players are appended under the same fits-in-seats rule, so the walk
        // covers their slots too.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet && _info.AllPlayersList.Count + leftPlayers.AllPlayersList.Count <= totalNumberOfPlayers)
        {
            _info.AllPlayersList.AddRange(leftPlayers.AllPlayersList);
        }

        _info = SortAllPlayersInfo(_info);

        int totalPerProfile = 0;
        int nextElement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            nextElement = playerPositions_UI_Profiles.Length / totalNumberOfPlayers;
        }
        else
        {
            nextElement = playerPositions_UI_Profiles.Length / numberOfPlayers;
        }

        for (int a = 0; a < _info.AllPlayersList.Count; a++)
        {
            if (totalPerProfile >= playerPositions_UI_Profiles.Length)
            {
                totalPerProfile = 0;
            }

            if (_currentTurn == playerPositions_UI_Profiles[totalPerProfile].photonID)
            {
                try
                {
                    playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.gameObject.SetActive(true);
                    playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.fillAmount = 1;
                    // Restores the untinted colour in case the previous countdown left the ring
                    // red.
                    playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.color = new Color(1f, 1f, 1f, 1);

                    // The countdown starts only after the exchange phase; before that the ring
                    // shows full and static. Clearing TakenIncreaseTimeTip here gives the new turn
                    // one fresh time request.
                    if (CentralVariables.IS_EXCHANGING_FINISHED)
                    {
                        TakenIncreaseTimeTip = false;

                        if (playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject != null)
                        {
                            playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject.SetActive(false);
                        }

                        TimeOutAnimation(playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage, playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject);
                    }
                }
                catch (Exception e)
                {
                    // Errors on a slot are logged so the loop goes on to the remaining slots.
                    Debug.LogError(e.ToString());
                }
            }
            else
            {
                try
                {
                    playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.gameObject.SetActive(false);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }

            totalPerProfile += nextElement;
        }
    }

    /// <summary>
    /// Lights the slot whose running counter equals _currentTurn. The counter starts at _myTurn and
    /// counts up, wrapping at _info.count, while slots advance by the stride. Example with count 4,
    /// _myTurn 2 and _currentTurn 0: counters run 2, 3, 0, 1, so the third visited slot lights.
    /// </summary>
    public void PlayIndicationOnOLD(int _currentTurn, AllPlayersInfo _info, int _myTurn)
    {
        _info = SortAllPlayersInfo(_info);

        int totalPerProfile = 0;
        int nextElement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            // Here the stride divisor is numberOfPlayers online and the list length offline.
            nextElement = playerPositions_UI_Profiles.Length / numberOfPlayers;
        }
        else
        {
            nextElement = playerPositions_UI_Profiles.Length / _info.AllPlayersList.Count;
        }

        Debug.Log("--------> Number of player: " + numberOfPlayers);

        int total = 0;

        Debug.Log("--------> _info.AllPlayersList.Count: " + _info.AllPlayersList.Count);

        // Leaves total at _myTurn whenever the list has any entry, and at 0 when it is empty.
        for (int a = 0; a < _info.AllPlayersList.Count; a++)
        {
            {
                total = _myTurn;
            }
        }

        Debug.Log("--------> _info.count: " + _info.count + " start -> " + total);
        Debug.Log("--------> Current Turn -> " + _currentTurn + " My Turn -> " + _myTurn);

        for (int a = 0; a < _info.count; a++)
        {
            // Wraps the counter at the info's count.
            if (total >= _info.count)
            {
                total = 0;
            }

            if (_currentTurn == total)
            {
                try
                {
                    playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.gameObject.SetActive(true);
                    playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.fillAmount = 1;
                    playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.color = new Color(1f, 1f, 1f, 1);

                    if (CentralVariables.IS_EXCHANGING_FINISHED)
                    {
                        TakenIncreaseTimeTip = false;

                        if (playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject != null)
                        {
                            playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject.SetActive(false);
                        }

                        TimeOutAnimation(playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage, playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject);
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
            else
            {
                try
                {
                    playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.gameObject.SetActive(false);
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }

            total += 1;
            totalPerProfile += nextElement;
        }
    }

    /// <summary>
    /// Marks the seat of the player whose number is _index during the exchange phase. The counter
    /// starts at the local player's playerIndex itself, not its list position, and counts up with
    /// wraparound, so _index is a playerIndex-style number. Example online with 4 players, local
    /// playerIndex 3 and _index 1: counters 3, 0, 1, 2 go to the first to fourth visited slots, so
    /// the third lights.
    /// </summary>
    public void PlayIndicationOn_Exchange(AllPlayersInfo _info, int _myIndex, int _index)
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet && _info.AllPlayersList.Count + leftPlayers.AllPlayersList.Count <= totalNumberOfPlayers)
        {
            _info.AllPlayersList.AddRange(leftPlayers.AllPlayersList);
        }

        _info = SortAllPlayersInfo(_info);

        int totalPerProfile = 0;
        int nextElement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            nextElement = playerPositions_UI_Profiles.Length / totalNumberOfPlayers;
        }
        else
        {
            nextElement = playerPositions_UI_Profiles.Length / numberOfPlayers;
        }

        int firstelement = 0;

        // If no entry has _myIndex, counting starts at 0.
        for (int a = 0; a < _info.AllPlayersList.Count; a++)
        {
            if (_info.AllPlayersList[a].playerIndex == _myIndex)
            {
                firstelement = _info.AllPlayersList[a].playerIndex;
            }
        }

        for (int a = 0; a < _info.AllPlayersList.Count; a++)
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                if (firstelement >= totalNumberOfPlayers) { firstelement = 0; }
            }
            else
            {
                if (firstelement >= numberOfPlayers) { firstelement = 0; }
            }

            if (_index == firstelement)
            {
                playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.gameObject.SetActive(true);
                playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.fillAmount = 1;
                playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.color = new Color(1f, 1f, 1f, 1);

                // As in PlayIndicationOn, the countdown and the reset of the time-request flag
                // happen only once exchanging is finished.
                if (CentralVariables.IS_EXCHANGING_FINISHED)
                {
                    TakenIncreaseTimeTip = false;

                    if (playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject != null)
                    {
                        playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject.SetActive(false);
                    }

                    TimeOutAnimation(playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage, playerPositions_UI_Profiles[totalPerProfile].TapToGetTimeObject);
                }
            }
            else
            {
                playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.gameObject.SetActive(false);
            }

            firstelement++;
            totalPerProfile += nextElement;
        }
    }

    /// <summary>
    /// Shows message in the exchange bubble of the seat whose counter equals _index and clears
    /// every other bubble, counting seats the same way as PlayIndicationOn_Exchange.
    /// </summary>
    public void StatusMessage(AllPlayersInfo _info, int _myIndex, int _index, string message)
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet && _info.AllPlayersList.Count + leftPlayers.AllPlayersList.Count <= totalNumberOfPlayers)
        {
            _info.AllPlayersList.AddRange(leftPlayers.AllPlayersList);
        }

        _info = SortAllPlayersInfo(_info);

        int totalPerProfile = 0;
        int nextElement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            nextElement = playerPositions_UI_Profiles.Length / totalNumberOfPlayers;
        }
        else
        {
            nextElement = playerPositions_UI_Profiles.Length / numberOfPlayers;
        }

        int firstelement = 0;

        for (int a = 0; a < _info.AllPlayersList.Count; a++)
        {
            if (_info.AllPlayersList[a].playerIndex == _myIndex)
            {
                firstelement = _info.AllPlayersList[a].playerIndex;
            }
        }

        for (int a = 0; a < _info.AllPlayersList.Count; a++)
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                if (firstelement >= totalNumberOfPlayers) { firstelement = 0; }
            }
            else
            {
                if (firstelement >= numberOfPlayers) { firstelement = 0; }
            }

            if (_index == firstelement)
            {
                playerPositions_UI_Profiles[totalPerProfile].ExchangeMessagePanel.SetActive(true);
                playerPositions_UI_Profiles[totalPerProfile].ExchangeMessage.text = message;
            }
            else
            {
                playerPositions_UI_Profiles[totalPerProfile].ExchangeMessagePanel.SetActive(false);
                // The text is cleared as well as hidden, so a bubble holds only the latest
                // message.
                playerPositions_UI_Profiles[totalPerProfile].ExchangeMessage.text = string.Empty;
            }

            firstelement++;
            totalPerProfile += nextElement;
        }
    }

    public void OpenOutbursts()
    {
        // Toggles the outburst panel only while outbursts are allowed; otherwise the call does
        // nothing.
        if (CentralVariables.ALLOW_OUTBURST)
        {
            if (PanelOutburst.activeSelf == true)
            {
                PanelOutburst.SetActive(false);
            }
            else
            {
                PanelOutburst.SetActive(true);
            }
        }
    }

    public void TurnTapToExtendOFF()
    {
        // Slots without an extend button are skipped.
        for (int i = 0; i < playerPositions_UI_Profiles.Length; i++)
        {
            if (playerPositions_UI_Profiles[i].TapToGetTimeObject != null)
            {
                playerPositions_UI_Profiles[i].TapToGetTimeObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Handles a tap on the local seat as a request for more time. It acts only on the local
    /// player's turn, when less than 30% but at least 5% of the turn is left, and only while
    /// TakenIncreaseTimeTip is false; e.g. 0.2 passes, while 0.04 or 0.5 return without effect.
    /// </summary>
    public void MyPlayerPosTapped()
    {
        if (IsMyTurn == false)
            return;

        else if (timeLeftToPlay < 0.3f && TakenIncreaseTimeTip == false)
        {
            if (timeLeftToPlay < 0.05f)
                return;

            // Calls the Players component's MyTurn, then asks every peer to reset the turn
            // indication, through Photon online or the Unity networkView otherwise.
            GetComponent<Players>().MyTurn();

            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                this.GetComponent<MultiplayerManager>().myPhotonView.RPC("ResetPlayerIndication", PhotonTargets.All);
            }
            else
            {
                this.GetComponent<MultiplayerManager>().myNetworkView.RPC("ResetPlayerIndicationUnet", RPCMode.All);
            }

            // Inside a Photon room the request is sent as an outburst, otherwise as a chat
            // message.
            if(PhotonNetwork.room != null)
            {
                InGameInvitesManaget.Instance.SendOutburst("Need More Time");
            }
            else
            {
                InGameInvitesManaget.Instance.SendChatMessage("Need More Time");
            }

            // Set before leaving so a second tap in the same turn is rejected by the check above.
            TakenIncreaseTimeTip = true;

            // Slot 0 holds the local player's seat in the rotated layout, so only that extend
            // button is hidden.
            if (playerPositions_UI_Profiles[0].TapToGetTimeObject != null)
            {
                playerPositions_UI_Profiles[0].TapToGetTimeObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Shows an incoming outburst on every seat whose playerchatID equals sender, skipping muted
    /// seats. Emoji messages carry a tag before the first '&gt;': for "&lt;EmogiSmile&gt;Hi" the
    /// emoji name is "EmogiSmile" (first character dropped) and the caption is "Hi".
    /// </summary>
    public void OutBurstMessage(string sender, string message)
    {
        Debug.Log("Sender: " + sender);
        Debug.Log("Message: " + message);

        foreach (UI_Profile profile in playerPositions_UI_Profiles)
        {
            if (profile.playerchatID.Equals(sender))
            {
                Debug.Log("PlyerChatID: " + profile.playerchatID);
                Debug.Log("isMuted :" + profile.isMuted);

                if (profile.isMuted == false)
                {
                    if (message.Contains("<Emogi"))
                    {
                        // The message needs a '>' and the panel a child named exactly like the
                        // tag, or the Split index or the Find lookup fails.
                        string EmojiMessage = message.Split('>')[1];
                        string EmojiName = message.Split('>')[0].Substring(1);
                        // Switching off then on gives the panel a fresh enable even when it was
                        // already showing, and hides the text bubble so a seat shows one bubble at
                        // a time.
                        profile.EmojiPanel.SetActive(false);
                        profile.messagePanel.SetActive(false);
                        profile.EmojiPanel.SetActive(true);
                        profile.Emojimessage.text = EmojiMessage;

                        // Hides every child from index 1 up, leaving child 0 as it is, then shows
                        // only the named emoji.
                        for (int i = 1; i < profile.EmojiPanel.transform.childCount; i++)
                        {
                            profile.EmojiPanel.transform.GetChild(i).gameObject.SetActive(false);
                        }
                        profile.EmojiPanel.transform.Find(EmojiName).gameObject.SetActive(true);
                    }
                    else
                    {
                        // Plain messages go to the text bubble, with the same off-then-on switch
                        // and the emoji bubble hidden.
                        profile.message.text = message;
                        profile.messagePanel.SetActive(false);
                        profile.EmojiPanel.SetActive(false);
                        profile.messagePanel.SetActive(true);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Hides the exchange bubble on the occupied seats, walking them in the same local-player-first
    /// order as GetAllPlayersInfoAndUpdateUI, once per list entry.
    /// </summary>
    public void HideStatusMessage(AllPlayersInfo _info, int _myTurn)
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet && _info.AllPlayersList.Count + leftPlayers.AllPlayersList.Count <= totalNumberOfPlayers)
        {
            _info.AllPlayersList.AddRange(leftPlayers.AllPlayersList);
        }

        _info = SortAllPlayersInfo(_info);

        int totalPerProfile = 0;
        int nextElement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            nextElement = playerPositions_UI_Profiles.Length / totalNumberOfPlayers;
        }
        else
        {
            nextElement = playerPositions_UI_Profiles.Length / numberOfPlayers;
        }

        int firstelement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            firstelement = _myTurn;

            for (int a = 0; a < _info.AllPlayersList.Count; a++)
            {
                if (_info.AllPlayersList[a].playerIndex == _myTurn)
                {
                    firstelement = a;
                }
            }
        }
        else
        {
            for (int a = 0; a < _info.AllPlayersList.Count; a++)
            {
                if (_info.AllPlayersList[a].playerTurn == _myTurn)
                {
                    firstelement = a;
                }
            }
        }

        for (int a = 0; a < _info.AllPlayersList.Count; a++)
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                if (firstelement >= totalNumberOfPlayers)
                {
                    firstelement = 0;
                }
            }
            else
            {
                if (firstelement >= numberOfPlayers)
                {
                    firstelement = 0;
                }
            }

            if (totalPerProfile >= playerPositions_UI_Profiles.Length)
            {
                totalPerProfile = 0;
            }

            playerPositions_UI_Profiles[totalPerProfile].ExchangeMessagePanel.SetActive(false);
            firstelement += 1;
            totalPerProfile += nextElement;
        }
    }

    /// <summary>
    /// Turns off the turn ring on every occupied seat. Only the Internet branch hides anything;
    /// offline the method sorts the list and computes the stride from the list length, then
    /// returns.
    /// </summary>
    public void PlayIndicationOFF(AllPlayersInfo _info, int _myTurn)
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet && _info.AllPlayersList.Count + leftPlayers.AllPlayersList.Count <= totalNumberOfPlayers)
        {
            _info.AllPlayersList.AddRange(leftPlayers.AllPlayersList);
        }

        _info = SortAllPlayersInfo(_info);

        int totalPerProfile = 0;
        int nextElement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            nextElement = playerPositions_UI_Profiles.Length / totalNumberOfPlayers;
        }
        else
        {
            nextElement = playerPositions_UI_Profiles.Length / _info.AllPlayersList.Count;
        }

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            int firstelement = _myTurn;

            for (int a = 0; a < _info.AllPlayersList.Count; a++)
            {
                if (_info.AllPlayersList[a].playerIndex == _myTurn)
                {
                    firstelement = a;
                }
            }

            for (int a = 0; a < totalNumberOfPlayers; a++)
            {
                if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
                {
                    if (firstelement >= totalNumberOfPlayers) { firstelement = 0; }
                }
                else
                {
                    if (firstelement >= numberOfPlayers) { firstelement = 0; }
                }

                if (totalPerProfile >= playerPositions_UI_Profiles.Length)
                {
                    totalPerProfile = 0;
                }

                // StopAllCoroutines halts every coroutine started on this component, and it is
                // repeated on each pass.
                StopAllCoroutines();
                playerPositions_UI_Profiles[totalPerProfile].turnIndicationImage.gameObject.SetActive(false);
                firstelement++;
                totalPerProfile += nextElement;
            }
        }
    }

    /// <summary>
    /// Rebuilds each seat's chip stack from playerChipsCount, using the same local-player-first
    /// rotation as GetAllPlayersInfoAndUpdateUI, so list entry firstelement feeds slot
    /// totalPerProfile.
    /// </summary>
    public void MakeChipsForEachPlayer(AllPlayersInfo _info, int _myTurn)
    {
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet && _info.AllPlayersList.Count + leftPlayers.AllPlayersList.Count <= totalNumberOfPlayers)
        {
            _info.AllPlayersList.AddRange(leftPlayers.AllPlayersList);
        }

        _info = SortAllPlayersInfo(_info);

        int totalPerProfile = 0;
        int nextElement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            nextElement = playerPositions_UI_Profiles.Length / totalNumberOfPlayers;
        }
        else
        {
            nextElement = playerPositions_UI_Profiles.Length / numberOfPlayers;
        }

        int firstelement = 0;

        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            firstelement = _myTurn;

            for (int a = 0; a < _info.AllPlayersList.Count; a++)
            {
                if (_info.AllPlayersList[a].playerIndex == _myTurn)
                {
                    firstelement = a;
                }
            }
        }
        else
        {
            for (int a = 0; a < _info.AllPlayersList.Count; a++)
            {
                if (_info.AllPlayersList[a].playerTurn == _myTurn)
                {
                    firstelement = a;
                }
            }
        }

        for (int a = 0; a < _info.AllPlayersList.Count; a++)
        {
            if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
            {
                if (firstelement >= totalNumberOfPlayers)
                {
                    firstelement = 0;
                }
            }
            else
            {
                if (firstelement >= numberOfPlayers)
                {
                    firstelement = 0;
                }
            }

            if (totalPerProfile >= playerPositions_UI_Profiles.Length)
            {
                totalPerProfile = 0;
            }

            StopAllCoroutines();
            MakeChips(playerPositions_UI_Profiles[totalPerProfile], _info.AllPlayersList[firstelement].playerChipsCount);
            firstelement++;
            totalPerProfile += nextElement;
        }
    }

    /// <summary>
    /// Splits a chip count into green fives and yellow ones and stacks at most six of each. Example
    /// 12: 10 in fives and 2 ones, so 2 green and 2 yellow chips. Example 40: six green cover 30,
    /// the 10 left over join the yellow pile, and six yellow chips are drawn.
    /// </summary>
    private void MakeChips(UI_Profile _uiProfile, int _chipsCount)
    {
        int chipFive = 0;
        int chipOne = 0;

        // Counts up in fives past the total; the step back below leaves the largest multiple of 5
        // not above it, e.g. 12 stops at 15 and becomes 10, and 0 stops at 5 and becomes 0.
        for (chipFive = 0; chipFive <= _chipsCount; chipFive += 5)
        {
        }

        chipFive -= 5;

        chipOne = _chipsCount - chipFive;

        // Destroy takes effect at the end of the frame, so childCount stays fixed and the index
        // loop reaches every old chip.
        for (int i = 0; i < _uiProfile.greenPos.childCount; i++)
        {
            Destroy(_uiProfile.greenPos.GetChild(i).gameObject);
        }

        for (int i = 0; i < _uiProfile.yellowPos.childCount; i++)
        {
            Destroy(_uiProfile.yellowPos.GetChild(i).gameObject);
        }

        // Each green chip stands for 5, and each sits 0.153 world units above the one below it.
        for (int j = 0; j < 6; j++)
        {
            if (chipFive <= 0)
                break;

            GameObject g = Instantiate(chipPrefabGreen, _uiProfile.greenPos);
            g.transform.position = _uiProfile.greenPos.position;
            g.transform.rotation = _uiProfile.greenPos.rotation;
            g.transform.localScale = Vector3.one;

            Vector3 pos = g.transform.position;
            pos.y = _uiProfile.greenPos.transform.position.y + 0.153f * j;
            g.transform.position = pos;

            chipFive -= 5;
        }

        // Fives left undrawn by the six-chip cap carry over into the yellow pile as ones.
        chipOne += chipFive;

        for (int j = 0; j < 6; j++)
        {
            if (chipOne <= 0)
                break;

            GameObject g = Instantiate(chipPrefabYellow, _uiProfile.yellowPos);
            g.transform.position = _uiProfile.yellowPos.position;
            g.transform.rotation = _uiProfile.yellowPos.rotation;
            g.transform.localScale = Vector3.one;

            Vector3 pos = g.transform.position;
            pos.y = _uiProfile.yellowPos.transform.position.y + 0.153f * j;
            g.transform.position = pos;

            chipOne -= 1;
        }
    }

    /// <summary>
    /// Starts the turn countdown on the given ring: a tween runs from 1 to 0 over
    /// CentralVariables.TIMEOUT_DELAY seconds and drives the fill, the tint and timeLeftToPlay.
    /// Nothing starts while IS_SELECTION_FOR_EXCHANGE is set.
    /// </summary>
    public void TimeOutAnimation(Image _turnIndication, GameObject ExtendTimeObject)
    {
        TimeoutAnimationImage = _turnIndication;

        if (CentralVariables.IS_SELECTION_FOR_EXCHANGE == false)
        {
            if (PlayerTimeoutAnimation != null)
            {
                // Cancels the previous countdown so only one tween writes timeLeftToPlay at a
                // time.
                LeanTween.cancel(PlayerTimeoutAnimation.id);
            }

            PlayerTimeoutAnimation = LeanTween.value(this.gameObject, (float value) =>
            {
                timeLeftToPlay = value;

                // Below 0.3 the extend button appears unless already used, and green and blue
                // follow the value, so 0.15 gives the colour (1, 0.15, 0.15) and the ring turns
                // red as time runs out.
                if (timeLeftToPlay < 0.3f)
                {
                    if (ExtendTimeObject != null && TakenIncreaseTimeTip == false)
                    {
                        ExtendTimeObject.SetActive(true);
                    }

                    TimeoutAnimationImage.color = new Color(1f, timeLeftToPlay, timeLeftToPlay, 1);
                }
                else
                {
                    TimeoutAnimationImage.color = new Color(1f, 1f, 1f, 1);
                }

                // Once the hand is played the ring is shown full and the tween cancels itself and
                // clears its handle.
                if (CentralVariables.IS_HAND_PLAYED == false)
                {
                    TimeoutAnimationImage.fillAmount = timeLeftToPlay;
                }
                else
                {
                    TimeoutAnimationImage.fillAmount = 1;
                    LeanTween.cancel(PlayerTimeoutAnimation.id);
                    PlayerTimeoutAnimation = null;
                }
            }, 1f, 0f, CentralVariables.TIMEOUT_DELAY).setOnComplete(() =>
            {
                // When the full time elapses, marks the turn as timed out and restores the ring to
                // full and untinted with the extend button hidden.
                CentralVariables.IS_TIMED_OUT = true;
                TimeoutAnimationImage.fillAmount = 1;

                TimeoutAnimationImage.color = new Color(1f, 1f, 1f, 1);

                if (ExtendTimeObject != null)
                {
                    ExtendTimeObject.SetActive(false);
                }
            });
        }
    }

    public void ActiveDealPanel()
    {
        menuMultiplayer.ShowScreen(CentralVariables.Screen.DEAL);
    }

    public void DeactiveDealPanel()
    {
        menuMultiplayer.PanelDeal.SetActive(false);
    }

    public void DeactiveateEliminationPanel()
    {
        // Cancels the elimination countdown by id; SpectateCounter is assigned only in
        // ActiveEliminationPanel, which has to have run first.
        menuMultiplayer.EliminationPanel.SetActive(false);

        LeanTween.cancel(SpectateCounter.id);
    }

    /// <summary>
    /// Opens the elimination panel at most once per component. It fills in the local player's nick
    /// and match totals, loads the profile image through a coroutine, and runs a 10 second fill
    /// countdown from 1 to 0 that closes the panel when it ends.
    /// </summary>
    public void ActiveEliminationPanel(bool _active)
    {
        if (showEliminationPanelOnce == false)
        {
            showEliminationPanelOnce = true;
            menuMultiplayer.EliminationPanel.SetActive(_active);

            menuMultiplayer.PlayerNickElimination.text = CentralVariables.PLAYERS_NICK;
            menuMultiplayer.TotalHandsPlayedElimination.text = "" + CentralVariables.TOTAL_HANDS_PLAYED;
            menuMultiplayer.GamesWonElimination.text = "" + CentralVariables.GAMES_WON_MULTI;
            menuMultiplayer.GamesLostElimination.text = "" + CentralVariables.GAMES_LOST_MULTI;

            StartCoroutine(menuMultiplayer.LoadImage((Sprite LoadedSprite) =>
            {
                menuMultiplayer.MyPlayerImage_Elimination.sprite = LoadedSprite;
            }));

            SpectateCounter = LeanTween.value(this.gameObject, (float value) =>
            {
                menuMultiplayer.EliminationTimer.fillAmount = value;
            }, 1, 0, 10f).setOnComplete(() =>
            {
                DeactiveateEliminationPanel();
            });
        }
    }

    /// <summary>
    /// Handle of the elimination countdown, read by DeactiveateEliminationPanel to cancel it.
    /// </summary>
    LTDescr SpectateCounter;

    public void ActiveRoundFinishPanel(string _loserName)
    {
        menuMultiplayer.ShowScreen(CentralVariables.Screen.ROUNDFINISH);
        UpdateRoundLoserText(_loserName);
    }

    public void DeactiveRoundFinishPanel()
    {
        menuMultiplayer.PanelRoundFinish.SetActive(false);
    }

    public void ActiveGameFinishPanel(string loserString, string _chips)
    {
        // The loser text is written before the screen is shown.
        UpdateGameLoserText(loserString, _chips);
        menuMultiplayer.ShowScreen(CentralVariables.Screen.GAMEFINISH);
    }

    public void DeactiveGameFinishPanel()
    {
        menuMultiplayer.PanelGameFinish.SetActive(false);
    }

    public void ActivateWaitForPlayerPanel(string message = "Shuffling cards....")
    {
        menuMultiplayer.waitingForPlayersText.text = message;
        menuMultiplayer.PanelWaitingForPlayers.SetActive(true);
    }

    public void DeactivateWaitForPlayerPanel()
    {
        // While an Invoke of this method is still pending, a direct call leaves the panel showing.
        if (IsInvoking("DeactivateWaitForPlayerPanel") == false)
        {
            menuMultiplayer.PanelWaitingForPlayers.SetActive(false);
        }
    }

    public void ActiveWinLoserPanel(string _winner)
    {
        menuMultiplayer.ActiveWinLoserPanel(_winner);
    }

    public void DeactiveWinLoserPanel()
    {
        // Online and LAN games use separate win and lose panels, so the connection type picks
        // which one to hide.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            menuMultiplayer.PanelWinLoseOnline.SetActive(false);
        }
        else
        {
            menuMultiplayer.PanelWinLoseLAN.SetActive(false);
        }
    }

    public void ShowNoPlayerForPlayAgain(bool _show)
    {
        menuMultiplayer.PanelNoPlayerForPlayAgain.SetActive(_show);
    }

    public void ActiveDrawPanel()
    {
        menuMultiplayer.PanelDraw.SetActive(true);
        // Each call adds one to CentralVariables.TOTAL_TIES, so it should run once per draw.
        CentralVariables.TOTAL_TIES += 1;
    }

    public void DeactiveDrawPanel()
    {
        menuMultiplayer.PanelDraw.SetActive(false);
    }

    public void ActiveWaitForDealPanel()
    {
        menuMultiplayer.waitForDeal.text = "Waiting For Dealer to Deal Cards";
        menuMultiplayer.PanelWaitForDeal.SetActive(true);
        // The general waiting panel is hidden while this one shows.
        menuMultiplayer.PanelWaiting.SetActive(false);
    }

    public void DeactiveWaitForDealPanel()
    {
        menuMultiplayer.PanelWaitForDeal.SetActive(false);
    }

    public void ActiveAskForExchangePanel()
    {
        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.PlayerTurn, 1f);
        menuMultiplayer.PanelAskForExchange.SetActive(true);
        menuMultiplayer.PanelWaiting.SetActive(false);
    }

    public void DeactiveAskForExchangePanel()
    {
        menuMultiplayer.PanelAskForExchange.SetActive(false);
    }

    public void ActiveExchangePanel(int _numberOfCards)
    {
        // Marks the Players component as having redealt, then asks for _numberOfCards cards, e.g.
        // 3 gives "Select 3 Cards To Exchange".
        GetComponent<Players>().DidRedeal = true;
        menuMultiplayer.NumberOfExchange.text = "Select " + _numberOfCards + " Cards To Exchange";

        SoundManager.Instance.PlayOneShot(SoundManager.SoundState.PlayerTurn, 1f);
        menuMultiplayer.PanelExchange.SetActive(true);
        menuMultiplayer.PanelWaiting.SetActive(false);
    }

    public void DeactiveExchangePanel()
    {
        menuMultiplayer.PanelExchange.SetActive(false);
    }

    public void ActiveExchangeButton()
    {
        menuMultiplayer.ExchangeButton.interactable = true;
    }

    public void DeactiveExchangeButton()
    {
        menuMultiplayer.ExchangeButton.interactable = false;
    }

    public void ActiveRedealPanel()
    {
        menuMultiplayer.PanelRedeal.SetActive(true);
    }

    public void DeactiveRedealPanel()
    {
        menuMultiplayer.PanelRedeal.SetActive(false);
    }

    public void ActiveNoInternetConnectionPanel()
    {
        menuMultiplayer.PanelNoInternet.SetActive(true);
    }

    public void DeactiveNoInternetConnectionPanel()
    {
        menuMultiplayer.PanelNoInternet.SetActive(false);
    }

    public void HideRestartPanel()
    {
        menuMultiplayer.HideRestartingPopup();
    }

    public void HideDealer()
    {
        dealerPosition.gameObject.SetActive(false);
    }

    public void ActiveWaitForPlayAgain(bool _active)
    {
        menuMultiplayer.PanelPlayAgainWait.SetActive(_active);
    }

    public void PrintTimer(int t)
    {
        // The same count goes to the online, draw and LAN play-again labels.
        menuMultiplayer.PlayAgainCounter.text = t + "";
        menuMultiplayer.PlayAgainCounterDraw.text = t + "";
        menuMultiplayer.PlayAgainCounterTextLAN.text = t + "";
    }

    public void DeactiveWaitForPlayAgain()
    {
        // Online hides both the counter and draw panels; LAN has a single counter panel.
        if (CentralVariables.CONNECTION_TYPE == CentralVariables.Connections.Internet)
        {
            menuMultiplayer.PanelPlayAgainWaitCounter.SetActive(false);
            menuMultiplayer.PanelPlayAgainWaitDraw.SetActive(false);
        }
        else
        {
            menuMultiplayer.PanelPlayAgainWaitCounterLAN.SetActive(false);
        }
    }

    public void UpdateRoundLoserText(string _name)
    {
        menuMultiplayer.LoserName.text = _name;
    }

    public void UpdateGameLoserText(string loserString, string _chips)
    {
        menuMultiplayer.GameLoserMessage.text = loserString;
    }

    /// <summary>
    /// Replaces the list with a copy ordered by playerIndex, and OrderBy keeps entries with equal
    /// keys in their original order. On any exception it logs, asks the MultiplayerManager to
    /// restart the round, and returns the info unchanged, so callers go on with the unsorted list.
    /// </summary>
    private AllPlayersInfo SortAllPlayersInfo(AllPlayersInfo _info)
    {
        try
        {
            _info.AllPlayersList = _info.AllPlayersList.OrderBy(x => x.playerIndex).ToList();

            return _info;
        }
        catch (Exception)
        {
            Debug.Log("Excption: SortAllPlayersInfo");
            FindObjectOfType<MultiplayerManager>().RestartRoundOnError();
            return _info;
        }
    }

    public void ShowErrorMessage(string message)
    {
        menuMultiplayer.ShowGamePlayErrorMessage(message);
    }
}
