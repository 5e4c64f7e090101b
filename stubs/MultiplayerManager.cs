// Stand-in for the multiplayer service: publishing keeps the score here.
public class MultiplayerManager
{
    private static readonly MultiplayerManager s_instance = new MultiplayerManager();

    public int PublishedScore;

    public static MultiplayerManager GetInstance()
    {
        return s_instance;
    }

    public void PublishScore()
    {
        PublishedScore = UserManager.LastScore;
    }
}
