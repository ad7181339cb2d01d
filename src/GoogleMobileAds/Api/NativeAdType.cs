namespace GoogleMobileAds.Api
{
    // The type of native ad to be loaded by an AdLoader.
    public enum NativeAdType
    {
        // Native custom template ad.
        CustomTemplate,
    }
}
