// Stand-in for the Google Analytics tracker plugin (global GoogleAnalytics class): hits are built in memory and
// dropped on Send; the client id is a random id kept in PlayerPrefs, so it stays stable between runs.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum GoogleAnalyticsHitType { PAGEVIEW, EVENT }

public static class GoogleAnalytics
{
    static GAClient client;

    public static GAClient Client
    {
        get
        {
            if (client == null) client = new GAClient();
            return client;
        }
    }

    public static void StartTracking()
    {
        if (client == null) client = new GAClient();
    }
}

public class GAClient
{
    const string ClientIdKey = "GoogleAnalytics_ClientID";
    string clientId;
    GoogleAnalyticsHitType hitType;
    readonly Dictionary<string, string> hit = new Dictionary<string, string>();

    public string ClientID
    {
        get
        {
            if (clientId == null)
            {
                clientId = PlayerPrefs.GetString(ClientIdKey, "");
                if (clientId.Length == 0)
                {
                    clientId = Guid.NewGuid().ToString();
                    PlayerPrefs.SetString(ClientIdKey, clientId);
                    PlayerPrefs.Save();
                }
            }
            return clientId;
        }
    }

    public void CreateHit(GoogleAnalyticsHitType hitType)
    {
        this.hitType = hitType;
        hit.Clear();
    }

    public void AppendData(string key, string value)
    {
        hit[key] = value;
    }

    public void Send()
    {
        hit.Clear();
    }
}
