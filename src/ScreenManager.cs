/*
 * Switches screens through one shared instance by loading the level of that name, and reports the
 * loaded one.
 */
using UnityEngine;

public class ScreenManager
{
    private static ScreenManager s_instance = new ScreenManager();

    public static ScreenManager GetInstance()
    {
        return s_instance;
    }

    public void Go(string screen)
    {
        Application.LoadLevel(screen);
    }

    public string GetScreenName()
    {
        return Application.loadedLevelName;
    }
}
