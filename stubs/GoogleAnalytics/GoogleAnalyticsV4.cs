// Stand-in for the Google Analytics service, for running the game here. Each hit is kept as a line
// of text in Hits and logged; nothing is sent.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using UnityEngine;

public class GoogleAnalyticsV4
{
    static readonly GoogleAnalyticsV4 instance = new GoogleAnalyticsV4();
    readonly List<string> hits = new List<string>();

    GoogleAnalyticsV4()
    {
        Hits = hits.AsReadOnly();
    }

    public static GoogleAnalyticsV4 getInstance()
    {
        return instance;
    }

    public ReadOnlyCollection<string> Hits { get; private set; }

    public void LogScreen(string title)
    {
        Add("screen title=" + title);
    }

    public void LogEvent(string category, string action, string label, long value)
    {
        Add("event category=" + category + " action=" + action + " label=" + label + " value=" + value.ToString(CultureInfo.InvariantCulture));
    }

    public void LogEvent(EventHitBuilder builder)
    {
        // Only the category and action reach the recorded hit; the plugin's EventHitBuilder also
        // has setters for a label and a value, which this stub's builder lacks.
        Add("event category=" + builder.Category + " action=" + builder.Action);
    }

    public void LogTransaction(string transID, string affiliation, double revenue, double tax, double shipping, string currencyCode)
    {
        Add(string.Format(CultureInfo.InvariantCulture, "transaction id={0} affiliation={1} revenue={2} tax={3} shipping={4} currency={5}",
            transID, affiliation, revenue, tax, shipping, currencyCode));
    }

    void Add(string hit)
    {
        hits.Add(hit);
        Debug.Log("[GoogleAnalytics] " + hit);
    }
}

public class EventHitBuilder
{
    internal string Category { get; private set; }
    internal string Action { get; private set; }

    public EventHitBuilder SetEventCategory(string category)
    {
        Category = category;
        return this;
    }

    public EventHitBuilder SetEventAction(string action)
    {
        Action = action;
        return this;
    }
}
