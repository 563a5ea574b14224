/*
 * Reports which built-in incentive events get a custom button: only CompleteHealthScreening and
 * KnowYourNumbers return true, and every other ID returns false.
 */
using Landedor.ApiClient;

namespace TellaLor.Core
{
	public static class BuiltInIncentiveEvents
	{
		public static bool HasCustomButton(BuiltInIncentiveEventIDs challengeID)
		{
			switch (challengeID)
			{
				case BuiltInIncentiveEventIDs.CompleteHealthScreening:
				case BuiltInIncentiveEventIDs.KnowYourNumbers:
					return true;
				default:
					return false;
			}
		}
	}
}
