/*
 * Callback receiving a value constrained to Result through onResult.
 */
namespace Com.Google.Android.Gms.Common.Api {
public interface ResultCallback<R> where R : global::Com.Google.Android.Gms.Common.Api.Result {

    void onResult(R arg_Result_1);
} // class ResultCallback
} // namespace Com.Google.Android.Gms.Common.Api
