/*
 * Reasons an ad click can fail, with fixed codes zero to three.
 */
namespace ChartboostSDK
{
	public enum CBClickError
	{
		UriInvalid = 0,
		UriUnrecognized = 1,
		AgeGateFailure = 2,
		Internal = 3
	}
}
