/*
 * Exercises the ammo mod through the SuiteTest harness by driving weapons, parries, deaths,
 * respawns and settings on the built level. Each test then reads the plugin's static CurrentAmmo
 * slots, the harness's per-method call counts and the screen listing. The slots run 0 revolver, 1
 * shotgun, 2 nailgun, 3 railcannon and 4 rocket launcher, as the tests below bear out. HUD checks
 * always come after an Engine.Frame, so the overlay has been updated before it is read.
 */
using System.Linq;
using UKammomod;
using UnityEngine;
using Xunit;
using Ammo = UKammomod.Plugin;

namespace TelleZa.Tests
{
    public class AmmoTests : SuiteTest
    {
        /// <summary>
        /// Section names passed to Set and Press together with an entry's displayed name.
        /// </summary>
        const string General = "Ammo - General", Weapons = "Ammo - Weapons", Hud = "Ammo - HUD";

        /// <summary>
        /// Every live AmmoBoxPickup in the scene, used to tell whether a drop exists, was collected
        /// or has expired.
        /// </summary>
        static AmmoBoxPickup[] Pickups() => (AmmoBoxPickup[])Object.FindObjectsOfType(typeof(AmmoBoxPickup));

        /// <summary>
        /// Turns on the ammo toggle for one weapon and off for the other four, so only that slot is
        /// in play. A toggle that matches none of the five names turns all five off.
        /// </summary>
        static void OnlySlot(string toggle)
        {
            foreach (string name in new[] { "Revolver Ammo", "Shotgun Ammo", "Nailgun & Sawblade Ammo", "Railcannon Ammo", "Rocket Launcher Ammo" })
                Set(Weapons, name, name == toggle);
        }

        [Fact]
        public void J2_TheTwentySixthRevolverShotIsBlocked()
        {
            // Twenty-six shots from 25: the first 25 reach the original Shoot and empty slot 0.
            // The last is stopped before it runs, so the count stays 25 and the slot does not go
            // below zero.
            Revolver revolver = Level.Revolver.GetComponent<Revolver>();
            for (int i = 0; i < 26; i++) revolver.Shoot();
            Assert.Equal(25, Calls("Revolver.Shoot"));
            Assert.Equal(0, Ammo.CurrentAmmo[0]);
        }

        [Fact]
        public void J2_EachWeaponSpendsItsCost()
        {
            // One shot each from shotgun, railcannon and rocket launcher. The expected array has
            // slots 1, 3 and 4 one lower, and the revolver and nailgun slots untouched.
            Level.Shotgun.GetComponent<Shotgun>().Shoot();
            Level.Railcannon.GetComponent<Railcannon>().Shoot();
            Level.Rocket.GetComponent<RocketLauncher>().Shoot();
            Assert.Equal(new[] { 25, 74, 125, 9, 24 }, Ammo.CurrentAmmo);

            // A standard nailgun's Shoot with Fire1 up, and its SuperSaw, leave slot 2 at 125.
            // Only a Shoot with Fire1 held spends, taking it to 124, yet all three calls still
            // reach the originals.
            Nailgun standard = Level.Nailgun.GetComponent<Nailgun>();
            standard.Shoot();
            standard.SuperSaw();
            Assert.Equal(125, Ammo.CurrentAmmo[2]);
            Level.Inputs.InputSource.Fire1.IsPressed = true;
            standard.Shoot();
            Assert.Equal(124, Ammo.CurrentAmmo[2]);

            // An alternate-version nailgun spends on both calls: 124 falls to 109, 15 between its
            // Shoot and SuperSaw. The counts show every call so far ran (3 Shoot, 2 SuperSaw).
            Nailgun alternate = new GameObject("Alternate Nailgun").AddComponent<Nailgun>();
            alternate.altVersion = true;
            alternate.Shoot();
            alternate.SuperSaw();
            Assert.Equal(109, Ammo.CurrentAmmo[2]);
            Assert.Equal(3, Calls("Nailgun.Shoot"));
            Assert.Equal(2, Calls("Nailgun.SuperSaw"));

            // With 8 left the alternate SuperSaw is refused outright: the slot stays 8 and the
            // original is not entered, so its count stays 2.
            Ammo.CurrentAmmo[2] = 8;
            alternate.SuperSaw();
            Assert.Equal(8, Ammo.CurrentAmmo[2]);
            Assert.Equal(2, Calls("Nailgun.SuperSaw"));
        }

