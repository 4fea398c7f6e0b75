// Stand-in for the game's ad services (Mobilecore interstitials and the marketing overlay), which are not
// rebuilt: it shows no ad and keeps what was asked for.
using System;
using System.Collections.Generic;

public class MarketingManager
{
    public enum MarketingAdType
    {
        Mobilecore
    }

    public int OverlaysAsked = 0;
    public List<MarketingAdType> InterstitialsAsked = new List<MarketingAdType>();

    private static MarketingManager s_instance = new MarketingManager();

    public static MarketingManager GetInstance()
    {
        return s_instance;
    }

    public bool IsOverlayShowing()
    {
        return false;
    }

    public void ShowOverlay()
    {
        OverlaysAsked++;
    }

    public void ShowInterstitial(Action callback, List<MarketingAdType> adTypes)
    {
        InterstitialsAsked.AddRange(adTypes);
    }
}
