/*
 * Holds the player custom-property key names used for game state and maps a small integer to a
 * Unity colour.
 */
using UnityEngine;

public class GameDatabase
{
    #region Player Properties

    /// <summary>
    /// These strings match the literal keys that CardsAgainstHumanity uses, so changing one here
    /// alone does not change the key used there.
    /// </summary>
    public const string PLAYER_TURN = "PlayerTurn";
    public const string PLAYER_READY = "IsPlayerReady";
    public const string PLAYER_LOADED_LEVEL = "PlayerLoadedLevel";
    public const string PLAYER_OUTPUT_CARD = "PlayerOutputCard";

    public const string PLAYER_HAND0 = "PlayerHand0";
    public const string PLAYER_HAND1 = "PlayerHand1";
    public const string PLAYER_HAND2 = "PlayerHand2";
    public const string PLAYER_HAND3 = "PlayerHand3";
    public const string PLAYER_HAND4 = "PlayerHand4";
    public const string PLAYER_HAND5 = "PlayerHand5";
    public const string PLAYER_HAND6 = "PlayerHand6";
    public const string PLAYER_HAND7 = "PlayerHand7";
    public const string PLAYER_HAND8 = "PlayerHand8";
    public const string PLAYER_HAND9 = "PlayerHand9";

    /// <summary>
    /// When true, tells the owning client to rebuild its hand from the PlayerHand keys.
    /// </summary>
    public const string PLAYER_REQUIRED_UI_UPDATE = "PlayerUpdateUI";
    #endregion

    /// <summary>
    /// Maps 0 to 7 to fixed colours; any other value, negatives included, gives black, so 3 yields
    /// yellow and 8 yields black.
    /// </summary>
    public static Color GetColor(int colorChoice)
    {
        switch (colorChoice)
        {
            case 0: return Color.red;
            case 1: return Color.green;
            case 2: return Color.blue;
            case 3: return Color.yellow;
            case 4: return Color.cyan;
            case 5: return Color.grey;
            case 6: return Color.magenta;
            case 7: return Color.white;
        }

        return Color.black;
    }
}
