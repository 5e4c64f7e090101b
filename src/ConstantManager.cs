/*
 * Shared constant values read by other scripts; BK_COLORS holds three opaque colours, indexed 0 to
 * 2.
 */
using UnityEngine;

public static class ConstantManager
{
    public static readonly Color[] BK_COLORS = { new Color(0.3f, 0.7f, 0.9f), new Color(0.95f, 0.6f, 0.3f), new Color(0.4f, 0.8f, 0.4f) };
    public const int COIN_VALUE = 1;
    public const int COINS_SAVEME = 10;
    public const bool GOD_MODE = false;
}
