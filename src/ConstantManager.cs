/*
 * Holds game-wide constants: five background colours picked by index, fixed coin counts and a
 * switch.
 */
using UnityEngine;

public class ConstantManager
{
    public static readonly Color[] BK_COLORS = new Color[]
    {
        new Color(0.55f, 0.80f, 0.95f, 1f),
        new Color(0.95f, 0.80f, 0.55f, 1f),
        new Color(0.70f, 0.90f, 0.60f, 1f),
        new Color(0.95f, 0.65f, 0.70f, 1f),
        new Color(0.75f, 0.70f, 0.95f, 1f)
    };

    public const int COIN_VALUE = 1;
    public const int COINS_SAVEME = 20;
    public const bool GOD_MODE = false;
}
