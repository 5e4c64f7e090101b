/*
 * Reads one challenge from line index of Resources/Challenges.txt as five comma-separated fields:
 * File, StartingPoint, BackgroundColor, Reward and CompletedReward. Its completion flag is kept in
 * PlayerPrefs under CHALLENGE_ plus the index.
 */
using UnityEngine;

public class Challenge
{
    public int Index;
    public string File;
    public int StartingPoint;
    public int BackgroundColor;
    public int Reward;
    public int CompletedReward;

    public Challenge(int index)
    {
        string[] values = Resources.Load<TextAsset>("Challenges").text.Split('\n')[index].Trim().Split(',');
        Index = index;
        File = values[0];
        StartingPoint = int.Parse(values[1]);
        BackgroundColor = int.Parse(values[2]);
        Reward = int.Parse(values[3]);
        CompletedReward = int.Parse(values[4]);
    }

    public bool Completed
    {
        get { return PlayerPrefs.GetInt("CHALLENGE_" + Index) != 0; }
    }

    public void Complete(MainLogic logic)
    {
        PlayerPrefs.SetInt("CHALLENGE_" + Index, 1);
    }
}
