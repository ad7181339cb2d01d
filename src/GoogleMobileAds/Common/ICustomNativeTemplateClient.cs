using System.Collections.Generic;

namespace GoogleMobileAds.Common
{
    /// <summary>
    /// Assets are addressed by string keys. GetAvailableAssetNames lists the keys valid for
    /// GetText, GetImageByteArray and PerformClick.
    /// </summary>
    public interface ICustomNativeTemplateClient
    {
        // Gets the template id.
        string GetTemplateId();

        // Gets the image byte array for the given key.
        byte[] GetImageByteArray(string key);

        // Gets the avaiable asset names.
        List<string> GetAvailableAssetNames();

        // Gets the string representation of the key.
        string GetText(string key);

        // Calls click of the native custom template ad.
        void PerformClick(string assetName);

        // Calls RecordImpression of the native custom template ad.
        void RecordImpression();
    }
}
