/*
 * Runs one networked match in which all shared state travels through Photon player custom
 * properties. Each client flags itself as loaded, and once every player is flagged the master
 * client starts the shared countdown. When the countdown expires, every client loads both decks
 * and draws its black card, and the master deals ten white cards to each player by writing them
 * into that player's properties together with an update flag. Every property change re-checks the
 * win condition, rebuilds the local hand when its flag is set and, on the master, shows the cheat
 * button once all players have submitted a card.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using ExitGames.Client.Photon;
using Photon.Realtime;
using Photon.Pun.UtilityScripts;
using System.IO;
using Hashtable = ExitGames.Client.Photon.Hashtable;

#region CustomClasses

/// <summary>
/// Shape of one card as parsed by JsonUtility from the deck resources, so these field names have to
/// match the keys in that JSON.
/// </summary>
[System.Serializable]
public class CardJson
{
    public string text;
    public string color;
}

#endregion
public class CardsAgainstHumanity : MonoBehaviourPunCallbacks
{
    /// <summary>
    /// Assigned in Awake, so it points at the most recently awakened instance.
    /// </summary>
    public static CardsAgainstHumanity Instance = null;

    [Header("System")]
    public Text InfoText;
    public Button CheatButton;
    public Button ConfirmBlackCardButton;

    [Header("Local Data")]
    public string LocalBlackFilled;
    public string LocalBlackEmpty;

    public Text LocalBlackDisplay;
    public GameObject LocalHandContainer;

    public List<CardJson> WhiteDeck;
    public List<CardJson> BlackDeck;


    public void Awake() => Instance = this;
    public override void OnEnable()
    {
        base.OnEnable();
        // Subscribing here and unsubscribing in OnDisable keeps the static event from calling this
        // component while it is disabled; when the countdown expires, StartGame runs.
        CountdownTimer.OnCountdownTimerHasExpired += OnCountdownTimerIsExpired;
    }
    public void Start()
    {
        // Announces that this client has loaded the scene; the master reacts in
        // OnPlayerPropertiesUpdate through CheckAllPlayerLoadedLevel.
        Hashtable props = new Hashtable() { { "PlayerLoadedLevel", true } };
        PhotonNetwork.LocalPlayer.SetCustomProperties(props);
    }
    public override void OnDisable()
    {
        base.OnDisable();
        CountdownTimer.OnCountdownTimerHasExpired -= OnCountdownTimerIsExpired;
    }

    /// <summary>
    /// Shows the top three for ten seconds, redrawing every frame, then leaves the room, which
    /// leads through OnLeftRoom and OnDisconnected back to the Menu scene. Places two and three use
    /// ElementAtOrDefault, so with two players the third line shows an empty name and 0 points.
    /// </summary>
    private IEnumerator EndOfGame(Dictionary<string, int> winners)
    {
        float timer = 10.0f;
        while (timer > 0.0f)
        {
            InfoText.text = string.Format("Classifica\n1> {0} - {1} Punti\n2> {2} - {3} Punti\n3> {4} - {5} Punti\n\n\nRitorno al menu' principale tra {6} secondi",
                winners.ElementAt(0).Key, winners.ElementAt(0).Value,
                winners.ElementAtOrDefault(1).Key, winners.ElementAtOrDefault(1).Value,
                winners.ElementAtOrDefault(2).Key, winners.ElementAtOrDefault(2).Value, timer.ToString("n2"));

            yield return new WaitForEndOfFrame();

            // The timer falls by each frame's duration, so the countdown tracks real time whatever
            // the frame rate.
            timer -= Time.deltaTime;
        }

        PhotonNetwork.LeaveRoom();
    }

    public override void OnDisconnected(DisconnectCause cause)
        => SceneManager.LoadScene("Menu");

    /// <summary>
    /// Leaving the room disconnects, and the disconnect callback loads the menu scene.
    /// </summary>
    public override void OnLeftRoom()
        => PhotonNetwork.Disconnect();

    public override void OnMasterClientSwitched(Player newMasterClient)
    {
        if (PhotonNetwork.LocalPlayer.ActorNumber == newMasterClient.ActorNumber)
        {
        }
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
    }

    /// <summary>
    /// Runs on every client for every property change of any player, so all checks below repeat
    /// often.
    /// </summary>
    public override void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps)
    {
        // CHECK PER LA FINE DEL GIOCO (A CHI VA PIU' PUNTI????)
        CheckEndOfGame();

        // Aggiorna la UI (carte dalla mano, rappresenta una variabile da aggiungere al database nella sezione proprietà giocatore)
        if (targetPlayer.ActorNumber == PhotonNetwork.LocalPlayer.ActorNumber && changedProps.ContainsKey("PlayerUpdateUI"))
        {
            // Reads the flag from the local properties rather than changedProps, and UpdateHandUI
            // sets it back to false, so the next callback for that change does not rebuild the
            // hand again.
            if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerUpdateUI", out object value))
            {
                if ((bool)value)
                {
                    // Aggiorna UI con le carte

                    UpdateHandUI();
                }
            }
        }

        if (!PhotonNetwork.IsMasterClient)
        {
            // Allora sei un client
        }
        else
        {
            int startTimestamp;
            // Checked before starting so that later PlayerLoadedLevel changes do not restart a
            // countdown that is already running.
            bool startTimeIsSet = CountdownTimer.TryGetStartTime(out startTimestamp);

            if (changedProps.ContainsKey("PlayerLoadedLevel"))
            {
                if (CheckAllPlayerLoadedLevel())
                {
                    // tutti hanno caricato il gioco e sono pronti, avviamo il conto alla rovescia
                    if (!startTimeIsSet)
                    {
                        CountdownTimer.SetStartTime();
                    }
                }
                else
                {
                    // Appena uno carica e non sono tutti a livello di connessione gli altri non carichino più velocemente
                    // porta ad una situazione di pareggio dovuta alla gestione delle risorse client o ther internet issues
                    InfoText.text = "In attesa delle connessioni peggiori...";
                }
            }

            // The cheat button is visible only while CheckPlayersReady holds, and it is
            // re-evaluated on every property update.
            CheatButton.gameObject.SetActive(CheckPlayersReady());
        }
    }

    /// <summary>
    /// Runs on every client when the countdown expires; each client builds its own decks, but only
    /// the master's white deck deals the hands.
    /// </summary>
    private void StartGame()
    {
        Debug.Log("StartGame!");
        InitializeWhiteDeck();
        InitializeBlackDeck();
        // Both fields start out equal, so Update shows the unfilled black card.
        LocalBlackEmpty = LocalBlackFilled = DrawBlack().text;

        if (PhotonNetwork.IsMasterClient)
        {
            // Il turno iniziale va al master client
            Hashtable props = new Hashtable() { { "PlayerTurn", true } };
            PhotonNetwork.LocalPlayer.SetCustomProperties(props);

            // Rimane sincronizzato
            foreach (Player player in PhotonNetwork.PlayerList)
            {
                // Each hand removes ten cards from the master's white deck, so four players take
                // forty cards; once the deck is empty, DrawWhite returns the placeholder card
                // instead.
                List<CardJson> hand = DrawHand();

                Hashtable handProps = new Hashtable()
                {
                    {"PlayerHand0", hand[0].text },
                    {"PlayerHand1", hand[1].text },
                    {"PlayerHand2", hand[2].text },
                    {"PlayerHand3", hand[3].text },
                    {"PlayerHand4", hand[4].text },
                    {"PlayerHand5", hand[5].text },
                    {"PlayerHand6", hand[6].text },
                    {"PlayerHand7", hand[7].text },
                    {"PlayerHand8", hand[8].text },
                    {"PlayerHand9", hand[9].text },
                    {"PlayerUpdateUI", true },
                };

                // Writing PlayerUpdateUI as true in the same property set makes the receiving
                // player's client build its hand in OnPlayerPropertiesUpdate.
                SetPlayerProperties(player, handProps);
            }
        }
    }
    public void SetPlayerProperties(Player player, Hashtable props)
    {
        player.SetCustomProperties(props);
    }
    /// <summary>
    /// Returns false at the first player whose flag is missing or false, and true when every player
    /// has it set; an empty player list also gives true.
    /// </summary>
    private bool CheckAllPlayerLoadedLevel()
    {
        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if (player.CustomProperties.TryGetValue("PlayerLoadedLevel", out object value))
            {
                if ((bool)value) continue;
            }
            return false;
        }
        return true;
    }
    /// <summary>
    /// Maps each player's nickname to the card they submitted and skips players without one;
    /// Dictionary.Add throws if two players share a nickname.
    /// </summary>
    private Dictionary<string, string> ReadPlayerCards()
    {
        Dictionary<string, string> cards = new Dictionary<string, string>();

        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if (player.CustomProperties.TryGetValue("PlayerOutputCard", out object cardFilledAnswer))
                cards.Add(player.NickName, cardFilledAnswer.ToString());
        }

        return cards;
    }

    /// <summary>
    /// True only when the local player's PlayerTurn is true and every player has a non-empty
    /// PlayerOutputCard; the empty string written by ResetBlackCard counts as not ready.
    /// </summary>
    private bool CheckPlayersReady()
    {
        // Questo lo fa il master client ogni volta che aggiorna lo stato di un giocatore
        // controlla per ogni giocatore che abbia passato l'input derivato dalla carta nera
        // e che abbiano tutti a true il turno

        if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerTurn", out object isPlayerTurn))
        {
            if ((bool)isPlayerTurn)
            {
                foreach (Player player in PhotonNetwork.PlayerList)
                {
                    if (player.CustomProperties.TryGetValue("PlayerOutputCard", out object isPlayerReady))
                    {
                        if (string.IsNullOrEmpty((string)isPlayerReady)) return false;
                    }
                    else return false;
                }
                return true;
            }
            else return false;
        }

        return false;
    }
    /// <summary>
    /// Any player reaching 5 points ends the game, and every client runs this check for itself.
    /// </summary>
    private void CheckEndOfGame()
    {
        // Bisogna controllare la quantità di punti per vedere se il gioco è finito
        bool winThisGame = false;

        foreach (Player player in PhotonNetwork.PlayerList)
        {
            if (player.GetScore() >= 5)
            {
                winThisGame = true;
                break;
            }
        }

        if (winThisGame)
        {
            // dato che lo può controllare chiunque bisogna non far ripartire le coroutine per il master client
            if (PhotonNetwork.IsMasterClient)
            {
                // Stops the master client's running coroutines before the end screen coroutine
                // starts.
                StopAllCoroutines();
            }

            var sortedDict = new Dictionary<string, int>();
            foreach (Player player in PhotonNetwork.PlayerList)
                sortedDict.Add(player.NickName, player.GetScore());

            // Sorts the players by score, highest first, then drops one entry when there are more
            // than three; for scores 5, 3, 2 and 1, the player with 1 is removed.
            sortedDict = sortedDict.OrderByDescending(key => key.Value).ToDictionary(key => key.Key, key => key.Value);
            if (sortedDict.Count > 3)
                sortedDict.Remove(sortedDict.ElementAt(sortedDict.Count - 1).Key);

            StartCoroutine(EndOfGame(sortedDict));
        }
    }

    // CALLBACKS
    private void OnCountdownTimerIsExpired() => StartGame();


    /// <summary>
    /// Publishes the filled black card as this player's answer, destroys the white cards the player
    /// selected, and resets the filled text so the display goes back to the empty card.
    /// </summary>
    public void OnConfirmBlackCardButtonClick()
    {
        Hashtable props = new Hashtable()
        {
            { "PlayerOutputCard", LocalBlackFilled },
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(props);

        foreach (WhiteCard wCard in LocalHandContainer.GetComponentsInChildren<WhiteCard>())
        {
            if (wCard.Selected)
            {
                Destroy(wCard.gameObject);
            }
        }

        LocalBlackFilled = LocalBlackEmpty;
    }

    /// <summary>
    /// Clears this player's answer, which CheckPlayersReady treats as not submitted.
    /// </summary>
    public void ResetBlackCard()
    {
        Hashtable props = new Hashtable()
        {
            { "PlayerOutputCard", "" }
        };

        PhotonNetwork.LocalPlayer.SetCustomProperties(props);
    }

    /// <summary>
    /// Writes the filled text only when it differs from what is already displayed; when nothing has
    /// been filled in, the empty text is written every frame.
    /// </summary>
    public void Update()
    {
        // Gestione della black card input ==> settare la black card a seconda dell'input di carte
        if (LocalBlackFilled != LocalBlackEmpty && LocalBlackDisplay.text != LocalBlackFilled)
        {
            LocalBlackDisplay.text = LocalBlackFilled;
        }
        else if (LocalBlackFilled == LocalBlackEmpty)
        {
            LocalBlackDisplay.text = LocalBlackEmpty;
        }
    }

    /// <summary>
    /// Adds 5 points, exactly the threshold CheckEndOfGame tests, so the resulting score property
    /// update ends the game on every client.
    /// </summary>
    public void EndGameForScore()
        => PhotonNetwork.LocalPlayer.AddScore(5);

    #region Deck Management

    /// <summary>
    /// The resource text is split on '|' and each piece is parsed as one card, so "{…}|{…}" yields
    /// two cards; a repeated call replaces the whole deck.
    /// </summary>
    public void InitializeWhiteDeck()
    {
        WhiteDeck = new List<CardJson>();
        string json = Resources.Load<TextAsset>("ListWhites").text;
        string[] arrayOfCards = json.Split('|');

        foreach (string card in arrayOfCards)
        {
            WhiteDeck.Add(JsonUtility.FromJson<CardJson>(card));
        }
    }

    public void InitializeBlackDeck()
    {
        BlackDeck = new List<CardJson>();
        string json = Resources.Load<TextAsset>("ListBlacks").text;
        string[] arrayOfCards = json.Split('|');

        foreach (string card in arrayOfCards)
        {
            BlackDeck.Add(JsonUtility.FromJson<CardJson>(card));
        }
    }


    /// <summary>
    /// Adds one Card prefab under the hand container for each of the ten hand cards, and only when
    /// all ten keys are present, then clears the update flag.
    /// </summary>
    public void UpdateHandUI()
    {
        if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand0", out object handCard0) &&
            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand1", out object handCard1) &&
            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand2", out object handCard2) &&
            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand3", out object handCard3) &&

            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand4", out object handCard4) &&
            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand5", out object handCard5) &&
            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand6", out object handCard6) &&
            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand7", out object handCard7) &&

            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand8", out object handCard8) &&
            PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerHand9", out object handCard9))
        {
            List<string> hand = new List<string>();
            hand.Add((string)handCard0);
            hand.Add((string)handCard1);
            hand.Add((string)handCard2);
            hand.Add((string)handCard3);
            hand.Add((string)handCard4);
            hand.Add((string)handCard5);
            hand.Add((string)handCard6);
            hand.Add((string)handCard7);
            hand.Add((string)handCard8);
            hand.Add((string)handCard9);

            foreach (string card in hand)
            {
                GameObject gObject = (GameObject)Instantiate(Resources.Load("Card"), LocalHandContainer.transform);
                gObject.GetComponent<WhiteCard>().Initialize(card);
                Debug.Log(card);
            }
        }

        if (PhotonNetwork.LocalPlayer.CustomProperties.TryGetValue("PlayerUpdateUI", out object updateui))
        {
            // Se è vero resetto
            if ((bool)updateui)
            {
                Hashtable props = new Hashtable()
                {
                    { "PlayerUpdateUI", false },
                };

                PhotonNetwork.LocalPlayer.SetCustomProperties(props);
            }
        }
    }

    /// <summary>
    /// Always returns ten cards, with placeholders filling in once the deck runs out.
    /// </summary>
    public List<CardJson> DrawHand()
    {
        List<CardJson> cards = new List<CardJson>();

        for (int i = 0; i < 10; i++)
            cards.Add(DrawWhite());

        return cards;
    }

    public CardJson DrawWhite()
    {
        if (WhiteDeck.Count >= 1)
        {
            // Random.Range with int arguments excludes the maximum, so the index stays within 0 to
            // Count-1.
            CardJson card = WhiteDeck[Random.Range(0, WhiteDeck.Count)];
            WhiteDeck.Remove(card);

            return card;
        }
        else
        {
            // On an empty deck, nothing is removed and a placeholder card is returned.
            return new CardJson() { text = "SONO FINITE LE CARTE", color = "WHITE"};
        }
    }

    public CardJson DrawBlack()
    {
        // Takes the first card in file order rather than a random one; when the deck is empty, the
        // placeholder is returned, and removing it from the list has no effect.
        CardJson card = BlackDeck.FirstOrDefault() ?? new CardJson() { text = "SONO FINITE LE CARTE", color = "BLACK" };
        BlackDeck.Remove(card);

        return card;
    }
    #endregion
}
