/*
 * Keeps achievement values in PlayerPrefs under ACH_ plus the id; Track merges a new value with
 * the stored one according to TargetType.
 */
using UnityEngine;

public class AchievementManager
{
    public enum TargetType
    {
        Overwrite,
        Increment,
        IfLarger
    }

    private static readonly AchievementManager s_instance = new AchievementManager();

    public static AchievementManager GetInstance()
    {
        return s_instance;
    }

    /// <summary>
    /// With 5 stored and a value of 3, Increment writes 8, IfLarger keeps 5 and Overwrite writes 3.
    /// An unset id reads as 0.
    /// </summary>
    public void Track(string id, int value, TargetType type)
    {
        int old = Get(id);
        if (type == TargetType.Increment)
        {
            value += old;
        }
        else if (type == TargetType.IfLarger && old > value)
        {
            value = old;
        }
        PlayerPrefs.SetInt("ACH_" + id, value);
    }

    public int Get(string id)
    {
        return PlayerPrefs.GetInt("ACH_" + id);
    }
}
