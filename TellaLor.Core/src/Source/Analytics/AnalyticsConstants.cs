/*
 * Holds analytics string constants, of which only Menu is defined.
 */
namespace TellaLor.Core.Source.Analytics
{
    public class AnalyticsConstants
    {
        public AnalyticsConstants()
        {}
        public static readonly string Menu = "menu";
    }
}
