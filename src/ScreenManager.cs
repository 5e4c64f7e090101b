/*
 * Singleton over Application's level calls. Go only records a request, so GetScreenName returns
 * the old name until the host loads the new screen.
 */
using UnityEngine;

public class ScreenManager
{
    private static readonly ScreenManager s_instance = new ScreenManager();

    public static ScreenManager GetInstance()
    {
        return s_instance;
    }

    public void Go(string name)
    {
        Application.LoadLevel(name);
    }

    public string GetScreenName()
    {
        return Application.loadedLevelName;
    }
}
