/*
 * Sends analytics events to Omniata and AppsFlyer, each gated by its own flag. Custom events go to
 * Omniata only, while AppsFlyer gets the fixed event names chosen in login, tutorial and purchase
 * tracking.
 */
using System.Collections.Generic;
using OmniataSDK;

public class Tracking
{
    public bool OmniataEnabled { get; set; }

    public bool AppsFlyerEnabled { get; set; }

    /// <summary>
    /// Pairs alternating arguments into a map: ("a","1","b") gives {a:"1"}, an odd trailing key is
    /// dropped, and a repeated key keeps its last value.
    /// </summary>
    public static Dictionary<string, string> Parameters(params string[] keysAndValues)
    {
        Dictionary<string, string> parameters = new Dictionary<string, string>();
        for (int i = 0; i + 1 < keysAndValues.Length; i += 2)
        {
            parameters[keysAndValues[i]] = keysAndValues[i + 1];
        }
        return parameters;
    }

    /// <summary>
    /// The flags have to be set before this call, because turning a flag on later does not
    /// initialize that service.
    /// </summary>
    public void Initialize(string userId)
    {
        if (OmniataEnabled)
        {
            Omniata.Initialize(userId);
        }
        if (AppsFlyerEnabled)
        {
            AppsFlyer.setCustomerUserID(userId);
        }
    }

    public void InitializeLoad()
    {
        trackLoadEvent();
    }

    public void InitializeAlias()
    {
        trackCustomEvent("alias", "device_id", AndroidDeviceId.generateDeviceUniqueIdentifier());
    }

    public void trackLoadEvent()
    {
        if (OmniataEnabled)
        {
            Omniata.TrackLoad();
        }
    }

    public void trackStartSession()
    {
        if (AppsFlyerEnabled)
        {
            AppsFlyer.trackRichEvent("af_login", new Dictionary<string, string>());
        }
    }

    public void trackTutorialComplete(string tutorialId)
    {
        trackCustomEvent("tutorial_complete", "tutorial_id", tutorialId);
        if (AppsFlyerEnabled)
        {
            AppsFlyer.trackRichEvent("af_tutorial_completion", Parameters("af_content_id", tutorialId));
        }
    }

    public void trackCustomEvent(string eventType, Dictionary<string, string> parameters)
    {
        if (OmniataEnabled)
        {
            Omniata.Track(eventType, parameters);
        }
    }

    public void trackCustomEvent(string eventType, string key, string value)
    {
        trackCustomEvent(eventType, Parameters(key, value));
    }

    public void trackRevenueEvent(double total, string currencyCode, Dictionary<string, string> parameters)
    {
        if (OmniataEnabled)
        {
            // A null parameter map becomes an empty one for Omniata; AppsFlyer receives only the
            // revenue and the currency.
            Omniata.TrackRevenue(total, currencyCode, parameters ?? new Dictionary<string, string>());
        }
        if (AppsFlyerEnabled)
        {
            // Invariant culture keeps the period as the decimal separator, so 4.99 stays "4.99" on
            // a device whose locale uses commas.
            AppsFlyer.trackRichEvent("af_purchase", Parameters("af_revenue", total.ToString(System.Globalization.CultureInfo.InvariantCulture), "af_currency", currencyCode));
        }
    }
}
