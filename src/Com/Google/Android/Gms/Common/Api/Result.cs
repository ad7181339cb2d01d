namespace Com.Google.Android.Gms.Common.Api {
/// <summary>
/// Base of every Play Games result. The status tells whether the rest holds data.
/// </summary>
public interface Result  /* scoped from com.google.android.gms.common.api.Result */ {

    global::Com.Google.Android.Gms.Common.Api.Status getStatus();
} // class Result
} // namespace Com.Google.Android.Gms.Common.Api
