// Stand-in for Fabric Crashlytics: a reported exception is logged instead of sent.
using UnityEngine;

namespace Fabric.Crashlytics
{
    public static class Crashlytics
    {
        public static void RecordCustomException(string name, string reason, string stackTrace)
        {
            Debug.Log("[Crashlytics] " + name + ": " + reason + " (" + stackTrace + ")");
        }
    }
}
