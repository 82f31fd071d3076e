/*
 * Drives limited ammunition across five weapon slots. Harmony prefixes on each weapon's fire
 * method charge ammo through Plugin.TryConsumeAmmo and cancel the shot when it returns false.
 * Postfixes on parries, parry-style points, respawn and each new endless-grid wave call
 * Plugin.RefillAllAmmo. When an enemy that was still alive dies, a weighted roll picks an enabled
 * slot and Plugin.SpawnAmmoBox drops an AmmoBoxPickup there. The pickup bobs, faces the camera, is
 * pulled toward a nearby player whose slot has room, and passes its Amount to Plugin.AddAmmo on
 * contact. All ammo counts live in the static Plugin class, indexed by slot.
 */
using UnityEngine;
using Configgy;

namespace UKammomod
{
    /// <summary>
    /// Slot and Amount are read only in Update, so they may be set any time after the component is
    /// added. Slot must be a valid index into Plugin.CurrentAmmo and Plugin.MaxAmmo.
    /// </summary>
    public class AmmoBoxPickup : MonoBehaviour
    {
        public int Slot;
        public int Amount;
        
        /// <summary>
        /// Seconds before an uncollected box destroys itself; it counts down every frame, even
        /// while the box is being pulled.
        /// </summary>
        private float lifeTime = 25f; 
        /// <summary>
        /// Latches true the first time the pull starts and is never cleared, so a pulled box stops
        /// bobbing and stays wherever the pull left it.
        /// </summary>
        private bool magnetized = false;
        private Vector3 anchorPos;
        private float bobOffset;

        private void Awake()
        {
            // A random phase of about one full sine period, so boxes dropped together don't bob in
            // step.
            bobOffset = Random.Range(0f, 6.28f);
            // The bob centres on wherever the box sits when Awake runs, which is the moment the
            // component is added.
            anchorPos = transform.position;
        }

        private void Update()
        {
            lifeTime -= Time.deltaTime;
            if (lifeTime <= 0f)
            {
                Destroy(gameObject);
                return;
            }

            if (Camera.main != null)
            {
                // LookAt aims the forward axis at the camera; the 180 degree turn makes the
                // opposite face point at the viewer instead.
                transform.LookAt(Camera.main.transform);
                transform.Rotate(0f, 180f, 0f);
            }

            if (MonoSingleton<NewMovement>.Instance != null)
            {
                // 0.9 units above the player's origin; both the pull distance and the pickup
                // distance are measured to this point.
                Vector3 playerCenter = MonoSingleton<NewMovement>.Instance.transform.position + Vector3.up * 0.9f;
                float dist = Vector3.Distance(transform.position, playerCenter);

                // Pull only within 2.5 units and only while the slot has room. At 12 units per
                // second, a box at the edge covers the 1.25 units to the pickup radius in about a
                // tenth of a second.
                if (dist <= 2.5f && Plugin.CurrentAmmo[Slot] < Plugin.MaxAmmo[Slot])
                {
                    magnetized = true;
                    transform.position = Vector3.MoveTowards(transform.position, playerCenter, 12f * Time.deltaTime);
                }
                else if (!magnetized)
                {
                    // The height offset swings between -0.18 and +0.18 units at about 0.56 cycles
                    // per second (3.5 / 2π).
                    float bob = Mathf.Sin(Time.time * 3.5f + bobOffset) * 0.18f;
                    transform.position = anchorPos + Vector3.up * bob;
                }

                // Uses the distance measured before this frame's move. A full slot leaves the box
                // in place until it expires.
                if (dist <= 1.25f && Plugin.CurrentAmmo[Slot] < Plugin.MaxAmmo[Slot])
                {
                    Plugin.AddAmmo(Slot, Amount);
                    Destroy(gameObject);
                }
            }
        }
    }

    /// <summary>
    /// Applied by the suite's Harmony.PatchAll. A prefix that returns false stops the game's
    /// original method, which is how an empty slot blocks a shot.
    /// </summary>
    [HarmonyLib.HarmonyPatch]
    public static class AmmoPatches
    {
        public const int NailgunAltFireCost = 20;
        
