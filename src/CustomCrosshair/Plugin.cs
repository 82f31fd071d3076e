/*
 * Draws a screen-space overlay that replaces the game's crosshair and, while coins are in the air,
 * shows a stack of timing bars under it. Update runs every frame. It checks for active gameplay,
 * toggles the stock crosshair image, builds the canvas once through EnsureHudCreated and rebuilds
 * the crosshair sprite only when the chosen shape changes. It then applies size, colour, opacity
 * and rotation before UpdateSplitShotBars lays out the bars. All settings are static Configgy
 * fields read fresh each frame, so menu changes show on the next frame, and the reload button
 * shares cachedShape and customFileSprite with Update to force a sprite rebuild.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using BepInEx;
using Configgy;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CustomCrosshair
{
    /// <summary>
    /// Values 0 to 5 follow the order of the display names in Shape, because that dropdown pairs
    /// Enum.GetValues output, sorted by value, with its name array position by position.
    /// </summary>
    public enum CrosshairStyle
    {
        DiagonalX = 0,
        CrossPlus = 1,
        Dot = 2,
        CircleRing = 3,
        Chevron = 4,
        /// <summary>
        /// CustomFile shows the built-in plus shape when no crosshair.png can be loaded, because
        /// BuildOrLoadSprite then drops through to the switch default.
        /// </summary>
        CustomFile = 5
    }

    /// <summary>
    /// Shared by the crosshair and all coin-bar accent settings; ResolvePresetColor turns each
    /// value into RGB and takes the alpha separately.
    /// </summary>
    public enum UiColorPreset
    {
        Yellow = 0,
        LimeGreen = 1,
        White = 2,
        Cyan = 3,
        Gold = 4,
        Red = 5,
        Magenta = 6,
        Orange = 7,
        Violet = 8
    }

    /// <summary>
    /// Dark track colours for the coin bars, resolved by ResolveBarColor with the bar opacity as
    /// alpha.
    /// </summary>
    public enum BarColorPreset
    {
        DarkSlate = 0,
        DarkCharcoal = 1,
        PureBlack = 2,
        DeepNavy = 3,
        DarkCrimson = 4
    }

    public class Plugin : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; the static reload button reaches the live component through it and does
        /// nothing while it is still null.
        /// </summary>
        public static Plugin Instance { get; private set; }

        [Configgy.Configgable("Crosshair - General", "Enable Custom Crosshair")]
        public static ConfigToggle ModEnabled = new ConfigToggle(true);

        [Configgy.Configgable("Crosshair - General", "Hide Default Center Dot")]
        public static ConfigToggle HideVanillaCrosshair = new ConfigToggle(true);

        [Configgy.Configgable("Crosshair - General", "Crosshair Shape")]
        public static ConfigDropdown<CrosshairStyle> Shape = new ConfigDropdown<CrosshairStyle>(
            Enum.GetValues(typeof(CrosshairStyle)) as CrosshairStyle[],
            new string[] { "Diagonal X", "Plus (+)", "Center Dot", "Circle Ring", "Chevron (^)", "Custom PNG File" },
            (int)CrosshairStyle.DiagonalX
        );

        [Configgy.Configgable("Crosshair - Appearance", "Crosshair Color Preset")]
        public static ConfigDropdown<UiColorPreset> CrosshairColor = new ConfigDropdown<UiColorPreset>(
            Enum.GetValues(typeof(UiColorPreset)) as UiColorPreset[],
            new string[] { "Yellow", "Lime Green", "White", "Cyan", "Gold", "Red", "Magenta", "Orange", "Violet" },
            (int)UiColorPreset.Yellow
        );

        /// <summary>
        /// Read each frame in Update: values of 1 or less fall back to 28, others are clamped to
        /// 4–256, so 2 becomes 4 and 300 becomes 256.
        /// </summary>
        [Configgy.Configgable("Crosshair - Appearance", "Size (Pixels)")]
        public static ConfigInputField<float> Size = new ConfigInputField<float>(28f, null, null);

        /// <summary>
        /// Values at or below 0.01 fall back to 0.95 instead of hiding the crosshair; the rest are
        /// clamped to 0..1.
        /// </summary>
        [Configgy.Configgable("Crosshair - Appearance", "Opacity (0 to 1)")]
        public static ConfigInputField<float> Opacity = new ConfigInputField<float>(0.95f, null, null);

        /// <summary>
        /// Applied negated to the Z euler angle, so a positive value turns the crosshair clockwise
        /// on screen.
        /// </summary>
        [Configgy.Configgable("Crosshair - Appearance", "Rotation Angle (Degrees)")]
        public static ConfigInputField<float> Rotation = new ConfigInputField<float>(0f, null, null);

        [Configgy.Configgable("Crosshair - Appearance", "Reload Custom PNG File")]
        public static ConfigButton ReloadPngButton = new ConfigButton(() =>
        {
            if (Instance != null)
            {
                if (Instance.customFileSprite != null) { Destroy(Instance.customFileSprite.texture); Destroy(Instance.customFileSprite); }
                Instance.customFileSprite = null;
                // -1 matches no CrosshairStyle, so the next Update sees a shape change and calls
                // BuildOrLoadSprite, which rereads the file because customFileSprite is now null.
                Instance.cachedShape = (CrosshairStyle)(-1);
            }
        }, null);

        /// <summary>
        /// When off, UpdateSplitShotBars hides the whole bar container and skips the coin scan.
        /// </summary>
        [Configgy.Configgable("Crosshair - Coin Bars", "Show Coin Split-Shot Bars")]
        public static ConfigToggle ShowCoinBars = new ConfigToggle(true);

        [Configgy.Configgable("Crosshair - Coin Bars", "Bar Color Preset")]
        public static ConfigDropdown<BarColorPreset> BarColor = new ConfigDropdown<BarColorPreset>(
            Enum.GetValues(typeof(BarColorPreset)) as BarColorPreset[],
            new string[] { "Dark Slate Blue", "Dark Charcoal", "Pure Black", "Deep Navy", "Dark Crimson" },
            (int)BarColorPreset.DarkSlate
        );

        /// <summary>
        /// Unlike CrosshairColor, this value list starts at White, and the name array follows the
        /// same order, so index 0 here is White.
        /// </summary>
        [Configgy.Configgable("Crosshair - Coin Bars", "Bar Border Color Preset")]
        public static ConfigDropdown<UiColorPreset> BarBorderColor = new ConfigDropdown<UiColorPreset>(
            new UiColorPreset[] { UiColorPreset.White, UiColorPreset.Yellow, UiColorPreset.LimeGreen, UiColorPreset.Cyan, UiColorPreset.Gold, UiColorPreset.Red, UiColorPreset.Magenta, UiColorPreset.Orange, UiColorPreset.Violet },
            new string[] { "White", "Yellow", "Lime Green", "Cyan", "Gold", "Red", "Magenta", "Orange", "Violet" },
            0
        );

        [Configgy.Configgable("Crosshair - Coin Bars", "Moving Line Color Preset")]
        public static ConfigDropdown<UiColorPreset> MovingLineColor = new ConfigDropdown<UiColorPreset>(
            new UiColorPreset[] { UiColorPreset.White, UiColorPreset.Yellow, UiColorPreset.LimeGreen, UiColorPreset.Cyan, UiColorPreset.Gold, UiColorPreset.Red, UiColorPreset.Magenta, UiColorPreset.Orange, UiColorPreset.Violet },
            new string[] { "White", "Yellow", "Lime Green", "Cyan", "Gold", "Red", "Magenta", "Orange", "Violet" },
            0
        );

        /// <summary>
        /// Colours both window squares on every bar; this list starts with LimeGreen, the same
        /// colour the squares get when EnsureHudCreated builds them.
        /// </summary>
        [Configgy.Configgable("Crosshair - Coin Bars", "Squares Color Preset")]
        public static ConfigDropdown<UiColorPreset> SquaresColor = new ConfigDropdown<UiColorPreset>(
            new UiColorPreset[] { UiColorPreset.LimeGreen, UiColorPreset.Yellow, UiColorPreset.Gold, UiColorPreset.Cyan, UiColorPreset.White, UiColorPreset.Red, UiColorPreset.Magenta, UiColorPreset.Orange, UiColorPreset.Violet },
            new string[] { "Lime Green", "Yellow", "Gold", "Cyan", "White", "Red", "Magenta", "Orange", "Violet" },
            0
        );

        /// <summary>
        /// Becomes the alpha of the track colour only; outline, squares and moving line stay fully
        /// opaque.
        /// </summary>
        [Configgy.Configgable("Crosshair - Coin Bars", "Bar Opacity (0 to 1)")]
        public static ConfigInputField<float> BarOpacity = new ConfigInputField<float>(0.95f, null, null);

        /// <summary>
        /// Values of 10 or less fall back to 132; others are clamped to 60–400, so 30 becomes 60.
        /// The squares sit at plus and minus a quarter of this width.
        /// </summary>
        [Configgy.Configgable("Crosshair - Coin Bars", "Bar Width (Pixels)")]
        public static ConfigInputField<float> BarWidth = new ConfigInputField<float>(132f, null, null);

        /// <summary>
        /// Values of 4 or less fall back to 16; others are clamped to 8–48. Each square is this
        /// height minus 4, but at least 6.
        /// </summary>
        [Configgy.Configgable("Crosshair - Coin Bars", "Bar Height (Pixels)")]
        public static ConfigInputField<float> BarHeight = new ConfigInputField<float>(16f, null, null);

        /// <summary>
        /// Sets the Y of the container's top edge relative to screen centre; negative values put
        /// the bars below the crosshair, and the value is used unclamped.
        /// </summary>
        [Configgy.Configgable("Crosshair - Coin Bars", "Vertical Offset Below Crosshair")]
        public static ConfigInputField<float> BarsOffsetY = new ConfigInputField<float>(-30f, null, null);


        /// <summary>
        /// Size of the preallocated bar pool; coins beyond the eighth are still tracked but get no
        /// bar.
        /// </summary>
        private const int MaxSplitBars = 8;
        /// <summary>
        /// Parallel arrays indexed by bar slot, filled once by EnsureHudCreated so
        /// UpdateSplitShotBars only repositions and recolours existing objects.
        /// </summary>
        private readonly GameObject[] splitBarRoots = new GameObject[MaxSplitBars];
        private readonly RectTransform[] splitBarRects = new RectTransform[MaxSplitBars];
        private readonly Image[] splitBarTrackImages = new Image[MaxSplitBars];
        private readonly Outline[] splitBarOutlines = new Outline[MaxSplitBars];
        private readonly RectTransform[] leftWindowSquareRects = new RectTransform[MaxSplitBars];
        private readonly Image[] leftWindowSquareImages = new Image[MaxSplitBars];
        private readonly RectTransform[] rightWindowSquareRects = new RectTransform[MaxSplitBars];
        private readonly Image[] rightWindowSquareImages = new Image[MaxSplitBars];

        private GameObject canvasRoot;
        private RectTransform crosshairRect;
        private Image crosshairImage;
        /// <summary>
        /// Found lazily by SetVanillaCrosshairVisible; a destroyed image compares equal to null
        /// under Unity's rules, so after a scene change the lookup runs again.
        /// </summary>
        private Image cachedVanillaCrosshairImage;
        /// <summary>
        /// Starts at -1 so the first Update always builds a sprite.
        /// </summary>
        private CrosshairStyle cachedShape = (CrosshairStyle)(-1);

        private GameObject barsContainer;
        private RectTransform barsContainerRect;

        private RectTransform tallSweeperLineRect;
        private Image tallSweeperLineImage;

        /// <summary>
        /// Sprite currently shown; null forces a rebuild in Update even if the shape is unchanged.
        /// </summary>
        private Sprite activeSprite;
        /// <summary>
        /// Cached custom image kept across shape switches, so the file is read once until the
        /// reload button clears it.
        /// </summary>
        private Sprite customFileSprite;

        /// <summary>
        /// Unshot, active coins from the last scan, in the order FindObjectsOfType returned them;
        /// pruned every frame between scans.
        /// </summary>
        private readonly List<Coin> activeAirCoins = new List<Coin>();
        /// <summary>
        /// Time.time at which the next full coin scan is allowed.
        /// </summary>
        private float nextCoinScanTime = 0f;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            // A null toggle counts as disabled here, whereas a null ShowCoinBars counts as shown.
            bool modEnabled = ModEnabled != null && ModEnabled.Value;
            bool shouldShow = modEnabled && IsInActiveGameplay();

            // Outside gameplay the overlay is hidden and the stock crosshair restored every frame;
            // SetVanillaCrosshairVisible writes only when the state differs.
            if (!shouldShow)
            {
                if (canvasRoot != null && canvasRoot.activeSelf)
                    canvasRoot.SetActive(false);
                SetVanillaCrosshairVisible(true);
                return;
            }

            bool hideVanilla = HideVanillaCrosshair != null && HideVanillaCrosshair.Value;
            SetVanillaCrosshairVisible(!hideVanilla);

            // Creates the canvas on the first visible frame only; the steps below assume
            // crosshairRect and crosshairImage exist.
            EnsureHudCreated();

            if (!canvasRoot.activeSelf)
                canvasRoot.SetActive(true);

            CrosshairStyle currentShape = Shape != null ? Shape.Value : CrosshairStyle.DiagonalX;
            // A rebuild may generate a new 128x128 texture, so it happens only on a shape change
            // or after activeSprite was cleared.
            if (activeSprite == null || currentShape != cachedShape)
            {
                cachedShape = currentShape;
                // A built shape is freed with its texture; the cached custom image is kept.
                if (activeSprite != null && activeSprite != customFileSprite) { Destroy(activeSprite.texture); Destroy(activeSprite); }
                activeSprite = BuildOrLoadSprite(currentShape);
                crosshairImage.sprite = activeSprite;
            }

            // Examples: Size 0.5 gives the default 28, Size 2 gives 4, Size 64 stays 64.
            float currentSize = (Size != null && Size.Value > 1f) ? Mathf.Clamp(Size.Value, 4f, 256f) : 28f;
            float currentOpacity = (Opacity != null && Opacity.Value > 0.01f) ? Mathf.Clamp01(Opacity.Value) : 0.95f;
            float currentRotation = Rotation != null ? Rotation.Value : 0f;

            UiColorPreset crosshairPreset = CrosshairColor != null ? CrosshairColor.Value : UiColorPreset.Yellow;
            Color finalCrosshairColor = ResolvePresetColor(crosshairPreset, currentOpacity);

            crosshairRect.sizeDelta = new Vector2(currentSize, currentSize);
            crosshairRect.localEulerAngles = new Vector3(0, 0, -currentRotation);
            crosshairImage.color = finalCrosshairColor;

            // Runs after the crosshair and returns early when the bars are disabled or no coins
            // are airborne.
            UpdateSplitShotBars();
        }

        /// <summary>
        /// Fixed RGB per preset with the caller's alpha; unknown values get the Yellow colour. The
        /// coin-bar accents use the default alpha of 1.
        /// </summary>
        private static Color ResolvePresetColor(UiColorPreset preset, float alpha = 1f)
        {
            switch (preset)
            {
                case UiColorPreset.Yellow: return new Color(0.95f, 0.90f, 0.25f, alpha);
                case UiColorPreset.LimeGreen: return new Color(0.18f, 0.90f, 0.36f, alpha);
                case UiColorPreset.White: return new Color(1.0f, 1.0f, 1.0f, alpha);
                case UiColorPreset.Cyan: return new Color(0.10f, 0.95f, 0.95f, alpha);
                case UiColorPreset.Gold: return new Color(1.0f, 0.82f, 0.08f, alpha);
                case UiColorPreset.Red: return new Color(1.0f, 0.16f, 0.16f, alpha);
                case UiColorPreset.Magenta: return new Color(1.0f, 0.20f, 0.85f, alpha);
                case UiColorPreset.Orange: return new Color(1.0f, 0.52f, 0.08f, alpha);
                case UiColorPreset.Violet: return new Color(0.68f, 0.28f, 1.0f, alpha);
                default: return new Color(0.95f, 0.90f, 0.25f, alpha);
            }
        }

        /// <summary>
        /// DarkSlate and any unknown value share the default case.
        /// </summary>
        private static Color ResolveBarColor(BarColorPreset preset, float alpha)
        {
            switch (preset)
            {
                case BarColorPreset.DarkCharcoal: return new Color(0.10f, 0.10f, 0.10f, alpha);
                case BarColorPreset.PureBlack: return new Color(0.02f, 0.02f, 0.02f, alpha);
                case BarColorPreset.DeepNavy: return new Color(0.07f, 0.12f, 0.24f, alpha);
                case BarColorPreset.DarkCrimson: return new Color(0.18f, 0.04f, 0.04f, alpha);
                case BarColorPreset.DarkSlate:
                default: return new Color(0.16f, 0.21f, 0.26f, alpha);
            }
        }

        /// <summary>
        /// Gameplay means the movement and gun singletons both exist, the options menu is not
        /// paused, and the scene is neither Main Menu nor Bootstrap, compared case-insensitively.
        /// </summary>
        private bool IsInActiveGameplay()
        {
            if (MonoSingleton<NewMovement>.Instance == null || MonoSingleton<GunControl>.Instance == null)
                return false;

            if (MonoSingleton<OptionsManager>.Instance != null && MonoSingleton<OptionsManager>.Instance.paused)
                return false;

            string activeScene = SceneManager.GetActiveScene().name;
            if (string.Equals(activeScene, "Main Menu", StringComparison.OrdinalIgnoreCase) ||
                string.Equals(activeScene, "Bootstrap", StringComparison.OrdinalIgnoreCase))
                return false;

            return true;
        }

        /// <summary>
        /// FindObjectOfType runs on every call until a Crosshair is found, so a scene without one
        /// pays that search each frame.
        /// </summary>
        private void SetVanillaCrosshairVisible(bool visible)
        {
            if (cachedVanillaCrosshairImage == null)
            {
                Crosshair vanilla = UnityEngine.Object.FindObjectOfType(typeof(Crosshair)) as Crosshair;
                if (vanilla != null)
                {
                    cachedVanillaCrosshairImage = vanilla.GetComponent(typeof(Image)) as Image;
                }
            }

            if (cachedVanillaCrosshairImage != null)
            {
                // Writing enabled only on change avoids touching the stock image every frame.
                if (cachedVanillaCrosshairImage.enabled != visible)
                {
                    cachedVanillaCrosshairImage.enabled = visible;
                }
            }
        }

        /// <summary>
        /// Builds the whole HUD once; canvasRoot is the guard, and DontDestroyOnLoad keeps it
        /// across scene loads so it is not rebuilt.
        /// </summary>
        private void EnsureHudCreated()
        {
            if (canvasRoot != null) return;

            canvasRoot = new GameObject("CustomCrosshairHUD");
            UnityEngine.Object.DontDestroyOnLoad(canvasRoot);
            Canvas canvas = canvasRoot.AddComponent(typeof(Canvas)) as Canvas;
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // Sorting order 100 draws this canvas above overlay canvases with lower orders.
            canvas.sortingOrder = 100;

            CanvasScaler scaler = canvasRoot.AddComponent(typeof(CanvasScaler)) as CanvasScaler;
            // Sizes are in a 1920x1080 reference space; with a match of 0.5 the scale blends width
            // and height ratios, so a 3840x2160 screen doubles every size.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            GameObject imgObj = new GameObject("CrosshairImage");
            imgObj.transform.SetParent(canvasRoot.transform, false);
            crosshairRect = imgObj.AddComponent(typeof(RectTransform)) as RectTransform;
            // Anchored and pivoted at the screen centre so resizing and rotation happen around the
            // centre.
            crosshairRect.anchorMin = new Vector2(0.5f, 0.5f);
            crosshairRect.anchorMax = new Vector2(0.5f, 0.5f);
            crosshairRect.pivot = new Vector2(0.5f, 0.5f);
            crosshairRect.anchoredPosition = Vector2.zero;

            crosshairImage = imgObj.AddComponent(typeof(Image)) as Image;
            crosshairImage.raycastTarget = false;

            barsContainer = new GameObject("SplitShotBarsContainer");
            barsContainer.transform.SetParent(canvasRoot.transform, false);
            barsContainerRect = barsContainer.AddComponent(typeof(RectTransform)) as RectTransform;
            barsContainerRect.anchorMin = new Vector2(0.5f, 0.5f);
            barsContainerRect.anchorMax = new Vector2(0.5f, 0.5f);
            // A top-centre pivot makes the anchored Y the top edge of the stack, so bars grow
            // downward from it.
            barsContainerRect.pivot = new Vector2(0.5f, 1.0f);
            // Initial offset only; UpdateSplitShotBars overwrites it each frame from BarsOffsetY.
            barsContainerRect.anchoredPosition = new Vector2(0f, -30f);

            for (int i = 0; i < MaxSplitBars; i++)
            {
                GameObject barGo = new GameObject(string.Format("SplitShotBar_{0}", i));
                barGo.transform.SetParent(barsContainer.transform, false);

                RectTransform barRect = barGo.AddComponent(typeof(RectTransform)) as RectTransform;
                // Each bar hangs from the container's top centre; its Y is set per slot later.
                barRect.anchorMin = new Vector2(0.5f, 1.0f);
                barRect.anchorMax = new Vector2(0.5f, 1.0f);
                barRect.pivot = new Vector2(0.5f, 1.0f);
                splitBarRects[i] = barRect;

                Image trackImg = barGo.AddComponent(typeof(Image)) as Image;
                // Initial colours; UpdateSplitShotBars replaces them with the configured presets
                // every frame a bar is shown.
                trackImg.color = new Color(0.16f, 0.21f, 0.26f, 0.95f);
                trackImg.raycastTarget = false;
                splitBarTrackImages[i] = trackImg;

                Outline outline = barGo.AddComponent(typeof(Outline)) as Outline;
                outline.effectColor = Color.white;
                // The Outline effect is offset 1.5 right and 1.5 down.
                outline.effectDistance = new Vector2(1.5f, -1.5f);
                splitBarOutlines[i] = outline;

                // --- Left Window Square ---
                GameObject squareGo = new GameObject("LeftWindowSquare");
                squareGo.transform.SetParent(barGo.transform, false);

                RectTransform squareRect = squareGo.AddComponent(typeof(RectTransform)) as RectTransform;
                // Squares start centred on the bar; UpdateSplitShotBars moves them to plus and
                // minus a quarter of the width.
                squareRect.anchorMin = new Vector2(0.5f, 0.5f);
                squareRect.anchorMax = new Vector2(0.5f, 0.5f);
                squareRect.pivot = new Vector2(0.5f, 0.5f);
                leftWindowSquareRects[i] = squareRect;

                Image squareImg = squareGo.AddComponent(typeof(Image)) as Image;
                squareImg.color = new Color(0.18f, 0.90f, 0.36f, 1.0f);
                squareImg.raycastTarget = false;
                leftWindowSquareImages[i] = squareImg;

                // --- Right Window Square ---
                GameObject rightSquareGo = new GameObject("RightWindowSquare");
                rightSquareGo.transform.SetParent(barGo.transform, false);

                RectTransform rightSquareRect = rightSquareGo.AddComponent(typeof(RectTransform)) as RectTransform;
                rightSquareRect.anchorMin = new Vector2(0.5f, 0.5f);
                rightSquareRect.anchorMax = new Vector2(0.5f, 0.5f);
                rightSquareRect.pivot = new Vector2(0.5f, 0.5f);
                rightWindowSquareRects[i] = rightSquareRect;

                Image rightSquareImg = rightSquareGo.AddComponent(typeof(Image)) as Image;
                rightSquareImg.color = new Color(0.18f, 0.90f, 0.36f, 1.0f);
                rightSquareImg.raycastTarget = false;
                rightWindowSquareImages[i] = rightSquareImg;

                // Pool slots start hidden and are activated only for airborne coins.
                barGo.SetActive(false);
                splitBarRoots[i] = barGo;
            }

            // One line spans all bars instead of one per bar; as a child of the container it moves
            // with BarsOffsetY.
            GameObject lineGo = new GameObject("TallSweeperLine");
            lineGo.transform.SetParent(barsContainer.transform, false);
            tallSweeperLineRect = lineGo.AddComponent(typeof(RectTransform)) as RectTransform;
            tallSweeperLineRect.anchorMin = new Vector2(0.5f, 1.0f);
            tallSweeperLineRect.anchorMax = new Vector2(0.5f, 1.0f);
            tallSweeperLineRect.pivot = new Vector2(0.5f, 1.0f);

            tallSweeperLineImage = lineGo.AddComponent(typeof(Image)) as Image;
            tallSweeperLineImage.color = Color.white;
            tallSweeperLineImage.raycastTarget = false;
        }

        /// <summary>
        /// Refreshes the coin list, shows one bar per airborne coin up to eight, and drives a
        /// single sweep line from the age of the last displayed coin.
        /// </summary>
        private void UpdateSplitShotBars()
        {
            if (barsContainer == null) return;

            bool enabledBars = ShowCoinBars == null || ShowCoinBars.Value;
            if (!enabledBars)
            {
                if (barsContainer.activeSelf) barsContainer.SetActive(false);
                return;
            }

            // The scene-wide search runs at most every 0.02 s; between scans the cached list is
            // only pruned.
            if (Time.time >= nextCoinScanTime)
            {
                nextCoinScanTime = Time.time + 0.02f;
                activeAirCoins.Clear();
                Coin[] found = UnityEngine.Object.FindObjectsOfType(typeof(Coin)) as Coin[];
                if (found != null)
                {
                    for (int i = 0; i < found.Length; i++)
                    {
                        Coin c = found[i];
                        // Only active, unshot coins count as airborne.
                        if (c != null && c.gameObject.activeInHierarchy && !c.shot)
                        {
                            CoinAgeTracker tracker = c.GetComponent(typeof(CoinAgeTracker)) as CoinAgeTracker;
                            // A tracker is attached, and ResetTimer called, on the first scan that
                            // finds the coin without one; the sweep reads its spawnTime later.
                            if (tracker == null)
                            {
                                tracker = c.gameObject.AddComponent(typeof(CoinAgeTracker)) as CoinAgeTracker;
                                tracker.ResetTimer();
                            }
                            activeAirCoins.Add(c);
                        }
                    }
                }
            }

            // A backwards loop keeps RemoveAt from skipping entries; Unity's null check also drops
            // coins destroyed since the scan.
            for (int i = activeAirCoins.Count - 1; i >= 0; i--)
            {
                Coin c = activeAirCoins[i];
                if (c == null || !c.gameObject.activeInHierarchy || c.shot)
                {
                    activeAirCoins.RemoveAt(i);
                }
            }

            // With more than eight coins, only the first eight in list order get bars.
            int count = Mathf.Min(activeAirCoins.Count, MaxSplitBars);
            // Hiding the container also hides the sweep line, which is its child.
            if (count == 0)
            {
                if (barsContainer.activeSelf) barsContainer.SetActive(false);
                return;
            }

            if (!barsContainer.activeSelf) barsContainer.SetActive(true);

            float currentOffsetY = BarsOffsetY != null ? BarsOffsetY.Value : -30f;
            // Same fall-back-then-clamp pattern as the crosshair: width 5 gives 132, 30 gives 60,
            // 500 gives 400.
            float width = (BarWidth != null && BarWidth.Value > 10f) ? Mathf.Clamp(BarWidth.Value, 60f, 400f) : 132f;
            float height = (BarHeight != null && BarHeight.Value > 4f) ? Mathf.Clamp(BarHeight.Value, 8f, 48f) : 16f;
            float barOpacityVal = (BarOpacity != null && BarOpacity.Value > 0.01f) ? Mathf.Clamp01(BarOpacity.Value) : 0.95f;
            // Gap between stacked bars in reference pixels.
            float barSpacing = 4f;

            barsContainerRect.anchoredPosition = new Vector2(0f, currentOffsetY);

            BarColorPreset barColorPreset = BarColor != null ? BarColor.Value : BarColorPreset.DarkSlate;
            UiColorPreset barBorderColorPreset = BarBorderColor != null ? BarBorderColor.Value : UiColorPreset.White;
            UiColorPreset squaresColorPreset = SquaresColor != null ? SquaresColor.Value : UiColorPreset.LimeGreen;
            UiColorPreset movingLineColorPreset = MovingLineColor != null ? MovingLineColor.Value : UiColorPreset.White;

            Color barTrackColor = ResolveBarColor(barColorPreset, barOpacityVal);
            Color outlineColor = ResolvePresetColor(barBorderColorPreset);
            Color squaresFullColor = ResolvePresetColor(squaresColorPreset);
            Color movingLineFullColor = ResolvePresetColor(movingLineColorPreset);

            // Dynamic square layouts based on active dashboard bounds
            float squareSize = Mathf.Max(6f, (height - 4f));
            float leftCenterX = -(width * 0.25f);
            float rightCenterX = (width * 0.25f);
            float squarePadding = squareSize * 0.5f;

            float halfWidth = width * 0.5f;
            // The sweep starts 3 px inside the left end; the default width gives -63.
            float sweeperStartX = -halfWidth + 3f;

            for (int i = 0; i < MaxSplitBars; i++)
            {
                // Unused pool slots are hidden, not destroyed.
                if (i >= count)
                {
                    if (splitBarRoots[i].activeSelf) splitBarRoots[i].SetActive(false);
                    continue;
                }

                if (!splitBarRoots[i].activeSelf) splitBarRoots[i].SetActive(true);

                // Bar i sits i*(height+4) below the container top; with height 16, bar 2 is at
                // -40.
                float posY = -(i * (height + barSpacing));
                splitBarRects[i].anchoredPosition = new Vector2(0f, posY);
                splitBarRects[i].sizeDelta = new Vector2(width, height);
                splitBarTrackImages[i].color = barTrackColor;
                splitBarOutlines[i].effectColor = outlineColor;

                leftWindowSquareRects[i].anchoredPosition = new Vector2(leftCenterX, 0f);
                leftWindowSquareRects[i].sizeDelta = new Vector2(squareSize, squareSize);
                leftWindowSquareImages[i].color = squaresFullColor;

                rightWindowSquareRects[i].anchoredPosition = new Vector2(rightCenterX, 0f);
                rightWindowSquareRects[i].sizeDelta = new Vector2(squareSize, squareSize);
                rightWindowSquareImages[i].color = squaresFullColor;
            }

            // The sweep line follows the last displayed coin; the other bars show only their track
            // and squares.
            Coin bottomCoin = activeAirCoins[count - 1];
            CoinAgeTracker bottomTracker = bottomCoin.GetComponent(typeof(CoinAgeTracker)) as CoinAgeTracker;
            // Same attach-and-ResetTimer step as the scan, for a coin that reaches this point
            // without a tracker.
            if (bottomTracker == null)
            {
                bottomTracker = bottomCoin.gameObject.AddComponent(typeof(CoinAgeTracker)) as CoinAgeTracker;
                bottomTracker.ResetTimer();
            }

            // A negative age is clamped to 0, so the sweep starts at its left end.
            float age = Mathf.Max(0f, Time.time - bottomTracker.spawnTime);

            // The press ranges stop 1.5 px inside each square's edges; defaults give -37.5 to
            // -28.5 on the left and 28.5 to 37.5 on the right.
            float insetPad = 1.5f;
            float interiorLeftEdge = leftCenterX - squarePadding + insetPad;
            float interiorLeftPress = leftCenterX + squarePadding - insetPad;

            float interiorRightEdge = rightCenterX - squarePadding + insetPad;
            float interiorRightPress = rightCenterX + squarePadding - insetPad;

            float currentXPos;
            // Four phases by age: sweep to 3 px before the left square until 0.36 s, cross it
            // until 0.47 s, sweep to 3 px before the right square until 0.85 s, then cross it over
            // 0.6 s and stop at its far edge. The 3 px gaps make the line jump at each phase
            // boundary.
            if (age < 0.36f)
            {
                float tSweep = age / 0.36f;
                // Default bar at age 0.18 s: t is 0.5, so x is halfway from -63 to -40.5, which is
                // -51.75.
                currentXPos = Mathf.Lerp(sweeperStartX, (interiorLeftEdge - 3f), tSweep);
            }
            else if (age <= 0.47f)
            {
                float tPress = (age - 0.36f) / (0.47f - 0.36f);
                currentXPos = Mathf.Lerp(interiorLeftEdge, interiorLeftPress, tPress);
            }
            else if (age < 0.85f)
            {
                // With defaults this runs from -25.5 to 25.5 over 0.38 s.
                float tSweep2 = (age - 0.47f) / (0.85f - 0.47f);
                currentXPos = Mathf.Lerp((interiorLeftPress + 3f), (interiorRightEdge - 3f), tSweep2);
            }
            else
            {
                // Clamp01 holds the line at the right square's far edge once age passes 1.45 s; at
                // 1.15 s it sits at the square centre, 33 with defaults.
                float tPress2 = Mathf.Clamp01((age - 0.85f) / 0.6f);
                currentXPos = Mathf.Lerp(interiorRightEdge, interiorRightPress, tPress2);
            }

            // Three 16 px bars give 48 + 8 = 56.
            float totalBarsHeight = (count * height) + ((count - 1) * barSpacing);
            tallSweeperLineRect.anchoredPosition = new Vector2(currentXPos, 3f);
            // The line is 3 px wide and 6 px taller than the stack; at y 3 with a top pivot it
            // overhangs 3 px above the first bar and 3 px below the last.
            tallSweeperLineRect.sizeDelta = new Vector2(3f, totalBarsHeight + 6f);
            tallSweeperLineImage.color = movingLineFullColor;
            // Moved to the last sibling so it draws over every bar, including bars activated after
            // it.
            tallSweeperLineRect.SetAsLastSibling();
        }

        /// <summary>
        /// Draws built-in shapes into a 128x128 white-on-transparent texture; the Image colour
        /// tints it, so colour changes never need a rebuild.
        /// </summary>
        private Sprite BuildOrLoadSprite(CrosshairStyle style)
        {
            if (style == CrosshairStyle.CustomFile)
            {
                // A failed load leaves customFileSprite null, so each later rebuild with
                // CustomFile tries the file again and meanwhile falls back to the built-in plus.
                if (customFileSprite == null) customFileSprite = TryLoadCustomPng();
                if (customFileSprite != null) return customFileSprite;
            }

            int size = 128;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;

            Color[] pixels = new Color[size * size];
            // A centre of 63.5 makes shapes symmetric around the middle of an even-sized grid.
            float centerF = (size - 1) * 0.5f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    float dx = x - centerF;
                    float dy = y - centerF;
                    float radius = Mathf.Sqrt((dx * dx) + (dy * dy));
                    bool lit = false;

                    switch (style)
                    {
                        case CrosshairStyle.Dot:
                            // Filled disc of radius 14 texels.
                            lit = radius <= 14f;
                            break;
                        case CrosshairStyle.CircleRing:
                            // Ring 8 texels thick from radius 38 to 46, plus a centre dot of
                            // radius 6.
                            lit = (radius >= 38f && radius <= 46f) || radius <= 6f;
                            break;
                        case CrosshairStyle.Chevron:
                            // Texture rows count upward, so -dy - 10 is zero 10 texels below
                            // centre and grows downward. Texels where |dx| is within 6 of it light
                            // up, giving two arms that spread apart for 36 texels going down: a
                            // caret whose tip sits below centre.
                            float chevronY = -dy - 10f;
                            float chevronAbsX = Mathf.Abs(dx);
                            lit = (chevronY >= 0f && chevronY <= 36f && Mathf.Abs(chevronAbsX - chevronY) <= 6f);
                            break;
                        case CrosshairStyle.DiagonalX:
                            float diagDown = Mathf.Abs(dx - dy);
                            float diagUp = Mathf.Abs(dx + dy);
                            // Two bands within 5.5 of the lines dx = dy and dx = -dy, cut to radii
                            // 12 to 46 so the centre stays open.
                            lit = (radius >= 12f && radius <= 46f) && (diagDown <= 5.5f || diagUp <= 5.5f);
                            break;
                        case CrosshairStyle.CrossPlus:
                        default:
                            // Arms run from 10 to 46 texels out with half-width 4.5, plus a
                            // separate core dot of radius 4.5, leaving a gap between them.
                            // CustomFile without an image also lands here.
                            bool hBar = Mathf.Abs(dy) <= 4.5f && Mathf.Abs(dx) >= 10f && Mathf.Abs(dx) <= 46f;
                            bool vBar = Mathf.Abs(dx) <= 4.5f && Mathf.Abs(dy) >= 10f && Mathf.Abs(dy) <= 46f;
                            bool core = radius <= 4.5f;
                            lit = hBar || vBar || core;
                            break;
                    }

                    // Row-major index matching SetPixels, which starts at the bottom row.
                    pixels[(y * size) + x] = lit ? Color.white : Color.clear;
                }
            }

            tex.SetPixels(pixels);
            tex.Apply();

            // Pivot at the middle so the rotation set in Update turns about the centre.
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Returns the first crosshair.png found anywhere under the plugin folder, or null when the
        /// method, folder or file is missing, decoding fails, or an exception occurs; only the
        /// exception case is logged.
        /// </summary>
        private Sprite TryLoadCustomPng()
        {
            try
            {
                // Loads the module by name first so AccessTools can find ImageConversion through
                // reflection; a failure here is ignored and shows up as a null method below.
                try { Assembly.Load("UnityEngine.ImageConversionModule"); } catch { }

                MethodInfo loadImageMethod = AccessTools.Method("UnityEngine.ImageConversion:LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]) });
                if (loadImageMethod == null || !Directory.Exists(Paths.PluginPath)) return null;

                // The search is recursive; with several matches, which one comes first depends on
                // the order GetFiles returns.
                string[] found = Directory.GetFiles(Paths.PluginPath, "crosshair.png", SearchOption.AllDirectories);
                if (found.Length == 0) return null;

                byte[] imageData = File.ReadAllBytes(found[0]);
                // LoadImage replaces this 2x2 starting size with the image's real dimensions.
                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);

                // LoadImage reports whether decoding succeeded; on false the method falls through
                // to null without logging.
                if ((bool)loadImageMethod.Invoke(null, new object[] { tex, imageData }))
                {
                    tex.filterMode = FilterMode.Bilinear;
                    tex.Apply();
                    // The rect covers the whole decoded image.
                    return Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
                }
                Destroy(tex);
            }
            catch (Exception ex)
            {
                Debug.LogWarning("[CustomCrosshair] Failed to load custom crosshair PNG: " + ex.Message);
            }
            return null;
        }
    }
}
