/*
 * Tags an object with the kind of level element it is.
 */
using UnityEngine;

public class LevelElement : MonoBehaviour
{
    public enum ElementType
    {
        StaticKicker,
        Coin,
        SlowDown,
        Ditch
    }

    public ElementType Type;
}
