/*
 * Stores a value per achievement id in PlayerPrefs, under ACHIEVEMENT_ plus the id, through one
 * shared instance.
 */
using System;
using UnityEngine;

/// <summary>
/// Achievement values by id, kept in PlayerPrefs.
/// </summary>
public class AchievementManager
{
    public enum TargetType
    {
        Increment,
        Overwrite,
        IfLarger
    }

    private static AchievementManager s_instance = new AchievementManager();

    public static AchievementManager GetInstance()
    {
        return s_instance;
    }

    /// <summary>
    /// With 5 stored, a value of 3 stores 8 by Increment, 5 by IfLarger and 3 by Overwrite; an id
    /// never set reads as 0.
    /// </summary>
    public void Track(string id, int value, TargetType type)
    {
        if (type == TargetType.Increment)
        {
            value += Get(id);
        }
        else if (type == TargetType.IfLarger)
        {
            value = Math.Max(value, Get(id));
        }

        PlayerPrefs.SetInt("ACHIEVEMENT_" + id, value);
    }

    public int Get(string id)
    {
        return PlayerPrefs.GetInt("ACHIEVEMENT_" + id);
    }
}
