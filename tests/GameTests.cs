using System;
using System.IO;
using System.Linq;
using System.Text.Json;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Pun.UtilityScripts;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// the stand-ins for Unity and Photon are static: one test at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
    /// <summary>
    /// Splits the deck file at each '|' and parses every piece as JSON, keeping its "text" property
    /// in file order.
    /// </summary>
    private static string[] Deck(string file) => File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Assets/Resources", file)).Split('|')
        .Select(card => JsonDocument.Parse(card).RootElement.GetProperty("text").GetString()).ToArray();

    /// <summary>
    /// Runs a round up to the deal: first frame, every remote player loaded, then the 5 s
    /// countdown.
    /// </summary>
    private static void StartRound(params string[] nickNames)
    {
        GameHost.LoadGameScene(nickNames);
        PlayerLoop.RunFrames();
        GameHost.RemotePlayersLoadLevel();
        GameHost.Wait(5);
    }

    [Fact]
    public void GetColorGivesTheEightColoursAndBlackForAnyOtherChoice()
    {
        // Choices 0 to 7 give the eight colours in this order; 8 and -1 both give black.
        Assert.Equal(
            new[] { Color.red, Color.green, Color.blue, Color.yellow, Color.cyan, Color.grey, Color.magenta, Color.white, Color.black, Color.black },
            new[] { 0, 1, 2, 3, 4, 5, 6, 7, 8, -1 }.Select(GameDatabase.GetColor));
    }

    [Fact]
    public void LevelLoadWaitsForEveryPlayerThenTheCountdownStartsTheGame()
    {
        // a built player runs from any folder
        Directory.SetCurrentDirectory(Path.GetTempPath());
        GameHost.LoadGameScene("Anna", "Bruno", "Carla");
        PlayerLoop.RunFrames();
        // Only Bruno has loaded by the checks below, so the game still waits and no start time is
        // stored.
        PhotonNetwork.PlayerList[1].SetCustomProperties(new Hashtable { { GameDatabase.PLAYER_LOADED_LEVEL, true } });

        Assert.Equal("    Connection Status: Joined", GameHost.ConnectionStatus.text);
        Assert.Equal("In attesa delle connessioni peggiori...", GameHost.Game.InfoText.text);
        Assert.False(CountdownTimer.TryGetStartTime(out _));

        GameHost.RemotePlayersLoadLevel();
        Assert.True(CountdownTimer.TryGetStartTime(out _));
        // Wait(4.9f) runs ceil(313.6) + 2 = 316 frames, so the last Update sees 315/64 ≈ 4.92 s
        // since the start, short of 5 s; Wait(0.1f) adds 9 frames and reaches 320/64 = 5 s.
        GameHost.Wait(4.9f);
        Assert.Empty(GameHost.Hand);
        GameHost.Wait(0.1f);
        Assert.Equal(10, GameHost.Hand.Length);
    }

    [Fact]
    public void DealGivesEachPlayerTenWhiteCardsOfTheShuffledDeckAndShowsTheFirstBlackCard()
    {
        StartRound("Anna", "Bruno", "Carla", "Dario");
        Player[] players = PhotonNetwork.PlayerList;
        // Four players take 40 cards: the first 32 are the whole shuffled white deck, the last 8
        // the filler text.
        string[] dealt = players.SelectMany(player => Enumerable.Range(0, 10).Select(i => (string)player.CustomProperties["PlayerHand" + i])).ToArray();

        Assert.True((bool)players[0].CustomProperties[GameDatabase.PLAYER_TURN]);
        Assert.NotEqual(Deck("ListWhites.json"), dealt.Take(32));
        Assert.Equal(Deck("ListWhites.json").Order(), dealt.Take(32).Order());
        Assert.Equal(Enumerable.Repeat("SONO FINITE LE CARTE", 8), dealt.Skip(32));
        Assert.Equal(dealt.Take(10), GameHost.Hand.Select(card => card.UIText.text));
        Assert.False((bool)players[0].CustomProperties[GameDatabase.PLAYER_REQUIRED_UI_UPDATE]);
        Assert.Equal(Deck("ListBlacks.json")[0], GameHost.Game.LocalBlackDisplay.text);

        // another player's hand arrives before the server confirms the local reset: the local hand stays as it is
        players[0].CustomProperties[GameDatabase.PLAYER_REQUIRED_UI_UPDATE] = true;
        players[1].SetCustomProperties(new Hashtable { { GameDatabase.PLAYER_REQUIRED_UI_UPDATE, true } });
        Assert.Equal(10, GameHost.Hand.Length);
    }

    [Fact]
    public void ClicksFillTheBlanksInOrderAndConfirmPublishesTheFilledCard()
    {
        StartRound("Anna", "Bruno", "Carla");
        CardsAgainstHumanity game = GameHost.Game;
        WhiteCard[] hand = GameHost.Hand;
        string black = game.LocalBlackEmpty;
        string[] parts = black.Split("_____");
        // Expects two blanks on the first black card, filled by hand[0] then hand[1].
        string filled = parts[0] + hand[0].Text + parts[1] + hand[1].Text + parts[2];

        hand[0].OnWhiteCardButtonClick();
        // The repeated click on hand[0] is ignored because that card is selected, and hand[2]
        // finds no blank left.
        hand[0].OnWhiteCardButtonClick();
        hand[1].OnWhiteCardButtonClick();
        hand[2].OnWhiteCardButtonClick();
        PlayerLoop.RunFrames();
        Assert.Equal(filled, game.LocalBlackDisplay.text);
        Assert.False(hand[2].Selected);

        game.OnConfirmBlackCardButtonClick();
        PlayerLoop.RunFrames();
        // Confirming publishes the filled text, drops the two used cards from the hand and shows
        // the empty black card again.
        Assert.Equal(filled, PhotonNetwork.LocalPlayer.CustomProperties[GameDatabase.PLAYER_OUTPUT_CARD]);
        Assert.Equal(hand.Skip(2), GameHost.Hand);
        Assert.Equal(black, game.LocalBlackDisplay.text);
    }

    [Fact]
    public void CheatButtonShowsOnlyWhileEveryPlayerHasPlayedACard()
    {
        StartRound("Anna", "Bruno", "Carla");
        GameObject cheatButton = GameHost.Game.CheatButton.gameObject;

        // The local confirm alone keeps the button hidden until the remote players play.
        GameHost.Game.OnConfirmBlackCardButtonClick();
        Assert.False(cheatButton.activeSelf);
        GameHost.RemotePlayersPlayFirstCard();
        Assert.True(cheatButton.activeSelf);
        GameHost.Game.ResetBlackCard();
        Assert.False(cheatButton.activeSelf);
    }

    [Fact]
    public void EndOfGameShowsTheTopThreeThenGoesBackToTheMenu()
    {
        GameHost.LoadGameScene("Anna", "Bruno", "Carla", "Dario");
        PlayerLoop.RunFrames();
        PhotonNetwork.PlayerList[3].AddScore(3);
        GameHost.Game.EndGameForScore();

        Assert.StartsWith("Classifica\n1> Anna - 5 Punti\n2> Dario - 3 Punti\n3> Bruno - 0 Punti\n\n\n", GameHost.Game.InfoText.text);
        GameHost.Wait(10);
        Assert.Equal(ClientState.Disconnected, PhotonNetwork.NetworkClientState);
        Assert.Equal("Menu", SceneManager.ActiveSceneName);

        // JoinRoom makes fresh Players for the second game; with two players the third place shows
        // no name and 0 points.
        GameHost.LoadGameScene("Anna", "Bruno");
        PlayerLoop.RunFrames();
        GameHost.Game.EndGameForScore();
        Assert.StartsWith("Classifica\n1> Anna - 5 Punti\n2> Bruno - 0 Punti\n3>  - 0 Punti\n\n\n", GameHost.Game.InfoText.text);
        GameHost.Wait(10);
        Assert.Equal("Menu", SceneManager.ActiveSceneName);
    }
}
