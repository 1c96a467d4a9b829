/*
 * Stores per-build settings as a Unity ScriptableObject asset, so its public fields are serialized
 * by Unity and can be edited in the Inspector. It holds plain data and does no work of its own.
 */
using System;
using UnityEngine;

namespace LordaRel
{
    public class BuildProfile : ScriptableObject
    {
        // General
        public string bundleIdentifier;
        public string appleAppId;
        public bool onlineSettings;
        public bool brainCloud;
        public bool brainCloudInEditor;
        public bool gameAnalytics;
        public float adCooldownTime;
        public float adStartCooldownTime;
        public string storeTag;
        /// <summary>
        /// Field initializers such as this one only take effect when a new asset is created; an
        /// asset that is already saved keeps its stored value even if the default here changes.
        /// </summary>
        public bool rewardedGivesCooldown = true;
        public string fuseID;
        public string fuseRewardedZone;
        public bool superEnableRewarded = true;
        public string superAppKey;
        public string vungleAppID;
        public int vungleRewardAmount = 100;
        public string adsPriority = string.Empty;
        public string appLovinKey;
        public string pubnativeID;
        public string getMoreLink;

        // Config
        public bool enablePlayServices;
        public TargetStore target = TargetStore.AppStore;
        public bool enableFallbackController = true;
        public bool disableRewired = false;
        public bool autoPatchEventSystem = true;

        public string[] flags;

        /// <summary>
        /// Without Serializable, Unity would not save the defaultVariables array with the asset,
        /// and its entries would be lost.
        /// </summary>
        [Serializable]
        public struct DefaultLocalVariable {
            public string name;
            public string value;
        }

        public DefaultLocalVariable[] defaultVariables;

        void OnEnable() {
        }
    }
}