        [Fact]
        public void J2_ShotsAreFreeWithTheToggleOffUnlimitedAmmoOrTheModOff()
        {
            // Three shots, each under a different bypass: the revolver toggle off, unlimited ammo
            // on, then the whole mod off. All three run and slot 0 stays at 25.
            Revolver revolver = Level.Revolver.GetComponent<Revolver>();
            Set(Weapons, "Revolver Ammo", false);
            revolver.Shoot();
            Set(Weapons, "Revolver Ammo", true);
            Set(General, "Unlimited Ammo (All Weapons)", true);
            revolver.Shoot();
            Set(General, "Unlimited Ammo (All Weapons)", false);
            Set(General, "Enable Ammo Mod", false);
            revolver.Shoot();
            Assert.Equal(25, Ammo.CurrentAmmo[0]);
            Assert.Equal(3, Calls("Revolver.Shoot"));
        }

        [Fact]
        public void J3_AFire2PressSpendsTwentyOnceAndOpensAWindow()
        {
            // Holding Fire2 for half a second with the nailgun equipped spends 20 once (125 to
            // 105), not once per frame. A Fire1 Shoot right after costs nothing yet still runs, so
            // the press opens a free-fire window.
            Level.Guns.ForceWeapon(Level.Nailgun);
            Level.Inputs.InputSource.Fire2.IsPressed = true;
            Engine.Run(0.5f);
            Assert.Equal(105, Ammo.CurrentAmmo[2]);
            Level.Inputs.InputSource.Fire1.IsPressed = true;
            Level.Nailgun.GetComponent<Nailgun>().Shoot();
            Assert.Equal(105, Ammo.CurrentAmmo[2]);
            Assert.Equal(1, Calls("Nailgun.Shoot"));
        }

        [Fact]
        public void J3_AFailedAltFireBlocksTheNailgunForItsWindowOnly()
        {
            // With 12 in slot 2, below the 20 an alt fire takes, the press spends nothing and the
            // next Shoot is blocked. After 0.8 s the block has lapsed and Shoot runs again.
            Nailgun nailgun = Level.Nailgun.GetComponent<Nailgun>();
            Level.Guns.ForceWeapon(Level.Nailgun);
            Ammo.CurrentAmmo[2] = 12;
            Level.Inputs.InputSource.Fire2.IsPressed = true;
            Engine.Frame();
            nailgun.Shoot();
            Assert.Equal(12, Ammo.CurrentAmmo[2]);
            Assert.Equal(0, Calls("Nailgun.Shoot"));
            Engine.Run(0.8f);
            nailgun.Shoot();
            Assert.Equal(1, Calls("Nailgun.Shoot"));

            // The press counts only on the frame the button goes down.
            Level.Inputs.InputSource.Fire2.IsPressed = false;
            // Releasing for one frame lets the next Fire2 register as fresh: 50 goes to 30, one
            // spend across the whole second it is held.
            Engine.Frame();
            Ammo.CurrentAmmo[2] = 50;
            Level.Inputs.InputSource.Fire2.IsPressed = true;
            Engine.Run(1f);
            Assert.Equal(30, Ammo.CurrentAmmo[2]);

            // Another weapon in the hand leaves the nailgun alone.
            Level.Inputs.InputSource.Fire2.IsPressed = false;
            // Fire2 is released for a frame before the switch, so the press with the revolver in
            // hand is a fresh one. Slot 2 still stays at 30.
            Engine.Frame();
            Level.Guns.ForceWeapon(Level.Revolver);
            Level.Inputs.InputSource.Fire2.IsPressed = true;
            Engine.Frame();
            Assert.Equal(30, Ammo.CurrentAmmo[2]);
        }

