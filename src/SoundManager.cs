/*
 * A single instance, created with the class, serves every caller, and the one-argument overload
 * passes on with looping off.
 */
using UnityEngine;

/// <summary>
/// Plays the clips of Resources/Sounds by name.
/// </summary>
public class SoundManager
{
    private static SoundManager s_instance = new SoundManager();

    public static SoundManager GetInstance()
    {
        return s_instance;
    }

    public void PlaySound(string name)
    {
        PlaySound(name, false);
    }

    public void PlaySound(string name, bool loop)
    {
        // The clip is looked up in Resources on every call, at Sounds/ followed by the name.
        AudioSource.Play(Resources.Load<AudioClip>("Sounds/" + name), loop);
    }
}
