// Stand-in for the Unity engine: UnityEngine.Analytics. Nothing is sent; each event is logged as one
// line "[Analytics] name {params}" through Debug.Log.
using System;
using System.Collections.Generic;
using System.Text.Json;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult
    {
        Ok, NotInitialized, AnalyticsDisabled, InvalidData
    }

    public enum AcquisitionType
    {
        Soft, Premium
    }

    public enum AdvertisingNetwork
    {
        None, AdMob
    }

    public enum StoreType
    {
        Soft, Premium
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult GameStart(IDictionary<string, object> eventData = null) => Send("game_start", eventData);

        public static AnalyticsResult GameOver(string name = null, IDictionary<string, object> eventData = null) =>
            Send("game_over", eventData, "name", name);

        public static AnalyticsResult FirstInteraction(string actionId = null, IDictionary<string, object> eventData = null) =>
            Send("first_interaction", eventData, "action_id", actionId);

        public static AnalyticsResult ScreenVisit(string screenName, IDictionary<string, object> eventData = null) =>
            Send("screen_visit", eventData, "screen_name", screenName);

        public static AnalyticsResult Custom(string customEventName, IDictionary<string, object> eventData = null) =>
            Send(customEventName, eventData);

        public static AnalyticsResult LevelStart(string name, IDictionary<string, object> eventData = null) =>
            Send("level_start", eventData, "level_name", name);

        public static AnalyticsResult LevelComplete(string name, IDictionary<string, object> eventData = null) =>
            Send("level_complete", eventData, "level_name", name);

        public static AnalyticsResult LevelFail(string name, IDictionary<string, object> eventData = null) =>
            Send("level_fail", eventData, "level_name", name);

        public static AnalyticsResult LevelQuit(string name, IDictionary<string, object> eventData = null) =>
            Send("level_quit", eventData, "level_name", name);

        public static AnalyticsResult TutorialStart(string tutorialId = null, IDictionary<string, object> eventData = null) =>
            Send("tutorial_start", eventData, "tutorial_id", tutorialId);

        public static AnalyticsResult TutorialStep(int stepIndex, string tutorialId = null, IDictionary<string, object> eventData = null) =>
            Send("tutorial_step", eventData, "step_index", stepIndex, "tutorial_id", tutorialId);

        public static AnalyticsResult TutorialComplete(string tutorialId = null, IDictionary<string, object> eventData = null) =>
            Send("tutorial_complete", eventData, "tutorial_id", tutorialId);

        public static AnalyticsResult AdOffer(bool rewarded, AdvertisingNetwork network = AdvertisingNetwork.None,
            string placementId = null, IDictionary<string, object> eventData = null) =>
            Send("ad_offer", eventData, "rewarded", rewarded, "network", network, "placement_id", placementId);

        public static AnalyticsResult AdStart(bool rewarded, AdvertisingNetwork network = AdvertisingNetwork.None,
            string placementId = null, IDictionary<string, object> eventData = null) =>
            Send("ad_start", eventData, "rewarded", rewarded, "network", network, "placement_id", placementId);

        public static AnalyticsResult AdComplete(bool rewarded, AdvertisingNetwork network = AdvertisingNetwork.None,
            string placementId = null, IDictionary<string, object> eventData = null) =>
            Send("ad_complete", eventData, "rewarded", rewarded, "network", network, "placement_id", placementId);

        public static AnalyticsResult AdSkip(bool rewarded, AdvertisingNetwork network = AdvertisingNetwork.None,
            string placementId = null, IDictionary<string, object> eventData = null) =>
            Send("ad_skip", eventData, "rewarded", rewarded, "network", network, "placement_id", placementId);

        public static AnalyticsResult StoreOpened(StoreType storeType, IDictionary<string, object> eventData = null) =>
            Send("store_opened", eventData, "type", storeType);

        public static AnalyticsResult StoreItemClick(StoreType storeType, string itemId, string itemName = null,
            IDictionary<string, object> eventData = null) =>
            Send("store_item_click", eventData, "type", storeType, "item_id", itemId, "item_name", itemName);

        public static AnalyticsResult ItemAcquired(AcquisitionType currencyType, string transactionContext, float amount,
            string itemId, string itemType = null, string level = null, string transactionId = null,
            IDictionary<string, object> eventData = null) =>
            Send("item_acquired", eventData, "currency_type", currencyType, "transaction_context", transactionContext,
                "amount", amount, "item_id", itemId, "item_type", itemType, "level", level, "transaction_id", transactionId);

        public static AnalyticsResult ItemSpent(AcquisitionType currencyType, string transactionContext, float amount,
            string itemId, string itemType = null, string level = null, string transactionId = null,
            IDictionary<string, object> eventData = null) =>
            Send("item_spent", eventData, "currency_type", currencyType, "transaction_context", transactionContext,
                "amount", amount, "item_id", itemId, "item_type", itemType, "level", level, "transaction_id", transactionId);

        /// <summary>Logs the event with its named parameters (pairs, nulls left out) and the event data.</summary>
        private static AnalyticsResult Send(string eventName, IDictionary<string, object> eventData, params object[] pairs)
        {
            var data = new Dictionary<string, object>();
            for (int i = 0; i + 1 < pairs.Length; i += 2)
            {
                var value = pairs[i + 1];
                if (value != null) data[(string)pairs[i]] = value is Enum ? value.ToString() : value;
            }

            if (eventData != null)
            {
                foreach (var pair in eventData) data[pair.Key] = pair.Value;
            }

            Debug.Log("[Analytics] " + eventName + " " + JsonSerializer.Serialize(data));
            return AnalyticsResult.Ok;
        }
    }
}
