// The host's part, which Unity and the other players' clients play in the real game: it builds the Game scene's
// objects and the Card prefab, runs the frames, presses the buttons, and sets the remote players' properties.
using System;
using System.Linq;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

/// <summary>
/// Game and ConnectionStatus are set by LoadGameScene and read by Show and the tests, so
/// LoadGameScene must run first.
/// </summary>
public static class GameHost
{
    public static CardsAgainstHumanity Game;
    public static Text ConnectionStatus;

    /// <summary>
    /// Read again on every access, so cards dealt or removed since the last read are seen; Click
    /// indexes into this order.
    /// </summary>
    public static WhiteCard[] Hand => Game.LocalHandContainer.GetComponentsInChildren<WhiteCard>();

    public static int Main(string[] args)
    {
        if (args.Length < 3)
        {
            Console.WriteLine("Uso: cd src && dotnet run --project ../example -- Nome1 Nome2 Nome3 [Nome4 ...]");
            return 1;
        }
        LoadGameScene(args);
        // One frame runs Awake, OnEnable and Start before the remote players report, so behaviours
        // that register for Photon callbacks in OnEnable are already listening.
        PlayerLoop.RunFrames();
        Show("Start del giocatore locale");
        RemotePlayersLoadLevel();
        Show("Gli altri giocatori hanno caricato il livello");
        // Five seconds are the CountdownTimer's default Countdown, after which the cards are
        // dealt.
        Wait(5);
        Show("Fine del conto alla rovescia: carte distribuite");
        int clicks = 0;
        while (Game.LocalBlackFilled.Contains("_____"))
            Click(clicks++);
        // With every blank filled, this extra click lands on the next card, which WhiteCard
        // ignores, leaving it unselected.
        Click(clicks);
        Game.OnConfirmBlackCardButtonClick();
        PlayerLoop.RunFrames();
        Show("Conferma della carta nera");
        RemotePlayersPlayFirstCard();
        Show("Gli altri giocatori giocano la loro prima carta");
        Game.EndGameForScore();
        Show("Pulsante trucco (EndGameForScore)");
        Wait(10);
        Console.WriteLine($"Scena: {SceneManager.ActiveSceneName}, stato di Photon: {PhotonNetwork.NetworkClientState}");
        return 0;
    }

    public static void LoadGameScene(params string[] nickNames)
    {
        // LoadScene clears the scene list, so every object below is created after it to receive
        // frames; JoinRoom before it sets up the players.
        PhotonNetwork.JoinRoom(nickNames);
        SceneManager.LoadScene("Game");
        Game = new GameObject("CardsAgainstHumanity").AddComponent<CardsAgainstHumanity>();
        Game.InfoText = NewText("InfoText");
        Game.CheatButton = new GameObject("CheatButton").AddComponent<Button>();
        Game.ConfirmBlackCardButton = new GameObject("ConfirmBlackCardButton").AddComponent<Button>();
        Game.LocalBlackDisplay = NewText("LocalBlackDisplay");
        Game.LocalHandContainer = new GameObject("LocalHandContainer");
        ConnectionStatus = NewText("ConnectionStatusText");
        new GameObject("ConnectionStatusDisplay").AddComponent<ConnectionStatusDisplay>().ConnectionStatusText = ConnectionStatus;
        new GameObject("CountdownTimer").AddComponent<CountdownTimer>();

        // The prefab's WhiteCard.UIText points at its own Text, which Instantiate redirects to
        // each copy's Text; its entry in Resources.assets makes Resources.Load("Card") return it.
        var card = new GameObject("Card");
        card.AddComponent<WhiteCard>().UIText = card.AddComponent<Text>();
        Resources.assets["Card"] = card;
    }

    public static void RemotePlayersLoadLevel()
    {
        // Skip(1) leaves out the local player, who is first in PlayerList; each change reaches the
        // callbacks before the next player's.
        foreach (var player in PhotonNetwork.PlayerList.Skip(1))
            player.SetCustomProperties(new Hashtable { { GameDatabase.PLAYER_LOADED_LEVEL, true } });
    }

    public static void RemotePlayersPlayFirstCard()
    {
        foreach (var player in PhotonNetwork.PlayerList.Skip(1))
            player.SetCustomProperties(new Hashtable { { GameDatabase.PLAYER_OUTPUT_CARD, player.CustomProperties[GameDatabase.PLAYER_HAND0] } });
    }

    // the frames of these seconds, and the next one, whose Updates show what those did
    public static void Wait(float seconds) => PlayerLoop.RunFrames((int)Math.Ceiling(seconds / Time.deltaTime) + 2);

    private static Text NewText(string name) => new GameObject(name).AddComponent<Text>();

    /// <summary>
    /// One frame runs after the click, as in the tests, before the display is read.
    /// </summary>
    private static void Click(int index)
    {
        WhiteCard card = Hand[index];
        card.OnWhiteCardButtonClick();
        PlayerLoop.RunFrames();
        Show($"Clic sulla carta \"{card.Text}\"");
    }

    private static void Show(string step)
    {
        Console.WriteLine($"== {step}\n{Game.InfoText.text}\n{ConnectionStatus.text}\nCarta nera: {Game.LocalBlackDisplay.text}");
        Console.WriteLine($"Mano: {string.Join(" | ", Hand.Select(card => card.UIText.text))}");
        Console.WriteLine($"Pulsante trucco: {(Game.CheatButton.gameObject.activeSelf ? "visibile" : "nascosto")}\n");
    }
}
