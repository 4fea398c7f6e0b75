/*
 * Looks up overlay objects by name through one shared instance and shows or hides them.
 */
using System.Collections.Generic;
using UnityEngine;

public class OverlayManager
{
    private static OverlayManager s_instance = new OverlayManager();

    // Kept once found, since a hidden overlay can't be found again
    private Dictionary<string, GameObject> m_overlays = new Dictionary<string, GameObject>();

    public static OverlayManager GetInstance()
    {
        return s_instance;
    }

    public GameObject GetOverlay(string name)
    {
        GameObject overlay;
        // Looks again when the name is new or its object was destroyed; a failed lookup caches
        // null and is retried on the next call.
        if (!m_overlays.TryGetValue(name, out overlay) || overlay == null)
        {
            overlay = m_overlays[name] = GameObject.Find(name);
        }
        return overlay;
    }

    /// <summary>
    /// A name that no active object has gives null here, and SetActive then throws.
    /// </summary>
    public void SetVisible(bool visible, string name)
    {
        GetOverlay(name).SetActive(visible);
    }
}
