// Stand-in for the multiplayer server, which is not rebuilt: it keeps the scores published.
using System.Collections.Generic;

public class MultiplayerManager
{
    public List<int> PublishedScores = new List<int>();

    private static MultiplayerManager s_instance = new MultiplayerManager();

    public static MultiplayerManager GetInstance()
    {
        return s_instance;
    }

    public void PublishScore()
    {
        PublishedScores.Add(UserManager.LastScore);
    }
}