        [Fact]
        public void J4_ParriesAndParryPointsRefillEverySlot()
        {
            // Spend drops all five slots to 1, so each refill is checked from a known low state. A
            // parry, a projectile parry and style points tagged projectileboost each bring every
            // slot to MaxAmmo. A kill's style points leave the revolver at 1.
            void Spend() { for (int i = 0; i < 5; i++) Ammo.CurrentAmmo[i] = 1; }
            Spend();
            Level.Punch.Parry();
            Assert.Equal(Ammo.MaxAmmo, Ammo.CurrentAmmo);
            Spend();
            Level.Punch.ParryProjectile();
            Assert.Equal(Ammo.MaxAmmo, Ammo.CurrentAmmo);
            Spend();
            Level.Style.AddPoints(100, "style.projectileboost");
            Assert.Equal(Ammo.MaxAmmo, Ammo.CurrentAmmo);
            Spend();
            Level.Style.AddPoints(100, "style.kill");
            Assert.Equal(1, Ammo.CurrentAmmo[0]);
        }

        [Fact]
        public void J4_RefillSettingsRespawnAndWaves()
        {
            // With the parry refill toggle off, neither a parry nor parry style points lift slot 1
            // from 1. A respawn still refills it to 75.
            Set(General, "Refill On Parry & Projectile Boost", false);
            Ammo.CurrentAmmo[1] = 1;
            Level.Punch.Parry();
            Level.Style.AddPoints(100, "style.parry");
            Assert.Equal(1, Ammo.CurrentAmmo[1]);
            Level.Player.Respawn();
            Assert.Equal(75, Ammo.CurrentAmmo[1]);

            // Each EndlessGrid.NextWave refills slot 1 from 1 back to 75. Once the wave-clear
            // toggle is off, the slot stays at 1.
            EndlessGrid grid = new GameObject("Grid").AddComponent<EndlessGrid>();
            Ammo.CurrentAmmo[1] = 1;
            grid.NextWave();
            Assert.Equal(75, Ammo.CurrentAmmo[1]);
            Set(General, "Refill On Cyber Grind Wave Clear", false);
            Ammo.CurrentAmmo[1] = 1;
            grid.NextWave();
            Assert.Equal(1, Ammo.CurrentAmmo[1]);
        }

        [Fact]
        public void J5_ADyingBossDropsOnePickupAboveIt()
        {
            // Killing the same boss twice still yields a single pickup on layer 2 at (0, 1.1,
            // -20). Positions are compared as text because Vector3.ToString rounds the components,
            // hiding tiny float error.
            EnemyIdentifier boss = Level.Enemies[2];
            boss.Death(false);
            boss.Death(false);
            AmmoBoxPickup pickup = Assert.Single(Pickups());
            Assert.Equal(2, pickup.gameObject.layer);
            Assert.Equal(new Vector3(0f, 1.1f, -20f).ToString(), pickup.transform.position.ToString());
            SpriteRenderer sprite = pickup.GetComponent<SpriteRenderer>();
            // GetComponentsInChildren includes the pickup itself, so Last() is taken as the
            // outline child. It carries the same sprite tinted black, at a lower sorting order so
            // it draws behind.
            SpriteRenderer outline = pickup.transform.GetComponentsInChildren(typeof(SpriteRenderer), true).Cast<SpriteRenderer>().Last();
            Assert.NotNull(sprite.sprite);
            Assert.Same(sprite.sprite, outline.sprite);
            Assert.Equal(Color.black, outline.color);
            Assert.True(outline.sortingOrder < sprite.sortingOrder);
        }

        [Fact]
        public void J5_ThePickupTakesTheSlotAndItsPictureFromThePluginFolder()
        {
            // With only the shotgun toggle on, the dropped pickup targets slot 1 and carries 15.
            OnlySlot("Shotgun Ammo");
            Level.Enemies[2].Death(false);
            AmmoBoxPickup pickup = Assert.Single(Pickups());
            Assert.Equal((1, 15), (pickup.Slot, pickup.Amount));
            // The picture is 48x24. GetPixels32 runs row by row from the bottom, so index y*48+x
            // is pixel (x, y): (0, 0) is transparent, (0, 23) opaque and (10, 10) has red 230.
            Texture2D picture = pickup.GetComponent<SpriteRenderer>().sprite.texture;
            Assert.Equal((48, 24), (picture.width, picture.height));
            Color32[] pixels = picture.GetPixels32();
            Assert.Equal(0, pixels[0].a);
            Assert.Equal(255, pixels[23 * 48].a);
            Assert.Equal(230, pixels[10 * 48 + 10].r);
        }

