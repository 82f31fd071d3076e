/*
 * Entry point for the suite. It builds every module's Configgy settings, applies all Harmony hooks
 * in the assembly under one ID, then adds the five module behaviours to its own GameObject so they
 * share its lifetime.
 */
using BepInEx;
using Configgy;
using HarmonyLib;

namespace TelleZa
{
    [BepInPlugin("com.caltario.modsuite", "TelleZa", "1.0.0")]
    [BepInDependency("com.eternalUnion.pluginConfigurator", BepInDependency.DependencyFlags.SoftDependency)]
    public class TelleZaPlugin : BaseUnityPlugin
    {
        private ConfigBuilder config;
        private Harmony harmony;

        private void Awake()
        {
            // 1. Initialize ConfigBuilder first (required for Configgy to build ALL module configs)
            config = new ConfigBuilder("com.caltario.modsuite", "TelleZa");
            config.BuildAll();

            // 2. Initialize Harmony ONCE
            harmony = new Harmony("com.caltario.modsuite");
            // PatchAll scans this assembly for [HarmonyPatch] classes, so AmmoPatches,
            // RespawnPatch and CoinStartPatch are all applied here, and both NewMovement.Respawn
            // postfixes run.
            harmony.PatchAll();

            // 3. Attach all standalone modules as components of the main plugin object
            gameObject.AddComponent(typeof(UKammomod.Plugin));
            gameObject.AddComponent(typeof(VariantSwap.VariantSwap));
            gameObject.AddComponent(typeof(DualWieldPicker.Plugin));
            gameObject.AddComponent(typeof(CustomCrosshair.Plugin));
            gameObject.AddComponent(typeof(CrosshairRadar.Plugin));

            Logger.LogInfo("TelleZa loaded all 5 modules successfully!");
        }

        private void OnDestroy()
        {
            // Removes only the patches made under this Harmony ID.
            harmony?.UnpatchAll(harmony.Id);
        }
    }
}
