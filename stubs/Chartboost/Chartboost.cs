// Stand-in for the Chartboost ads SDK (namespace ChartboostSDK; plain stand-in, no ad network): it never
// has a rewarded video, and caching or showing one fails on the next frame through didFailToLoadRewardedVideo.
using System;
using UnityEngine;

namespace ChartboostSDK
{
    public class CBLocation
    {
        public static readonly CBLocation Default = new CBLocation("Default");

        private readonly string name;

        private CBLocation(string name)
        {
            this.name = name;
        }

        public override string ToString()
        {
            return name;
        }
    }

    public enum CBImpressionError
    {
        NoAdFound
    }

    public class Chartboost : MonoBehaviour
    {
        // Only didFailToLoadRewardedVideo is ever raised: there is no video to cache, show or complete.
#pragma warning disable CS0067
        public static event Action<CBLocation> didCacheRewardedVideo;
        public static event Action<CBLocation> didClickRewardedVideo;
        public static event Action<CBLocation> didCloseRewardedVideo;
        public static event Action<CBLocation> didDismissRewardedVideo;
        public static event Action<CBLocation> didDisplayRewardedVideo;
        public static event Action<CBLocation, int> didCompleteRewardedVideo;
#pragma warning restore CS0067
        public static event Action<CBLocation, CBImpressionError> didFailToLoadRewardedVideo;

        public static bool hasRewardedVideo(CBLocation location)
        {
            return false;
        }

        public static void cacheRewardedVideo(CBLocation location)
        {
            FailToLoad(location);
        }

        public static void showRewardedVideo(CBLocation location)
        {
            FailToLoad(location);
        }

        /// <summary>The SDK answers after the call returns, so the failure is raised on the next frame.</summary>
        private static void FailToLoad(CBLocation location)
        {
            new GameObject("Chartboost load failure").AddComponent<LoadFailure>().location = location;
        }

        internal sealed class LoadFailure : MonoBehaviour
        {
            internal CBLocation location;

            private void Update()
            {
                Destroy(gameObject);
                if (didFailToLoadRewardedVideo != null)
                {
                    didFailToLoadRewardedVideo(location, CBImpressionError.NoAdFound);
                }
            }
        }
    }
}
