/// <summary>
/// Where session coins came from; indexes the list in AnalyticsManager.LogSessionCoins.
/// </summary>
public enum SessionCoinsType
{
    Endless = 0,
    Campaign = 1,
    Boss = 2,
    Ads = 3
}
