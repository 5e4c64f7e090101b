// Stand-in for the ad networks: no ad is shown; each request is counted and answered at once.
using System;
using System.Collections.Generic;

public class MarketingManager
{
    public enum MarketingAdType
    {
        Mobilecore
    }

    private static readonly MarketingManager s_instance = new MarketingManager();

    public int Requests;

    public static MarketingManager GetInstance()
    {
        return s_instance;
    }

    public void ShowInterstitial(Action callback, List<MarketingAdType> types)
    {
        Requests++;
        callback?.Invoke();
    }
}