        [Fact]
        public void J5_APickupIsTakenWithRoomAndLeftWhenFull()
        {
            // With revolver-only drops and 20 in slot 0, a drop from a death half a metre away is
            // collected within one frame. That leaves 25 and no pickup.
            OnlySlot("Revolver Ammo");
            Ammo.CurrentAmmo[0] = 20;
            EnemyIdentifier near = Level.Enemies[2];
            near.transform.position = new Vector3(0f, -0.2f, 0.5f);
            near.Death(false);
            Engine.Frame();
            Assert.Equal(25, Ammo.CurrentAmmo[0]);
            Assert.Empty(Pickups());

            // With the slot full, a drop from Enemies[0], made a boss at x = 2, stays where it
            // fell for at least a second. It is gone once 25.5 s have passed since the death.
            Ammo.CurrentAmmo[0] = 25;
            Level.Enemies[0].transform.position = new Vector3(2f, -0.2f, 0f);
            Level.Enemies[0].isBoss = true;
            Level.Enemies[0].Death(false);
            Engine.Run(1f);
            AmmoBoxPickup left = Assert.Single(Pickups());
            Assert.Equal(2f, left.transform.position.x);
            Engine.Run(24.5f);
            Assert.Empty(Pickups());
        }

        [Fact]
        public void J5_DropChancesFollowTheEnemysType()
        {
            // The chance follows the enemy type: Filth 0.25, Cerberus 0.5, Swordsmachine 0.75,
            // MinosPrime 1. A radiant Filth is raised to 1.
            EnemyIdentifier eid = Level.Enemies[0];
            float Chance(EnemyType type) { eid.enemyType = type; return Ammo.GetEnemyDropChance(eid); }
            Assert.Equal(0.25f, Chance(EnemyType.Filth));
            Assert.Equal(0.5f, Chance(EnemyType.Cerberus));
            Assert.Equal(0.75f, Chance(EnemyType.Swordsmachine));
            Assert.Equal(1f, Chance(EnemyType.MinosPrime));
            eid.enemyType = EnemyType.Filth;
            eid.radiant = true;
            Assert.Equal(1f, Ammo.GetEnemyDropChance(eid));
        }

        [Fact]
        public void J6_TheHudShowsOneRowPerWeapon()
        {
            // The default container size fits the defaults that J7 restores: 310 + 16 = 326 wide,
            // and five 29-pixel rows with four 5-pixel gaps plus 16 = 181 high.
            Ammo.CurrentAmmo[1] = 15;
            Engine.Frame();
            Assert.Contains("pos=(-15, 15) size=(326, 181) scale=0.72", Shown("Container"));
            string listing = Engine.ScreenListing();
            Assert.Contains("text=\"SHOTGUN 15\"", listing);
            Assert.Contains("text=\"/75\"", listing);
            string[] lines = listing.Split('\n').Select(l => l.Trim()).ToArray();
            // The Fill line is taken as the one right after Row_1 in the listing. At 15 of 75 it
            // is 0.2 × 310 = 62 wide and one row tall.
            string shotgunFill = lines[System.Array.FindIndex(lines, l => l.StartsWith("Row_1 ")) + 1];
            Assert.StartsWith("Fill pos=(0, 0) size=(62, 29)", shotgunFill);
            Assert.Contains("color=(0.22, 0.22, 0.22, 0.95)", Shown("Row_0"));
            Assert.Contains("color=(0.1, 0.1, 0.1, 0.85)", Shown("Row_1"));
        }

