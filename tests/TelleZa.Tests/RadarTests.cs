/*
 * Checks the crosshair radar's markers: Enemy spawns an EnemyIdentifier at height 1, and Only
 * removes the level's other enemies and waits out a scan. Each test reads RadarBlip_i listing
 * lines, colours and sprite pixels. The worked positions show markers on a ring of radius 72 at
 * each enemy's bearing from the camera's yaw, with size, shape, tint and alpha set by tier, buffs,
 * distance and settings.
 */
using System.Linq;
using CrosshairRadar;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TelleZa.Tests
{
    public class RadarTests : SuiteTest
    {
        const string General = "Radar - General", Colors = "Radar - Colors";

        EnemyIdentifier Enemy(float x, float z, EnemyType type = EnemyType.Filth)
        {
            EnemyIdentifier eid = new GameObject("Enemy").AddComponent<EnemyIdentifier>();
            eid.transform.position = new Vector3(x, 1f, z);
            eid.enemyType = type;
            return eid;
        }

        /// <summary>Leaves only the level's enemies that are given, and the test's own, until the radar's next scan.</summary>
        void Only(params EnemyIdentifier[] keep)
        {
            foreach (EnemyIdentifier eid in Level.Enemies) if (!keep.Contains(eid)) Object.Destroy(eid.gameObject);
            Engine.Run(0.3f);
        }

        static Image Blip(int index) => Find<Image>("RadarBlip_" + index);

        /// <summary>Tells the three marker sprites apart by two of their pixels.</summary>
        static string Shape(Image blip)
        {
            Color32[] px = blip.sprite.texture.GetPixels32();
            bool top = px[12 * 64 + 31].a > 0, side = px[31 * 64 + 12].a > 0;
            return top ? (side ? "diamond" : "arrow") : "dot";
        }

        /// <summary>
        /// Compares each channel to two decimals, so blended colours need not match exactly.
        /// </summary>
        static void Near(Color expected, Color actual)
        {
            Assert.Equal(expected.r, actual.r, 2);
            Assert.Equal(expected.g, actual.g, 2);
            Assert.Equal(expected.b, actual.b, 2);
            Assert.Equal(expected.a, actual.a, 2);
        }

        [Fact]
        public void J17_MarkersStandOnTheRingAtEachEnemysBearing()
        {
            // The level's three enemies show ahead, right and behind. The new one at (-10, 10) is
            // 45° front-left, landing at 72 × cos 45° ≈ 50.912 on both axes. Markers off the
            // forward axis are rotated to point outward.
            Enemy(-10f, 10f);
            Engine.Frame();
            Assert.StartsWith("RadarBlip_0 pos=(0, 72) size=(11.9, 11.9) color=(1, 1, 1,", Shown("RadarBlip_0"));
            Assert.StartsWith("RadarBlip_1 pos=(72, 0) size=(16.1, 16.1) rot=-90 color=(1, 0.88, 0.1,", Shown("RadarBlip_1"));
            Assert.StartsWith("RadarBlip_2 pos=(0, -72) size=(18.9, 18.9) rot=180 color=(1, 0.1, 0.1,", Shown("RadarBlip_2"));
            Assert.StartsWith("RadarBlip_3 pos=(-50.912, 50.912) size=(11.9, 11.9) color", Shown("RadarBlip_3"));
            Assert.Equal(new[] { "dot", "arrow", "diamond", "dot" }, Enumerable.Range(0, 4).Select(i => Shape(Blip(i))));

            // Turning the camera 90° right moves each marker a quarter turn anticlockwise, and the
            // right-hand one, now ahead, loses its rotation. Pitching straight up or down leaves
            // bearings as when level.
            Level.Camera.transform.localRotation = Quaternion.Euler(0f, 90f, 0f);
            Engine.Frame();
            Assert.StartsWith("RadarBlip_0 pos=(-72, 0)", Shown("RadarBlip_0"));
            Assert.StartsWith("RadarBlip_1 pos=(0, 72) size=(16.1, 16.1) color", Shown("RadarBlip_1"));

            foreach (float pitch in new[] { -90f, 90f })
            {
                Level.Camera.transform.localRotation = Quaternion.Euler(pitch, 0f, 0f);
                Engine.Frame();
                Assert.StartsWith("RadarBlip_0 pos=(0, 72)", Shown("RadarBlip_0"));
            }
        }

        [Fact]
        public void J17_OnlyLiveEnemiesInRangeGetMarkers()
        {
            // An enemy 70 away, one 0.3 away and one straight overhead all go unmarked.
            EnemyIdentifier far = Enemy(0f, 70f), close = Enemy(0f, 0.3f), above = new GameObject("Above").AddComponent<EnemyIdentifier>();
            above.transform.position = new Vector3(0f, 10f, 0f);
            Only(far, close, above);
            Engine.Frame();
            Assert.Null(Shown("RadarBlip_0"));

            // Of the next four, the dead and the inactive are skipped, leaving two markers. The
            // puppet's marker goes once Track Puppets is off.
            EnemyIdentifier ahead = Enemy(0f, 10f), puppet = Enemy(0f, -10f), dead = Enemy(10f, 0f), inactive = Enemy(-10f, 0f);
            dead.dead = true;
            inactive.gameObject.SetActive(false);
            puppet.puppet = true;
            Engine.Run(0.3f);
            Assert.NotNull(Shown("RadarBlip_1"));
            Assert.Null(Shown("RadarBlip_2"));
            Set(General, "Track Puppets", false);
            Engine.Frame();
            Assert.Null(Shown("RadarBlip_1"));

            // With hiding on, the enemy straight ahead is dropped, while the one at 45° remains as
            // marker 0.
            Enemy(10f, 10f);
            Set(General, "Hide Enemies Already In Front", true);
            Engine.Run(0.3f);
            Assert.StartsWith("RadarBlip_0 pos=(50.912, 50.912)", Shown("RadarBlip_0"));
            Assert.Null(Shown("RadarBlip_1"));
        }

        [Fact]
        public void J17_ShapeAndSizeFollowTheTier()
        {
            // Supreme shows as the 18.9 diamond and Greater as the 16.1 arrow. A puppet Cerberus
            // is a small dark-red dot of 10.08.
            EnemyIdentifier supreme = Enemy(0f, 10f), greater = Enemy(10f, 0f), puppet = Enemy(0f, -10f, EnemyType.Cerberus);
            supreme.enemyClass = "Supreme";
            greater.enemyClass = "Greater";
            puppet.puppet = true;
            Only();
            Engine.Frame();
            Assert.Equal(new[] { "diamond", "arrow", "dot" }, Enumerable.Range(0, 3).Select(i => Shape(Blip(i))));
            Assert.Contains("size=(18.9, 18.9)", Shown("RadarBlip_0"));
            Assert.Contains("size=(16.1, 16.1) rot=-90", Shown("RadarBlip_1"));
            Assert.StartsWith("RadarBlip_2 pos=(0, -72) size=(10.08, 10.08) color", Shown("RadarBlip_2"));
            Near(new Color(0.55f, 0.03f, 0.05f, Blip(2).color.a), Blip(2).color);
        }

        [Fact]
        public void J17_BuffsMixTheirColoursAndRainbowCycles()
        {
            // An EnrageEffect child plus blessed blends to a pale gold. With blessed cleared and
            // the enraged flag set, it turns orange. With no buff, the Rainbow preset changes
            // colour between frames 0.3 s apart.
            EnemyIdentifier mixed = Enemy(0f, 10f);
            new GameObject("Rage").transform.SetParent(mixed.transform, false);
            mixed.transform.GetComponentsInChildren(typeof(Transform), true).Last().gameObject.AddComponent<EnrageEffect>();
            mixed.blessed = true;
            Only(mixed);
            Engine.Frame();
            Near(new Color(1f, 0.92f, 0.754f, Blip(0).color.a), Blip(0).color);

            mixed.blessed = false;
            mixed.enraged = true;
            Engine.Frame();
            Near(new Color(1f, 0.45f, 0.04f, Blip(0).color.a), Blip(0).color);

            Object.Destroy(mixed.GetComponentInChildren(typeof(EnrageEffect), true).gameObject);
            mixed.enraged = false;
            Set(Colors, "Lesser Enemy Color", RadarColorPreset.Rainbow);
            Engine.Frame();
            Color first = Blip(0).color;
            Engine.Frame(0.3f);
            Assert.NotEqual(first.ToString(), Blip(0).color.ToString());
        }

        [Fact]
        public void J17_AlphaFadesWithDistanceAndSupremeMarkersBlink()
        {
            // At 32.5 away the fade is 0.75, giving 0.95 × 0.75 every frame. The boss's alpha,
            // sampled over 30 frames, dips to 35 to 45 percent of full and climbs back to at least
            // 90 percent. It sits at full once blink is off.
            EnemyIdentifier half = Enemy(0f, 32.5f), boss = Enemy(0f, -0.65f);
            boss.isBoss = true;
            Only(half, boss);
            float min = 1f, max = 0f;
            for (int i = 0; i < 30; i++)
            {
                Engine.Frame();
                Assert.Equal(0.95f * 0.75f, Blip(0).color.a, 3);
                min = Mathf.Min(min, Blip(1).color.a);
                max = Mathf.Max(max, Blip(1).color.a);
            }
            // The boss stands 0.65 away, a fade of 0.995.
            float full = 0.95f * 0.995f;
            Assert.InRange(min, full * 0.35f, full * 0.45f);
            Assert.InRange(max, full * 0.9f, full);

            Set(General, "Supreme Warning Blink", false);
            Engine.Frame();
            Assert.Equal(full, Blip(1).color.a, 3);
        }

        [Fact]
        public void J17_SettingsAreClampedOrFallBack()
        {
            // Cases run in order on one enemy 30 ahead. Ring 500 is cut to 350, blip size 2 gives
            // the default 11.9 while 4 gives 5.1, and opacity 0 gives 0.95 × 0.769 = 0.731 while 2
            // gives 0.769. Distance 3 keeps the marker shown, so unlike 8 it is not raised to 10.
            EnemyIdentifier ahead = Enemy(0f, 30f);
            Only(ahead);
            (string name, float value, string shown)[] cases = {
                ("Radar Ring Radius (Pixels)", 500f, "pos=(0, 350) size=(11.9, 11.9)"),
                ("Radar Ring Radius (Pixels)", 5f, "pos=(0, 72) size=(11.9, 11.9)"),
                ("Blip Base Size (Pixels)", 2f, "size=(11.9, 11.9)"),
                ("Blip Base Size (Pixels)", 100f, "size=(54.4, 54.4)"),
                ("Blip Base Size (Pixels)", 4f, "size=(5.1, 5.1)"),
                ("Blip Opacity (0 to 1)", 0f, "color=(1, 1, 1, 0.731)"),
                ("Blip Opacity (0 to 1)", 2f, "color=(1, 1, 1, 0.769)"),
                ("Max Detection Distance (Meters)", 3f, "color=(1, 1, 1, 0.769)"),
                ("Max Detection Distance (Meters)", 500f, "color=(1, 1, 1, 0.95)"),
            };
            foreach ((string name, float value, string shown) in cases)
            {
                Set(General, name, value);
                Engine.Frame();
                Assert.Contains(shown, Shown("RadarBlip_0"));
            }
            // 8 is clamped up to 10, short of the enemy's 30.
            Set(General, "Max Detection Distance (Meters)", 8f);
            Engine.Frame();
            Assert.Null(Shown("RadarBlip_0"));
        }

        [Fact]
        public void J17_TheRadarHidesOutsideGameplayOrTurnedOff()
        {
            // The marker disappears while paused and when the radar is disabled.
            Engine.Frame();
            Assert.NotNull(Shown("RadarBlip_0"));
            Level.Options.Pause();
            Engine.Frame();
            Assert.Null(Shown("RadarBlip_0"));
            Level.Options.UnPause();
            Set(General, "Enable Crosshair Radar", false);
            Engine.Frame();
            Assert.Null(Shown("RadarBlip_0"));
        }
    }
}
