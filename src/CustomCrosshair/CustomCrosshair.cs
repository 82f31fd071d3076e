/*
 * Stamps each coin with the time it came into existence so its age can be read later.
 * CoinStartPatch adds a CoinAgeTracker when Coin.Start runs, or reuses one already present, and
 * resets it. The tracker also restarts its timer whenever it is re-enabled and marks itself
 * uninitialized while disabled.
 */
using UnityEngine;
using HarmonyLib;
using BepInEx;
using Configgy;

namespace CustomCrosshair
{
    public class CoinAgeTracker : MonoBehaviour
    {
        /// <summary>
        /// Time.time at the last reset; a coin's age is the current Time.time minus this value.
        /// </summary>
        public float spawnTime = 0f;
        public bool initialized = false;

        public void ResetTimer()
        {
            spawnTime = Time.time;
            initialized = true;
        }

        private void Awake()
        {
            ResetTimer();
        }

        private void OnEnable()
        {
            ResetTimer();
        }

        private void OnDisable()
        {
            initialized = false;
        }
    }

    [HarmonyPatch(typeof(Coin), "Start")]
    public static class CoinStartPatch
    {
        [HarmonyPostfix]
        public static void Postfix(Coin __instance)
        {
            if (__instance == null) return;
            CoinAgeTracker tracker = __instance.GetComponent<CoinAgeTracker>();
            if (tracker == null)
            {
                tracker = __instance.gameObject.AddComponent<CoinAgeTracker>();
            }
            // Reset even when the tracker was just added, so a reused tracker starts counting from
            // this Start.
            tracker.ResetTimer();
        }
    }
}
