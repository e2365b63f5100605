// Stand-in for the Google Analytics V4 Unity plugin (global namespace: GoogleAnalyticsV4,
// EventHitBuilder, TimingHitBuilder), only the members that src calls. Nothing is sent: every hit
// is kept in a public list on the component, so the game and tests can read it back.
using System.Collections.Generic;
using UnityEngine;

public class GoogleAnalyticsV4 : MonoBehaviour
{
    // Hits received, oldest first.
    public List<EventHitBuilder> LoggedEvents = new List<EventHitBuilder>();
    public List<string> LoggedScreens = new List<string>();
    public List<TimingHitBuilder> LoggedTimings = new List<TimingHitBuilder>();

    void Awake()
    {
        // A copy made by Instantiate starts with lists of its own, not the original's.
        LoggedEvents = new List<EventHitBuilder>();
        LoggedScreens = new List<string>();
        LoggedTimings = new List<TimingHitBuilder>();
    }

    public void LogEvent(EventHitBuilder builder)
    {
        LoggedEvents.Add(builder);
    }

    public void LogScreen(string title)
    {
        LoggedScreens.Add(title);
    }

    public void LogTiming(TimingHitBuilder builder)
    {
        LoggedTimings.Add(builder);
    }
}

public class EventHitBuilder
{
    private string _category = "";
    private string _action = "";
    private string _label = "";
    private long _value;

    public EventHitBuilder SetEventCategory(string eventCategory) { _category = eventCategory; return this; }
    public EventHitBuilder SetEventAction(string eventAction) { _action = eventAction; return this; }
    public EventHitBuilder SetEventLabel(string eventLabel) { _label = eventLabel; return this; }
    public EventHitBuilder SetEventValue(long eventValue) { _value = eventValue; return this; }

    public string GetEventCategory() { return _category; }
    public string GetEventAction() { return _action; }
    public string GetEventLabel() { return _label; }
    public long GetEventValue() { return _value; }
}

public class TimingHitBuilder
{
    private string _category = "";
    private long _interval;
    private string _name = "";

    public TimingHitBuilder SetTimingCategory(string timingCategory) { _category = timingCategory; return this; }
    public TimingHitBuilder SetTimingInterval(long timingInterval) { _interval = timingInterval; return this; }
    public TimingHitBuilder SetTimingName(string timingName) { _name = timingName; return this; }

    public string GetTimingCategory() { return _category; }
    public long GetTimingInterval() { return _interval; }
    public string GetTimingName() { return _name; }
}
