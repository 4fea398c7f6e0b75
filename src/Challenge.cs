using UnityEngine;

/// <summary>
/// A level of the challenge menu; index 0 is the tutorial challenge. The colours are indexes into
/// ConstantManager.BK_COLORS, and completion is kept in PlayerPrefs.
/// </summary>
public class Challenge
{
    public int Index;
    public string File;
    public int StartingPoint;
    public int EndPoint;
    public int BackgroundColor;
    public int PrevColor;
    public int NextColor;
    public int Reward;
    public int CompletedReward;

    public bool Completed
    {
        get { return PlayerPrefs.GetInt("CHALLENGE_COMPLETED_" + Index) == 1; }
    }

    public void Complete(MainLogic logic)
    {
        PlayerPrefs.SetInt("CHALLENGE_COMPLETED_" + Index, 1);
    }
}
