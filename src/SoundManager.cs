/*
 * The first GetInstance creates one object that survives loads, holding a SoundManager and an
 * AudioSource; clips from Resources/Sounds play through that single source.
 */
using UnityEngine;

public class SoundManager : MonoBehaviour
{
    private static SoundManager s_instance;
    private AudioSource m_source;

    public static SoundManager GetInstance()
    {
        if (s_instance == null)
        {
            GameObject holder = new GameObject("SoundManager");
            DontDestroyOnLoad(holder);
            s_instance = holder.AddComponent<SoundManager>();
            s_instance.m_source = holder.AddComponent<AudioSource>();
        }
        return s_instance;
    }

    public void PlaySound(string name, bool loop)
    {
        // Each call replaces the clip, so a new sound cuts off the previous one.
        m_source.clip = Resources.Load<AudioClip>("Sounds/" + name);
        m_source.loop = loop;
        m_source.Play();
    }
}
