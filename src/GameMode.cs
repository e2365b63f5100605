/// <summary>
/// The kind of run. (int)Mode indexes AnalyticsManager's Endless, Campaign and Boss lists.
/// </summary>
public enum GameMode
{
    ENDLESS = 0,
    CAMPAIGN = 1,
    BOSSRUSH = 2
}