        [Fact]
        public void J6_RowsUnlimitedAmmoAndClamps()
        {
            // With the railcannon off, Row_3 goes and the height becomes 4 × 29 + 3 × 5 + 16 =
            // 147. Unlimited ammo shows INF in place of both the count and the maximum.
            Set(Weapons, "Railcannon Ammo", false);
            Set(General, "Unlimited Ammo (All Weapons)", true);
            Engine.Frame();
            Assert.Contains("size=(326, 147)", Shown("Container"));
            Assert.Null(Shown("Row_3"));
            Assert.Contains("text=\"REVOLVER INF\"", Engine.ScreenListing());
            Assert.Contains("text=\"/INF\"", Engine.ScreenListing());

            // Out-of-range HUD values are clamped, and the sizes keep the same 16-pixel margin.
            // Small inputs give 116 = 100 + 16 and 222 = 4 × 14 + 3 × 50 + 16 at scale 3. Large
            // ones give 816 = 800 + 16 and 416 = 4 × 100 + 16 at scale 0.25.
            Set(Hud, "Bar Width", 50f);
            Set(Hud, "Bar Height", 5f);
            Set(Hud, "Bar Separation (Pixels 0-50)", 60f);
            Set(Hud, "HUD Scale", 5f);
            Engine.Frame();
            Assert.Contains("size=(116, 222) scale=3", Shown("Container"));
            Set(Hud, "Bar Width", 900f);
            Set(Hud, "Bar Height", 500f);
            Set(Hud, "Bar Separation (Pixels 0-50)", -5f);
            Set(Hud, "HUD Scale", 0.1f);
            Engine.Frame();
            Assert.Contains("size=(816, 416) scale=0.25", Shown("Container"));
        }

        [Fact]
        public void J6_TheHudHidesOutsideGameplay()
        {
            // The container is present during play and absent while paused, with the HUD toggle
            // off, with the mod off, and in the Main Menu and Bootstrap scenes. Each change needs
            // a frame before Shown reflects it.
            Engine.Frame();
            Assert.NotNull(Shown("Container"));
            Level.Options.Pause();
            Engine.Frame();
            Assert.Null(Shown("Container"));
            Level.Options.UnPause();
            Set(Hud, "Show Ammo HUD", false);
            Engine.Frame();
            Assert.Null(Shown("Container"));
            Set(Hud, "Show Ammo HUD", true);
            Set(General, "Enable Ammo Mod", false);
            Engine.Frame();
            Assert.Null(Shown("Container"));
            Set(General, "Enable Ammo Mod", true);
            foreach (string scene in new[] { "Main Menu", "Bootstrap" })
            {
                LevelBuilder.Build(scene);
                Engine.Frame();
                Assert.Null(Shown("Container"));
            }
        }

        [Fact]
        public void J7_TheResetButtonPutsTheHudBack()
        {
            // Every HUD value is moved off its default first, so the reset must restore all seven.
            // A frame later the container is back at its default place and size with background
            // alpha 0.65.
            Set(Hud, "Background Opacity", 0.2f);
            Set(Hud, "Bar Width", 500f);
            Set(Hud, "Bar Height", 40f);
            Set(Hud, "Bar Separation (Pixels 0-50)", 10f);
            Set(Hud, "HUD X Offset (From Bottom-Right)", -100f);
            Set(Hud, "HUD Y Offset (From Bottom-Right)", 100f);
            Set(Hud, "HUD Scale", 1.5f);
            Engine.Frame();
            Press(Hud, "Reset HUD Position & Size");
            Assert.Equal(new[] { 0.65f, 310f, 29f, 5f, -15f, 15f, 0.72f },
                new[] { Ammo.BgOpacity.Value, Ammo.BarWidth.Value, Ammo.BarHeight.Value, Ammo.BarSeparation.Value, Ammo.HudOffsetX.Value, Ammo.HudOffsetY.Value, Ammo.HudScale.Value });
            Engine.Frame();
            Assert.Contains("pos=(-15, 15) size=(326, 181) scale=0.72 color=(0.05, 0.05, 0.05, 0.65)", Shown("Container"));
        }
    }
}