        private static readonly System.Collections.Generic.Dictionary<int, float> LastDropTimes = 
            new System.Collections.Generic.Dictionary<int, float>();
        /// <summary>
        /// While Time.time is below this value, primary nailgun fire skips ammo entirely and is
        /// allowed or blocked only by AltFireAllowed.
        /// </summary>
        public static float AltFireFreeUntil = 0f;
        public static bool AltFireAllowed = true;

        /// <summary>
        /// Slot indices are revolver 0, shotgun 1, nailgun 2, railcannon 3 and rocket launcher 4;
        /// each of these shots costs one unit.
        /// </summary>
        [HarmonyLib.HarmonyPatch(typeof(Revolver), "Shoot")]
        [HarmonyLib.HarmonyPrefix]
        public static bool RevolverShootPrefix() => Plugin.TryConsumeAmmo(0, 1);

        [HarmonyLib.HarmonyPatch(typeof(Shotgun), "Shoot")]
        [HarmonyLib.HarmonyPrefix]
        public static bool ShotgunShootPrefix() => Plugin.TryConsumeAmmo(1, 1);

        [HarmonyLib.HarmonyPatch(typeof(Nailgun), "Shoot")]
        [HarmonyLib.HarmonyPrefix]
        public static bool NailgunShootPrefix(Nailgun __instance)
        {
            // With no instance, the shot goes through uncharged.
            if (__instance == null) return true;
            if (!__instance.altVersion)
            {
                if (Time.time < AltFireFreeUntil) return AltFireAllowed;
                // Shots from the non-alt nailgun are not charged unless the primary fire button is
                // held.
                if (!MonoSingleton<InputManager>.Instance.InputSource.Fire1.IsPressed) return true;
            }
            // The alt version costs 5 units per shot and the other version 1, both taken from slot
            // 2.
            int cost = __instance.altVersion ? 5 : 1;
            return Plugin.TryConsumeAmmo(2, cost);
        }

        [HarmonyLib.HarmonyPatch(typeof(Nailgun), "SuperSaw")]
        [HarmonyLib.HarmonyPrefix]
        public static bool NailgunSuperSawPrefix(Nailgun __instance)
        {
            if (__instance == null) return true;
            // Only the alt version's SuperSaw is charged, at 10 units; the other version's runs
            // free.
            if (__instance.altVersion) return Plugin.TryConsumeAmmo(2, 10);
            return true;
        }

        [HarmonyLib.HarmonyPatch(typeof(Railcannon), "Shoot")]
        [HarmonyLib.HarmonyPrefix]
        public static bool RailcannonShootPrefix() => Plugin.TryConsumeAmmo(3, 1);

        [HarmonyLib.HarmonyPatch(typeof(RocketLauncher), "Shoot")]
        [HarmonyLib.HarmonyPrefix]
        public static bool RocketShootPrefix() => Plugin.TryConsumeAmmo(4, 1);

        [HarmonyLib.HarmonyPatch(typeof(Punch), "Parry")]
        [HarmonyLib.HarmonyPostfix]
        public static void ParryPostfix()
        {
            // A null ModEnabled counts as enabled; only an explicit false turns the refill off.
            if (Plugin.ModEnabled != null && !Plugin.ModEnabled.Value) return;
            if (Plugin.RefillOnParry != null && Plugin.RefillOnParry.Value) Plugin.RefillAllAmmo();
        }

        [HarmonyLib.HarmonyPatch(typeof(Punch), "ParryProjectile")]
        [HarmonyLib.HarmonyPostfix]
        public static void ParryProjectilePostfix()
        {
            if (Plugin.ModEnabled != null && !Plugin.ModEnabled.Value) return;
            if (Plugin.RefillOnParry != null && Plugin.RefillOnParry.Value) Plugin.RefillAllAmmo();
        }

