/*
 * Singleton set by Awake, whose object survives scene loads. Overlays are its direct children
 * found by name and shown or hidden with SetActive; a missing name throws NullReferenceException.
 */
using UnityEngine;

public class OverlayManager : MonoBehaviour
{
    private static OverlayManager s_instance;

    public static OverlayManager GetInstance()
    {
        return s_instance;
    }

    public void Awake()
    {
        s_instance = this;
        DontDestroyOnLoad(gameObject);
    }

    public GameObject GetOverlay(string name)
    {
        return transform.Find(name).gameObject;
    }

    public void SetVisible(bool visible, string name)
    {
        GetOverlay(name).SetActive(visible);
    }
}
