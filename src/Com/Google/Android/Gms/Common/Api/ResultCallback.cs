/*
 * Callback that receives one finished result whose type implements Result.
 */
namespace Com.Google.Android.Gms.Common.Api
{
    public interface ResultCallback<R> where R: Result
    {
        void onResult(R arg_Result_1);
    }
}
