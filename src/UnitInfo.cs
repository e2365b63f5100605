/// <summary>
/// Character indices of SaveManager.CharData, passed as the unit index of its upgrade lookups.
/// </summary>
public static class UnitInfo
{
    public static class eTyp
    {
        public const int Ghost = 8;
        public const int Fire = 10;
    }
}
