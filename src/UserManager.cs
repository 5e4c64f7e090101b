/*
 * Keeps the coin balance in PlayerPrefs under COINS, alongside public static fields that are not
 * saved.
 */
using UnityEngine;

public static class UserManager
{
    private const string COINS = "COINS";

    public static bool NewGame;
    public static int LastDistance;
    public static bool DistanceToAdd;
    public static bool CoinsToAdd;
    public static int LastReward;
    public static int LastScore;

    public static int GetCoins()
    {
        return PlayerPrefs.GetInt(COINS);
    }

    public static void AddCoins(int coins)
    {
        PlayerPrefs.SetInt(COINS, GetCoins() + coins);
    }

    public static void Buy(int price)
    {
        // No balance check happens here; callers test first with CheckCanBuyWithPopup.
        AddCoins(-price);
    }

    /// <summary>
    /// With 7 coins and a price of 10, it returns false and, if showPopup is set, opens the
    /// no-coins popup, where button 0 calls onCancel and button 1 calls onGetCoins.
    /// </summary>
    public static bool CheckCanBuyWithPopup(int price, PopupManager.PopupCallback onCancel, PopupManager.PopupCallback onGetCoins, bool showPopup)
    {
        if (GetCoins() >= price)
        {
            return true;
        }
        if (showPopup)
        {
            PopupManager.Show("TXT_TITLE_POPUP_NO_COINS",
                new object[] { "TXT_POPUP_NO_COINS" },
                new string[] { "CANCEL", "TXT_GET_COINS" },
                new PopupManager.PopupCallback[] { onCancel, onGetCoins },
                1,
                PopupManager.PopupType.ThisOrNext);
        }
        return false;
    }
}
