/*
 * Checks the suite as a whole once the base class has loaded it. Loading must log success for five
 * modules and attach each module's component plus the plugin's own to the manager object. The
 * suite's Harmony patches must leave a patched game method running once per call, and destroying
 * the manager must strip only patches owned by the suite id. Every static field marked Configgable
 * must be the very element the registry returns, and a changed value must show on screen after the
 * next frame.
 */
using System;
using System.Linq;
using System.Reflection;
using Configgy;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace TelleZa.Tests
{
    public class SuiteTests : SuiteTest
    {
        const string SuiteId = "com.caltario.modsuite";

        [Fact]
        public void J1_LoadingThroughTheLoaderPatchesAndAttachesAllFiveModules()
        {
            Assert.Contains("[Info   :   TelleZa] TelleZa loaded all 5 modules successfully!", UnityEngine.Debug.History);
            Type[] modules = { typeof(UKammomod.Plugin), typeof(VariantSwap.VariantSwap), typeof(DualWieldPicker.Plugin), typeof(CustomCrosshair.Plugin), typeof(CrosshairRadar.Plugin) };
            foreach (Type module in modules) Assert.NotNull(Manager.GetComponent(module));
            Assert.NotNull(Manager.GetComponent(typeof(TelleZaPlugin)));

            Patches respawn = Harmony.GetPatchInfo(AccessTools.Method(typeof(NewMovement), "Respawn"));
            // Two of the suite's postfixes share NewMovement.Respawn, yet one Respawn call must
            // still trace the game method exactly once.
            Assert.Equal(2, respawn.Postfixes.Count(p => p.owner == SuiteId));
            Level.Player.Respawn();
            Assert.Equal(1, Calls("NewMovement.Respawn"));
        }

        [Fact]
        public void J1_DestroyingThePluginRemovesOnlyItsOwnPatches()
        {
            MethodInfo parry = AccessTools.Method(typeof(Punch), "Parry");
            Harmony other = new Harmony("tests.other");
            // A second Harmony id patches Punch.Parry so the test can show removal is scoped by
            // owner; the finally unpatches it so later tests start without it.
            other.Patch(parry, postfix: new HarmonyMethod(typeof(SuiteTests), nameof(OtherPostfix)));
            try
            {
                UnityEngine.Object.Destroy(Manager);
                // The destroy takes effect only when a frame runs, so the patch checks come after
                // Engine.Frame.
                Engine.Frame();
                Assert.DoesNotContain(SuiteId, Harmony.GetAllPatchedMethods().SelectMany(m => Harmony.GetPatchInfo(m).Owners));
                Assert.Equal(new[] { "tests.other" }, Harmony.GetPatchInfo(parry).Owners);
            }
            finally
            {
                other.UnpatchAll("tests.other");
            }
        }

        static void OtherPostfix() { }

        [Fact]
        public void J18_EverySettingStandsInTheRegistryAndASetValueIsReadNextFrame()
        {
            foreach (Type type in typeof(TelleZaPlugin).Assembly.GetTypes())
            {
                foreach (FieldInfo field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    ConfiggableAttribute attr = field.GetCustomAttribute<ConfiggableAttribute>();
                    // Assert.Same demands the identical element object, looked up by the
                    // attribute's Path and DisplayName, not an equal copy.
                    if (attr != null) Assert.Same(field.GetValue(null), Config[attr.Path, attr.DisplayName]);
                }
            }
            // Sections read like "Crosshair - Appearance"; Split(' ')[0] keeps the first word, so
            // exactly these five sorted names mean no setting lies outside the five modules.
            Assert.Equal(new[] { "Ammo", "Crosshair", "DualWield", "Radar", "VariantSwap" },
                Config.Elements.Select(e => e.Section.Split(' ')[0]).Distinct().OrderBy(s => s));

            // The first frame shows the default 28-pixel crosshair; after Set, one more frame must
            // show 64, so the value is read each frame.
            Engine.Frame();
            Assert.Contains("size=(28, 28)", Shown("CrosshairImage"));
            Set("Crosshair - Appearance", "Size (Pixels)", 64f);
            Engine.Frame();
            Assert.Contains("size=(64, 64)", Shown("CrosshairImage"));
        }
    }
}
