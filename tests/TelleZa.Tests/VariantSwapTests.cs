/*
 * Drives the VariantSwap module through the T key and checks the result in the weapon slots, the
 * per-weapon preference keys and the on-screen key icon. Swap presses T and advances 0.05 seconds
 * of game time, which every test treats as enough for one swap to finish. The asserts fix the
 * rules: the preference for a weapon and variation holds 2 on its alternate and 1 on the normal
 * one, a failed lookup or a second press mid-swap must not disturb later swaps, and the icon
 * follows the HUD settings and hides when the mod is off or outside gameplay.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using VariantSwap;
using Xunit;

namespace TelleZa.Tests
{
    public class VariantSwapTests : SuiteTest
    {
        const string General = "VariantSwap - General", Hud = "VariantSwap - HUD";

        static void Swap()
        {
            Input.Press(KeyCode.T);
            Engine.Run(0.05f);
        }

        [Fact]
        public void J8_TSwapsTheRevolverForItsOtherVariantAndBack()
        {
            // The alternate revolver entry starts unset and is set after the first swap.
            Assert.Null(Level.Setter.revolverAlternate[1].Asset);
            Swap();
            GameObject alternate = Level.Guns.slots[0][0];
            Revolver revolver = alternate.GetComponent<Revolver>();
            Assert.True(revolver.altVersion);
            Assert.Equal(1, revolver.gunVariation);
            // Unity's overloaded == makes a destroyed object compare equal to null, so this shows
            // the old revolver was destroyed, not just replaced in the slot.
            Assert.True(Level.Revolver == null);
            Assert.Equal(2, Level.Prefs.GetInt("rev1"));
            Assert.Same(alternate, Level.Guns.currentWeapon);
            Assert.True(alternate.activeSelf);
            Assert.Same(Level.Guns.transform, alternate.transform.parent);
            // Comparing the string forms avoids failing on tiny float differences in the placed
            // position.
            Assert.Equal(new Vector3(0.3f, -0.4f, 0.6f).ToString(), alternate.transform.localPosition.ToString());
            Assert.NotNull(Level.Setter.revolverAlternate[1].Asset);

            Swap();
            Assert.False(Level.Guns.currentWeapon.GetComponent<Revolver>().altVersion);
            Assert.Same(Level.Guns.currentWeapon, Level.Guns.slots[0][0]);
            Assert.Equal(1, Level.Prefs.GetInt("rev1"));
        }

        [Fact]
        public void J8_TheShotgunBecomesTheHammerAndTheNailgunItsAlternate()
        {
            Level.Guns.ForceWeapon(Level.Shotgun);
            Swap();
            // The shotgun's alternate is the hammer with variation 0, stored under "sho0";
            // swapping back must restore a Shotgun component and the value 1.
            Assert.Equal(0, Level.Guns.slots[1][0].GetComponent<ShotgunHammer>().variation);
            Assert.Equal(2, Level.Prefs.GetInt("sho0"));
            Swap();
            Assert.NotNull(Level.Guns.slots[1][0].GetComponent<Shotgun>());
            Assert.Equal(1, Level.Prefs.GetInt("sho0"));

            Level.Guns.ForceWeapon(Level.Nailgun);
            Swap();
            // The nailgun's alternate keeps variation 2, so its state goes to "nai2" rather than a
            // key for another variation.
            Nailgun nailgun = Level.Guns.slots[2][0].GetComponent<Nailgun>();
            Assert.True(nailgun.altVersion);
            Assert.Equal(2, nailgun.variation);
            Assert.Equal(2, Level.Prefs.GetInt("nai2"));
        }

        [Fact]
        public void J8_AWeaponWithNoMatchStaysAndALaterSwapStillWorks()
        {
            Revolver revolver = Level.Revolver.GetComponent<Revolver>();
            // Variation 7 has no prefab: the slot must keep the same object and a warning naming
            // rev7 must be logged; resetting to 1 then swapping proves the failed attempt left
            // nothing blocking.
            revolver.gunVariation = 7;
            Swap();
            Assert.Same(Level.Revolver, Level.Guns.slots[0][0]);
            Assert.Contains("[Warning] [VariantSwap] Could not find GunSetter prefab for rev7 (target=2).", UnityEngine.Debug.History);
            revolver.gunVariation = 1;
            Swap();
            Assert.True(Level.Guns.slots[0][0].GetComponent<Revolver>().altVersion);
        }

        [Fact]
        public void J8_APressDuringASwapStartsNoSecondOne()
        {
            Input.Press(KeyCode.T);
            Engine.Frame();
            // This second press lands one frame into the first swap; a single "Swapping" log and
            // "rev1" at 2, not toggled back to 1, show it was ignored.
            Input.Press(KeyCode.T);
            Engine.Run(0.1f);
            Assert.Equal(2, Level.Prefs.GetInt("rev1"));
            Assert.Single(UnityEngine.Debug.History, l => l.StartsWith("[VariantSwap] Swapping"));
        }

        [Fact]
        public void J8_TDoesNothingWithTheModOffOrOutsideGameplay()
        {
            // Each guard is tested alone: the mod is re-enabled before pausing and unpaused before
            // clearing the weapon, then the main menu scene is built; no swap may be logged in any
            // of the four.
            Set(General, "Enable VariantSwap", false);
            Swap();
            Set(General, "Enable VariantSwap", true);
            Level.Options.Pause();
            Swap();
            Level.Options.UnPause();
            Level.Guns.currentWeapon = null;
            Swap();
            Assert.Same(Level.Revolver, Level.Guns.slots[0][0]);
            LevelBuilder.Build("Main Menu");
            Swap();
            Assert.DoesNotContain(UnityEngine.Debug.History, l => l.StartsWith("[VariantSwap] Swapping"));
        }

        [Fact]
        public void J9_TheKeyIconSitsOnTheWeaponHudsCanvas()
        {
            Canvas weaponCanvas = new GameObject("WeaponCanvas").AddComponent<Canvas>();
            // Moving WeaponHUD under a fresh canvas checks that the icon follows it to whatever
            // canvas holds it, anchored bottom-right at (-24, 165).
            Find<WeaponHUD>("WeaponHUD").transform.SetParent(weaponCanvas.transform, false);
            Engine.Frame();
            RectTransform icon = Find<RectTransform>("VariantSwapHUD");
            Assert.Same(weaponCanvas.transform, icon.parent);
            Assert.Equal((new Vector2(1f, 0f), new Vector2(1f, 0f)), (icon.anchorMin, icon.pivot));
            Assert.Contains("pos=(-24, 165) size=(54, 54)", Shown("VariantSwapHUD"));

            // Holding T shows the pressed sprite; after release and 0.1 seconds the normal one
            // returns.
            Input.Hold(KeyCode.T);
            Engine.Frame();
            Texture2D pressed = icon.GetComponent<Image>().sprite.texture;
            Input.Release(KeyCode.T);
            Engine.Run(0.1f);
            Texture2D normal = icon.GetComponent<Image>().sprite.texture;
            // (31, 31) lies in the fill and (31, 45) on the arrow's ring.
            Assert.Equal(new Color32(255, 255, 255, 255), pressed.GetPixels32()[31 * 64 + 31]);
            Assert.Equal(0, pressed.GetPixels32()[45 * 64 + 31].a);
            Assert.Equal(184, normal.GetPixels32()[31 * 64 + 31].a);
            Assert.Equal(new Color32(255, 255, 255, 255), normal.GetPixels32()[45 * 64 + 31]);
        }

        [Fact]
        public void J9_CornerSizeAndOpacityFollowTheSettings()
        {
            Engine.Frame();
            RectTransform icon = Find<RectTransform>("VariantSwapHUD");
            (HudAnchorCorner, Vector2)[] corners = {
                (HudAnchorCorner.BottomLeft, new Vector2(0f, 0f)), (HudAnchorCorner.TopRight, new Vector2(1f, 1f)),
                (HudAnchorCorner.TopLeft, new Vector2(0f, 1f)), (HudAnchorCorner.Center, new Vector2(0.5f, 0.5f)) };
            foreach ((HudAnchorCorner corner, Vector2 point) in corners)
            {
                Set(Hud, "Anchor Position", corner);
                Engine.Frame();
                // Each corner must set anchorMin, anchorMax and pivot to the same point.
                Assert.Equal((point, point, point), (icon.anchorMin, icon.anchorMax, icon.pivot));
            }
            Set(Hud, "Size", 3f);
            Set(Hud, "Background Opacity (0 to 1)", 0.4f);
            Engine.Frame();
            Assert.Contains("size=(8, 8)", Shown("VariantSwapHUD"));
            // Opacity 0.4 gives a fill alpha of 0.4 * 255 = 102.
            Assert.Equal(102, icon.GetComponent<Image>().sprite.texture.GetPixels32()[31 * 64 + 31].a);
        }

        [Fact]
        public void J9_TheIconGoesToTheFirstOverlayCanvasWithoutWeaponHud()
        {
            Object.Destroy(Find<WeaponHUD>("WeaponHUD").gameObject);
            // One frame lets the destroy take effect; the next is the first without WeaponHUD,
            // after which the icon must sit on Level.Hud.
            Engine.Frame();
            Engine.Frame();
            Assert.Same(Level.Hud.transform, Find<RectTransform>("VariantSwapHUD").parent);
        }

        [Fact]
        public void J9_TheIconHidesWhenTurnedOffOrOutsideGameplay()
        {
            // The first frame creates the icon; each hide condition is then checked alone after a
            // frame, and Shown returns null when the icon is not listed.
            Engine.Frame();
            Set(Hud, "Show Keybind HUD", false);
            Engine.Frame();
            Assert.Null(Shown("VariantSwapHUD"));
            Set(Hud, "Show Keybind HUD", true);
            Set(General, "Enable VariantSwap", false);
            Engine.Frame();
            Assert.Null(Shown("VariantSwapHUD"));
            Set(General, "Enable VariantSwap", true);
            Level.Options.Pause();
            Engine.Frame();
            Assert.Null(Shown("VariantSwapHUD"));
        }
    }
}
