using UnityEngine;

/// <summary>
/// The player's coins, kept in PlayerPrefs, and what the last game leaves for the end screen.
/// </summary>
public class UserManager
{
    public static bool NewGame = false;
    public static int LastDistance = 0;
    public static bool DistanceToAdd = false;
    public static bool CoinsToAdd = false;
    public static int LastReward = 0;
    public static int LastScore = 0;

    public static void AddCoins(int coins)
    {
        PlayerPrefs.SetInt("COINS", PlayerPrefs.GetInt("COINS") + coins);
    }

    public static void Buy(int price)
    {
        AddCoins(-price);
    }

    /// <summary>
    /// True when the coins cover the price; else a popup offers to cancel or to get more coins.
    /// </summary>
    public static bool CheckCanBuyWithPopup(int price, PopupManager.PopupCallback cancel, PopupManager.PopupCallback fallback, bool showPopup)
    {
        if (PlayerPrefs.GetInt("COINS") >= price)
        {
            return true;
        }

        if (showPopup)
        {
            PopupManager.Show("TXT_TITLE_POPUP_NO_COINS",
                              new object[] {"TXT_POPUP_NO_COINS"},
                              new string[] {"CANCEL", "TXT_SHOP"},
                              new PopupManager.PopupCallback[] {cancel, fallback}, 0,
                              PopupManager.PopupType.ChoicesAndMessage);
        }

        return false;
    }
}
