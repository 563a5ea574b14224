/*
 * Fixed numeric ids of built-in incentive events; each value is explicit, not in declaration
 * order.
 */
namespace TellaLor.Core
{
    public enum BuiltInIncentiveEventIDs
    {
        SignInForTheFirstTime = 1,
        TrackYourProgress = 3,
        ContactACoach = 9,
        JoinYourFirstChallenge = 24,
        CompleteHealthScreening = 10,
        KnowYourNumbers = 22
    }
}
