/*
 * Checks the custom crosshair overlay and its coin split-shot bars by changing settings, running
 * frames, and reading the CrosshairImage listing line and the alpha of its texture's pixels. The
 * custom picture lives at crosshairs/crosshair.png under PluginDir. PutCustomFile copies test data
 * there, and Dispose deletes it before the base cleanup so no later test finds a leftover file.
 */
using System.IO;
using CustomCrosshair;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace TelleZa.Tests
{
    public class CrosshairTests : SuiteTest
    {
        const string General = "Crosshair - General", Look = "Crosshair - Appearance", Bars = "Crosshair - Coin Bars";
        static readonly string customFile = Path.Combine(PluginDir, "crosshairs", "crosshair.png");

        static Image Crosshair() => Find<Image>("CrosshairImage");
        /// <summary>
        /// True when pixel (x, y) has any alpha. The index y * width + x counts rows from the
        /// bottom, as GetPixels32 orders them.
        /// </summary>
        static bool Lit(Image image, int x, int y) => image.sprite.texture.GetPixels32()[y * image.sprite.texture.width + x].a > 0;

        /// <summary>
        /// Creates count bare coins and runs one frame so their Start hooks and the bars pick them
        /// up.
        /// </summary>
        static Coin[] Throw(int count)
        {
            Coin[] coins = new Coin[count];
            for (int i = 0; i < count; i++) coins[i] = new GameObject("Coin").AddComponent<Coin>();
            Engine.Frame();
            return coins;
        }

        static void PutCustomFile(string data)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(customFile));
            File.Copy(Data(data), customFile, true);
        }

        public override void Dispose()
        {
            if (File.Exists(customFile)) File.Delete(customFile);
            base.Dispose();
        }

        [Fact]
        public void J14_TheOverlayShowsTheChosenShapeSizeColourAndRotation()
        {
            // The default overlay is 28 pixels, yellow at 0.95, on a 128x128 diagonal-cross
            // sprite. (44, 83) mirrors (83, 83) across the vertical, and the stock crosshair is
            // off while the overlay shows.
            Engine.Frame();
            Image image = Crosshair();
            Assert.Contains("pos=(0, 0) size=(28, 28) color=(0.95, 0.9, 0.25, 0.95) sprite=128x128", Shown("CrosshairImage"));
            // (83, 83) lies on a diagonal 27.6 from the centre, (103, 103) 55.9 out.
            Assert.True(Lit(image, 83, 83) && Lit(image, 44, 83));
            Assert.False(Lit(image, 63, 63) || Lit(image, 103, 103) || Lit(image, 83, 63));
            Assert.False(Level.StockCrosshair.enabled);

            // A 30-degree rotation appears as rot=-30 in the listing.
            Set(Look, "Crosshair Color Preset", UiColorPreset.Cyan);
            Set(Look, "Opacity (0 to 1)", 0.5f);
            Set(Look, "Rotation Angle (Degrees)", 30f);
            Set(Look, "Size (Pixels)", 64f);
            Engine.Frame();
            Assert.Contains("size=(64, 64) rot=-30 color=(0.1, 0.95, 0.95, 0.5)", Shown("CrosshairImage"));
        }

        [Fact]
        public void J14_ShapesSizesAndWhenTheSpriteIsRebuilt()
        {
            // A colour change keeps the very same sprite object, while a shape change builds a new
            // one. The Dot is lit 13.5 from the 63.5 centre (x = 77) but not 15.5 (x = 79).
            Engine.Frame();
            Sprite diagonal = Crosshair().sprite;
            Set(Look, "Crosshair Color Preset", UiColorPreset.Red);
            Engine.Frame();
            Assert.Same(diagonal, Crosshair().sprite);
            Set(General, "Crosshair Shape", CrosshairStyle.Dot);
            Engine.Frame();
            Assert.NotSame(diagonal, Crosshair().sprite);
            Assert.True(Lit(Crosshair(), 63, 63) && Lit(Crosshair(), 77, 63));
            Assert.False(Lit(Crosshair(), 79, 63));

            // Size 0.5 falls back to the default 28, while 2 is raised to 4 and 300 cut to 256.
            // Opacity 0 likewise falls back to 0.95.
            foreach ((float size, string shown) in new[] { (0.5f, "28"), (2f, "4"), (300f, "256") })
            {
                Set(Look, "Size (Pixels)", size);
                Engine.Frame();
                Assert.Contains($"size=({shown}, {shown})", Shown("CrosshairImage"));
            }
            Set(Look, "Opacity (0 to 1)", 0f);
            Engine.Frame();
            Assert.Contains("color=(1, 0.16, 0.16, 0.95)", Shown("CrosshairImage"));
        }

        [Fact]
        public void J14_TheStockCrosshairComesBackWhenTheOverlayHides()
        {
            // The stock crosshair follows the hide toggle while the overlay shows. It comes back
            // on whenever the overlay goes away, by pause or by disabling.
            Set(General, "Hide Default Center Dot", false);
            Engine.Frame();
            Assert.True(Level.StockCrosshair.enabled);
            Set(General, "Hide Default Center Dot", true);
            Engine.Frame();
            Assert.False(Level.StockCrosshair.enabled);
            Level.Options.Pause();
            Engine.Frame();
            Assert.True(Level.StockCrosshair.enabled);
            Assert.Null(Shown("CrosshairImage"));
            Level.Options.UnPause();
            Engine.Frame();
            Set(General, "Enable Custom Crosshair", false);
            Engine.Frame();
            Assert.True(Level.StockCrosshair.enabled);
            Assert.Null(Shown("CrosshairImage"));
        }

        [Fact]
        public void J15_TheCustomShapeShowsCrosshairPngAndReloads()
        {
            // The PNG is read once: replacing the file changes nothing until Reload is pressed.
            // After that the 40x30 picture shows, with an opaque red bottom-left pixel.
            PutCustomFile("crosshair_first.png");
            Set(General, "Crosshair Shape", CrosshairStyle.CustomFile);
            Engine.Frame();
            Assert.Contains("sprite=20x20", Shown("CrosshairImage"));
            PutCustomFile("crosshair_second.png");
            Engine.Frame();
            Assert.Contains("sprite=20x20", Shown("CrosshairImage"));
            Press(Look, "Reload Custom PNG File");
            Engine.Frame();
            Assert.Contains("sprite=40x30", Shown("CrosshairImage"));
            Assert.Equal(new Color32(255, 0, 0, 255), Crosshair().sprite.texture.GetPixels32()[0]);
        }

        [Fact]
        public void J15_WithoutAFileTheCustomShapeIsThePlus()
        {
            // With no crosshair.png the custom shape draws the plus: the centre and (83, 63) are
            // lit, and the diagonal (83, 83) and the gap at (70, 63) are dark.
            Set(General, "Crosshair Shape", CrosshairStyle.CustomFile);
            Engine.Frame();
            Assert.True(Lit(Crosshair(), 83, 63) && Lit(Crosshair(), 63, 63));
            Assert.False(Lit(Crosshair(), 83, 83) || Lit(Crosshair(), 70, 63));
        }

        [Fact]
        public void J16_EachAirborneCoinGetsABarAndTheSweepFollowsTheLastOnesAge()
        {
            // Each coin's Start runs and adds a CoinAgeTracker. Bar 2 sits 40 below a container
            // that is 30 below centre, with window squares 33 to either side. The sweep moves with
            // age: -51.75 at 0.18 s, 33 at 1.15 s, 37.5 at 1.65 s.
            Coin[] coins = Throw(3);
            Assert.Equal(3, Calls("Coin.Start"));
            Assert.All(coins, c => Assert.NotNull(c.GetComponent<CoinAgeTracker>()));
            Assert.StartsWith("SplitShotBar_2 pos=(0, -40) size=(132, 16)", Shown("SplitShotBar_2"));
            Assert.StartsWith("LeftWindowSquare pos=(-33, 0) size=(12, 12)", Shown("LeftWindowSquare"));
            Assert.StartsWith("RightWindowSquare pos=(33, 0) size=(12, 12)", Shown("RightWindowSquare"));
            Assert.Contains("pos=(0, -30)", Shown("SplitShotBarsContainer"));

            Engine.Frame(0.18f);
            Assert.StartsWith("TallSweeperLine pos=(-51.75, 3) size=(3, 62)", Shown("TallSweeperLine"));
            Engine.Frame(0.97f);
            Assert.StartsWith("TallSweeperLine pos=(33, 3)", Shown("TallSweeperLine"));
            Engine.Frame(0.5f);
            Assert.StartsWith("TallSweeperLine pos=(37.5, 3)", Shown("TallSweeperLine"));
        }

        [Fact]
        public void J16_BarsLeaveWithTheirCoinsAndStopAtEight()
        {
            // Ten coins give only bars 0 to 7. Destroying seven and marking coin 2 shot leaves two
            // bars. With the bars toggle off, or with every remaining coin shot, the whole
            // container goes.
            Coin[] coins = Throw(10);
            Assert.NotNull(Shown("SplitShotBar_7"));
            Assert.Null(Shown("SplitShotBar_8"));
            foreach (Coin c in coins[3..]) Object.Destroy(c.gameObject);
            coins[2].shot = true;
            Engine.Run(0.05f);
            Assert.NotNull(Shown("SplitShotBar_1"));
            Assert.Null(Shown("SplitShotBar_2"));

            Set(Bars, "Show Coin Split-Shot Bars", false);
            Engine.Frame();
            Assert.Null(Shown("SplitShotBarsContainer"));
            Set(Bars, "Show Coin Split-Shot Bars", true);
            coins[0].shot = coins[1].shot = true;
            Engine.Frame();
            Assert.Null(Shown("SplitShotBarsContainer"));
        }
    }
}
