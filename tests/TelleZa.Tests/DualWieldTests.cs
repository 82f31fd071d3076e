/*
 * Drives the dual-wield picker as a player would: Key presses a key and runs a frame, and Click
 * invokes a named button's onClick. Apply opens the window with F6, picks a preset, applies it and
 * waits 0.1 s. Results are read from the DualWield components under the gun holder, the meter's
 * juice, the pause flag and the screen listing.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TelleZa.Tests
{
    public class DualWieldTests : SuiteTest
    {
        const string General = "DualWield - General";

        /// <summary>
        /// Includes inactive children, so a hidden arm still counts.
        /// </summary>
        DualWield[] Arms() => Level.Guns.GetComponentsInChildren(typeof(DualWield), true).Cast<DualWield>().ToArray();
        static void Click(string button) => Find<Button>(button).onClick.Invoke();

        static void Key(KeyCode key)
        {
            Input.Press(key);
            Engine.Frame();
        }

        void Apply(int presetCount)
        {
            Key(KeyCode.F6);
            Click("Preset_" + presetCount);
            Click("ApplyBtn");
            Engine.Run(0.1f);
        }

        [Fact]
        public void J10_F6OpensThePickerAndTheButtonsSetTheCount()
        {
            // Opening pauses the game and frees the cursor. Two Minus clicks end at 0 and stop
            // there, and twenty Plus clicks from 2 stop at 16. A preset sets the count directly,
            // and F6 again or Escape closes and unpauses.
            Key(KeyCode.F6);
            Assert.True(Level.Options.paused);
            Assert.Equal((CursorLockMode.None, true), (Cursor.lockState, Cursor.visible));
            string screen = Engine.ScreenListing();
            foreach (string shown in new[] { "DUAL WIELD PICKER", "APPLY & CLOSE", "CLEAR ALL", "6 (CHAOS)", "1 EXTRA ARM" })
                Assert.Contains($"text=\"{shown}\"", screen);

            Click("MinusBtn");
            Click("MinusBtn");
            Assert.Contains("text=\"0 (NONE)\"", Shown("CountText"));
            Click("PlusBtn");
            Click("PlusBtn");
            Assert.Contains("text=\"2 EXTRA ARMS\"", Shown("CountText"));
            for (int i = 0; i < 20; i++) Click("PlusBtn");
            Assert.Contains("text=\"16 EXTRA ARMS\"", Shown("CountText"));
            Click("Preset_4");
            Assert.Contains("text=\"4 EXTRA ARMS\"", Shown("CountText"));

            Key(KeyCode.F6);
            Assert.Null(Shown("Window"));
            Assert.False(Level.Options.paused);
            Key(KeyCode.F6);
            Key(KeyCode.Escape);
            Assert.Null(Shown("Window"));
            Assert.False(Level.Options.paused);
        }

        [Fact]
        public void J10_ThePickerKeepsAnEarlierPauseAndOpensOnlyInGameplay()
        {
            // Opening and closing the picker over an existing pause leaves the game paused.
            // Disabling the picker while it is open closes it and unpauses. Without the gun
            // holder, or in the Main Menu, F6 opens nothing.
            Level.Options.Pause();
            Key(KeyCode.F6);
            Key(KeyCode.F6);
            Assert.True(Level.Options.paused);
            Level.Options.UnPause();

            Key(KeyCode.F6);
            Set(General, "Enable Dual Wield Picker", false);
            Engine.Frame();
            Assert.Null(Shown("Window"));
            Assert.False(Level.Options.paused);
            Set(General, "Enable Dual Wield Picker", true);

            Object.Destroy(Level.Guns.gameObject);
            Engine.Frame();
            Key(KeyCode.F6);
            Assert.Null(Shown("Window"));
            LevelBuilder.Build("Main Menu");
            Key(KeyCode.F6);
            Assert.Null(Shown("Window"));
        }

        [Fact]
        public void J11_ApplyAddsStaggeredArmsAndFillsTheMeter()
        {
            // Arms get delays 0.05 s apart, starting at 0.05, and the juice is set to 30. The
            // status counts the player's own weapon too, 3 + 1 = 4. A second Apply replaces the
            // arms rather than adding to them, leaving 2.
            Apply(3);
            Assert.Equal(new[] { 0.05f, 0.10f, 0.15f }, Arms().Select(a => a.delay));
            Assert.Equal(30f, Level.Meter.juice);
            Assert.Null(Shown("Window"));
            Key(KeyCode.F6);
            Assert.Contains("text=\"ACTIVE EXTRA ARMS: 3  |  TOTAL WEAPONS: 4\"", Shown("StatusText"));
            Key(KeyCode.F6);

            Apply(2);
            Assert.Equal(2, Arms().Length);
        }

        [Fact]
        public void J11_ClearAllAndF7RemoveTheArms()
        {
            // Clear All and the F7 key each remove every arm and empty the meter.
            Apply(3);
            Key(KeyCode.F6);
            Click("ClearBtn");
            Engine.Frame();
            Assert.Empty(Arms());
            Assert.Equal(0f, Level.Meter.juice);
            Key(KeyCode.F6);

            Apply(2);
            Key(KeyCode.F7);
            Assert.Empty(Arms());
            Assert.Equal(0f, Level.Meter.juice);
        }

        [Fact]
        public void J12_TheMeterIsToppedUpWhileArmsExist()
        {
            // Each frame with arms and infinite duration lifts juice back to 30. With the timer
            // on, or with no arms, juice is left as set.
            Apply(1);
            Level.Meter.juice = 28.5f;
            Engine.Frame();
            Assert.Equal(30f, Level.Meter.juice);

            Set(General, "Infinite Duration (No Timer)", false);
            Level.Meter.juice = 20f;
            Engine.Frame();
            Assert.Equal(20f, Level.Meter.juice);
            Set(General, "Infinite Duration (No Timer)", true);

            Object.Destroy(Arms()[0].gameObject);
            Engine.Frame();
            Level.Meter.juice = 20f;
            Engine.Frame();
            Assert.Equal(20f, Level.Meter.juice);
        }

        [Fact]
        public void J13_ARespawnRestoresLostArms()
        {
            // Lost arms come back after a delay: none 0.1 s after the respawn, all three by 0.2 s.
            Apply(3);
            foreach (DualWield arm in Arms()) Object.Destroy(arm.gameObject);
            Engine.Frame();
            Level.Player.Respawn();
            Engine.Run(0.1f);
            Assert.Empty(Arms());
            Engine.Run(0.1f);
            Assert.Equal(3, Arms().Length);
        }

        [Fact]
        public void J13_RespawnLeavesPresentArmsAndHonoursTheSetting()
        {
            // Arms still present are kept as the same objects after a respawn. With auto-restore
            // off, destroyed arms stay gone.
            Apply(2);
            DualWield[] before = Arms();
            Level.Player.Respawn();
            Engine.Run(0.3f);
            Assert.Equal(before, Arms());

            Set(General, "Auto-Restore On Respawn / Checkpoint", false);
            foreach (DualWield arm in Arms()) Object.Destroy(arm.gameObject);
            Engine.Frame();
            Level.Player.Respawn();
            Engine.Run(0.3f);
            Assert.Empty(Arms());
        }
    }
}
