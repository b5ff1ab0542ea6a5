// Stand-in for the Google Play services Java bindings that ../src/Com names (Com.Google.Android.Gms):
// the types only; nothing here calls into Google Play services.
namespace Com.Google.Android.Gms.Common.Api
{
	public class GoogleApiClient { }
	public class Status { }
	public class PendingResult<R> { }
}

namespace Com.Google.Android.Gms.Games.Stats
{
	public class Stats_LoadPlayerStatsResultObject { }
}
