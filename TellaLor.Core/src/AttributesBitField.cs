namespace TellaLor.Core
{
    /// <summary>
    /// Bits of UserChallenge.Attributes that only the app sets, above the server's own.
    /// </summary>
    public static class AttributesBitField
    {
        public const int AttributesBitFieldGoalType6 = 65536;
        public const int AttributesBitFieldIsCategoryOnlyMobile = 131072;
    }
}