        [HarmonyLib.HarmonyPatch(typeof(StyleHUD), "AddPoints")]
        [HarmonyLib.HarmonyPostfix]
        public static void StyleAddPointsPostfix(string pointID)
        {
            if (Plugin.ModEnabled != null && !Plugin.ModEnabled.Value) return;
            if (Plugin.RefillOnParry == null || !Plugin.RefillOnParry.Value) return;
            if (string.IsNullOrEmpty(pointID)) return;
            // Any style point id containing "parry" or "projectileboost", compared
            // case-insensitively, also triggers a full refill.
            if (pointID.IndexOf("parry", System.StringComparison.OrdinalIgnoreCase) >= 0 || 
                pointID.IndexOf("projectileboost", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                Plugin.RefillAllAmmo();
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(EnemyIdentifier), "Death", new System.Type[] { typeof(bool) })]
        [HarmonyLib.HarmonyPrefix]
        public static void EnemyDeathPrefix(EnemyIdentifier __instance, out bool __state)
        {
            // Records whether the enemy was still alive before Death ran. Harmony passes this
            // __state to the postfix, so an enemy already marked dead drops nothing if Death runs
            // again.
            __state = __instance != null && !__instance.dead;
        }

        [HarmonyLib.HarmonyPatch(typeof(EnemyIdentifier), "Death", new System.Type[] { typeof(bool) })]
        [HarmonyLib.HarmonyPostfix]
        public static void EnemyDeathPostfix(EnemyIdentifier __instance, bool __state)
        {
            if (!__state || __instance == null) return;
            if (Plugin.ModEnabled != null && !Plugin.ModEnabled.Value) return;
            if (Plugin.DropAmmoBoxes == null || !Plugin.DropAmmoBoxes.Value) return;

            // Random.value lies in 0..1, so a chance of 0.3 drops on about 30% of kills, and a
            // chance of 1 or more always drops.
            float dropChance = Plugin.GetEnemyDropChance(__instance);
            if (Random.value > dropChance) return;

            // Sums the weights of enabled slots; if no slot is enabled or every weight is zero,
            // nothing drops.
            float totalWeight = 0f;
            for (int i = 0; i < 5; i++)
            {
                if (Plugin.IsWeaponAmmoEnabled(i)) totalWeight += Plugin.WeaponDropWeights[i];
            }
            if (totalWeight <= 0f) return;

            float r = Random.Range(0f, totalWeight);
            float runningWeight = 0f;
            int selectedSlot = -1;

            // Walks the same enabled slots, adding weights until the running total reaches r. For
            // example, with only slots 0 and 1 enabled at weights 1 and 3, the total is 4; r = 2.5
            // passes slot 0 (running total 1) and stops at slot 1 (running total 4).
            for (int i = 0; i < 5; i++)
            {
                if (!Plugin.IsWeaponAmmoEnabled(i)) continue;
                runningWeight += Plugin.WeaponDropWeights[i];
                if (r <= runningWeight)
                {
                    selectedSlot = i;
                    break;
                }
            }

            if (selectedSlot >= 0)
            {
                Plugin.SpawnAmmoBox(__instance.transform.position, selectedSlot);
            }
        }

        /// <summary>
        /// Refills on every respawn; no config toggle is checked here.
        /// </summary>
        [HarmonyLib.HarmonyPatch(typeof(NewMovement), "Respawn")]
        [HarmonyLib.HarmonyPostfix]
        public static void RespawnPostfix() => Plugin.RefillAllAmmo();

        [HarmonyLib.HarmonyPatch(typeof(EndlessGrid), "NextWave")]
        [HarmonyLib.HarmonyPostfix]
        public static void CyberGrindNextWavePostfix()
        {
            // A null RefillOnWaveClear means no refill, unlike ModEnabled, where null counts as
            // on.
            if (Plugin.RefillOnWaveClear != null && Plugin.RefillOnWaveClear.Value)
                Plugin.RefillAllAmmo();
        }
    }
}
