/*
 * Draws small markers on a ring around the screen centre, one for each nearby enemy, each placed
 * at that enemy's bearing relative to where the camera faces. Every frame Update checks that
 * gameplay is running and builds the overlay canvas and sprites once. It then rescans the scene
 * for enemies at most every quarter second into a cached array, and UpdateRadarBlips turns each
 * enemy that qualifies into a pooled Image. Shape and size follow the enemy's tier, colour follows
 * the tier or the average of the buff colours, and alpha follows opacity, distance fade and an
 * optional blink. Reflection handles resolved in Awake feed the buff checks, while the static
 * settings are read fresh on every frame, so menu changes apply at once.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using Configgy;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

namespace CrosshairRadar
{
    /// <summary>
    /// UpdateRadarBlips maps each value to one of the three generated sprites, and any value it
    /// does not know falls to the dot sprite.
    /// </summary>
    public enum RadarShapePreset
    {
        Dot,
        Arrow,
        HollowDiamond
    }

    /// <summary>
    /// ResolvePresetColor tests every value except Rainbow explicitly, so Rainbow and any unlisted
    /// value both produce the cycling hue.
    /// </summary>
    public enum RadarColorPreset
    {
        White,
        Yellow,
        LightYellow,
        Orange,
        Red,
        DarkRed,
        LightBlue,
        Cyan,
        LimeGreen,
        Magenta,
        Violet,
        Rainbow
    }

    /// <summary>
    /// Instance is assigned in Awake, so if more than one of these components exists, the one whose
    /// Awake ran last is the one exposed.
    /// </summary>
    public class Plugin : MonoBehaviour
    {
        public static Plugin Instance { get; private set; }

        /// <summary>
        /// A null canvasRoot is the signal that the HUD has not been built; EnsureHudCreated
        /// creates it and the three sprites together.
        /// </summary>
        private GameObject canvasRoot;
        private Sprite dotSprite;
        private Sprite chevronSprite;
        private Sprite supremeDiamondSprite;

        /// <summary>
        /// blipPool and blipImages are parallel: index n in both refers to the same marker, and
        /// only GetOrCreateBlip adds to them, always in pairs.
        /// </summary>
        private readonly List<RectTransform> blipPool = new List<RectTransform>();
        private readonly List<Image> blipImages = new List<Image>();
        /// <summary>
        /// Refreshed at most every 0.25 s, so entries can be destroyed or killed between scans;
        /// UpdateRadarBlips checks each one before use.
        /// </summary>
        private EnemyIdentifier[] cachedEnemies = new EnemyIdentifier[0];
        /// <summary>
        /// Starts at zero so the first active frame scans immediately instead of waiting a quarter
        /// second.
        /// </summary>
        private float nextScanTime = 0f;

        // Configgy Fields
        [Configgy.ConfiggableAttribute("Radar - General", "Enable Crosshair Radar")]
        public static ConfigToggle ModEnabled = new ConfigToggle(true);

        [Configgy.ConfiggableAttribute("Radar - General", "Track Puppets")]
        public static ConfigToggle TrackPuppets = new ConfigToggle(true);

        [Configgy.ConfiggableAttribute("Radar - General", "Hide Enemies Already In Front")]
        public static ConfigToggle HideFrontEnemies = new ConfigToggle(false);

        [Configgy.ConfiggableAttribute("Radar - General", "Supreme Warning Blink")]
        public static ConfigToggle SupremeBlink = new ConfigToggle(true);

        /// <summary>
        /// Read every frame: a value of 5 or less falls back to 72, and anything larger is clamped
        /// to 20..350, so 500 becomes 350.
        /// </summary>
        [Configgy.ConfiggableAttribute("Radar - General", "Radar Ring Radius (Pixels)")]
        public static ConfigInputField<float> RingRadius = new ConfigInputField<float>(72f);

        /// <summary>
        /// A value of 2 or less falls back to 14; otherwise it is clamped to 6..64 before the tier
        /// multiplier is applied.
        /// </summary>
        [Configgy.ConfiggableAttribute("Radar - General", "Blip Base Size (Pixels)")]
        public static ConfigInputField<float> BlipSize = new ConfigInputField<float>(14f);

        [Configgy.ConfiggableAttribute("Radar - General", "Max Detection Distance (Meters)")]
        public static ConfigInputField<float> MaxRange = new ConfigInputField<float>(65f);

        /// <summary>
        /// A value of 0.01 or less falls back to 0.95 rather than hiding markers, so this setting
        /// cannot make the radar fully transparent.
        /// </summary>
        [Configgy.ConfiggableAttribute("Radar - General", "Blip Opacity (0 to 1)")]
        public static ConfigInputField<float> Opacity = new ConfigInputField<float>(0.95f);

        /// <summary>
        /// Each shape dropdown pairs an array of values with a label array of the same order and
        /// length; index n of one labels index n of the other.
        /// </summary>
        [Configgy.ConfiggableAttribute("Radar - Shapes", "Puppet Shape")]
        public static ConfigDropdown<RadarShapePreset> PuppetShape = new ConfigDropdown<RadarShapePreset>(new RadarShapePreset[] { RadarShapePreset.Dot, RadarShapePreset.Arrow, RadarShapePreset.HollowDiamond }, new string[] { "Dot", "Arrow", "Hollow Diamond" }, RadarShapePreset.Dot);

        [Configgy.ConfiggableAttribute("Radar - Shapes", "Lesser Enemy Shape")]
        public static ConfigDropdown<RadarShapePreset> LesserShape = new ConfigDropdown<RadarShapePreset>(new RadarShapePreset[] { RadarShapePreset.Dot, RadarShapePreset.Arrow, RadarShapePreset.HollowDiamond }, new string[] { "Dot", "Arrow", "Hollow Diamond" }, RadarShapePreset.Dot);

        [Configgy.ConfiggableAttribute("Radar - Shapes", "Greater Enemy Shape")]
        public static ConfigDropdown<RadarShapePreset> GreaterShape = new ConfigDropdown<RadarShapePreset>(new RadarShapePreset[] { RadarShapePreset.Dot, RadarShapePreset.Arrow, RadarShapePreset.HollowDiamond }, new string[] { "Dot", "Arrow", "Hollow Diamond" }, RadarShapePreset.Arrow);

        [Configgy.ConfiggableAttribute("Radar - Shapes", "Supreme / Boss Shape")]
        public static ConfigDropdown<RadarShapePreset> SupremeShape = new ConfigDropdown<RadarShapePreset>(new RadarShapePreset[] { RadarShapePreset.Dot, RadarShapePreset.Arrow, RadarShapePreset.HollowDiamond }, new string[] { "Dot", "Arrow", "Hollow Diamond" }, RadarShapePreset.HollowDiamond);

        /// <summary>
        /// The colour dropdowns list the values in enum order with matching labels; each default is
        /// also repeated as the fallback in ComputeMixedBlipColor.
        /// </summary>
        [Configgy.ConfiggableAttribute("Radar - Colors", "Puppet Color")]
        public static ConfigDropdown<RadarColorPreset> PuppetColor = new ConfigDropdown<RadarColorPreset>(new RadarColorPreset[] { RadarColorPreset.White, RadarColorPreset.Yellow, RadarColorPreset.LightYellow, RadarColorPreset.Orange, RadarColorPreset.Red, RadarColorPreset.DarkRed, RadarColorPreset.LightBlue, RadarColorPreset.Cyan, RadarColorPreset.LimeGreen, RadarColorPreset.Magenta, RadarColorPreset.Violet, RadarColorPreset.Rainbow }, new string[] { "White", "Yellow", "Light Yellow", "Orange", "Red", "Dark Red", "Light Blue", "Cyan", "Lime Green", "Magenta", "Violet", "Rainbow" }, RadarColorPreset.DarkRed);

        [Configgy.ConfiggableAttribute("Radar - Colors", "Lesser Enemy Color")]
        public static ConfigDropdown<RadarColorPreset> LesserColor = new ConfigDropdown<RadarColorPreset>(new RadarColorPreset[] { RadarColorPreset.White, RadarColorPreset.Yellow, RadarColorPreset.LightYellow, RadarColorPreset.Orange, RadarColorPreset.Red, RadarColorPreset.DarkRed, RadarColorPreset.LightBlue, RadarColorPreset.Cyan, RadarColorPreset.LimeGreen, RadarColorPreset.Magenta, RadarColorPreset.Violet, RadarColorPreset.Rainbow }, new string[] { "White", "Yellow", "Light Yellow", "Orange", "Red", "Dark Red", "Light Blue", "Cyan", "Lime Green", "Magenta", "Violet", "Rainbow" }, RadarColorPreset.White);

        [Configgy.ConfiggableAttribute("Radar - Colors", "Greater Enemy Color")]
        public static ConfigDropdown<RadarColorPreset> GreaterColor = new ConfigDropdown<RadarColorPreset>(new RadarColorPreset[] { RadarColorPreset.White, RadarColorPreset.Yellow, RadarColorPreset.LightYellow, RadarColorPreset.Orange, RadarColorPreset.Red, RadarColorPreset.DarkRed, RadarColorPreset.LightBlue, RadarColorPreset.Cyan, RadarColorPreset.LimeGreen, RadarColorPreset.Magenta, RadarColorPreset.Violet, RadarColorPreset.Rainbow }, new string[] { "White", "Yellow", "Light Yellow", "Orange", "Red", "Dark Red", "Light Blue", "Cyan", "Lime Green", "Magenta", "Violet", "Rainbow" }, RadarColorPreset.Yellow);

        [Configgy.ConfiggableAttribute("Radar - Colors", "Supreme / Boss Color")]
        public static ConfigDropdown<RadarColorPreset> SupremeColor = new ConfigDropdown<RadarColorPreset>(new RadarColorPreset[] { RadarColorPreset.White, RadarColorPreset.Yellow, RadarColorPreset.LightYellow, RadarColorPreset.Orange, RadarColorPreset.Red, RadarColorPreset.DarkRed, RadarColorPreset.LightBlue, RadarColorPreset.Cyan, RadarColorPreset.LimeGreen, RadarColorPreset.Magenta, RadarColorPreset.Violet, RadarColorPreset.Rainbow }, new string[] { "White", "Yellow", "Light Yellow", "Orange", "Red", "Dark Red", "Light Blue", "Cyan", "Lime Green", "Magenta", "Violet", "Rainbow" }, RadarColorPreset.Red);

        [Configgy.ConfiggableAttribute("Radar - Colors", "Enraged Buff Color")]
        public static ConfigDropdown<RadarColorPreset> EnragedColor = new ConfigDropdown<RadarColorPreset>(new RadarColorPreset[] { RadarColorPreset.White, RadarColorPreset.Yellow, RadarColorPreset.LightYellow, RadarColorPreset.Orange, RadarColorPreset.Red, RadarColorPreset.DarkRed, RadarColorPreset.LightBlue, RadarColorPreset.Cyan, RadarColorPreset.LimeGreen, RadarColorPreset.Magenta, RadarColorPreset.Violet, RadarColorPreset.Rainbow }, new string[] { "White", "Yellow", "Light Yellow", "Orange", "Red", "Dark Red", "Light Blue", "Cyan", "Lime Green", "Magenta", "Violet", "Rainbow" }, RadarColorPreset.Orange);

        [Configgy.ConfiggableAttribute("Radar - Colors", "Sanded Buff Color")]
        public static ConfigDropdown<RadarColorPreset> SandedColor = new ConfigDropdown<RadarColorPreset>(new RadarColorPreset[] { RadarColorPreset.White, RadarColorPreset.Yellow, RadarColorPreset.LightYellow, RadarColorPreset.Orange, RadarColorPreset.Red, RadarColorPreset.DarkRed, RadarColorPreset.LightBlue, RadarColorPreset.Cyan, RadarColorPreset.LimeGreen, RadarColorPreset.Magenta, RadarColorPreset.Violet, RadarColorPreset.Rainbow }, new string[] { "White", "Yellow", "Light Yellow", "Orange", "Red", "Dark Red", "Light Blue", "Cyan", "Lime Green", "Magenta", "Violet", "Rainbow" }, RadarColorPreset.LightYellow);

        [Configgy.ConfiggableAttribute("Radar - Colors", "Blessed Buff Color")]
        public static ConfigDropdown<RadarColorPreset> BlessedColor = new ConfigDropdown<RadarColorPreset>(new RadarColorPreset[] { RadarColorPreset.White, RadarColorPreset.Yellow, RadarColorPreset.LightYellow, RadarColorPreset.Orange, RadarColorPreset.Red, RadarColorPreset.DarkRed, RadarColorPreset.LightBlue, RadarColorPreset.Cyan, RadarColorPreset.LimeGreen, RadarColorPreset.Magenta, RadarColorPreset.Violet, RadarColorPreset.Rainbow }, new string[] { "White", "Yellow", "Light Yellow", "Orange", "Red", "Dark Red", "Light Blue", "Cyan", "Lime Green", "Magenta", "Violet", "Rainbow" }, RadarColorPreset.LightBlue);

        [Configgy.ConfiggableAttribute("Radar - Colors", "Radiant Buff Color")]
        public static ConfigDropdown<RadarColorPreset> RadiantColor = new ConfigDropdown<RadarColorPreset>(new RadarColorPreset[] { RadarColorPreset.White, RadarColorPreset.Yellow, RadarColorPreset.LightYellow, RadarColorPreset.Orange, RadarColorPreset.Red, RadarColorPreset.DarkRed, RadarColorPreset.LightBlue, RadarColorPreset.Cyan, RadarColorPreset.LimeGreen, RadarColorPreset.Magenta, RadarColorPreset.Violet, RadarColorPreset.Rainbow }, new string[] { "White", "Yellow", "Light Yellow", "Orange", "Red", "Dark Red", "Light Blue", "Cyan", "Lime Green", "Magenta", "Violet", "Rainbow" }, RadarColorPreset.Rainbow);

        /// <summary>
        /// Looked up by name once in Awake; each stays null if EnemyIdentifier has no such field,
        /// and every reader checks for null and for a bool type before calling GetValue.
        /// </summary>
        private static FieldInfo sandifiedField;
        private static FieldInfo enragedField;
        private static FieldInfo blessedField;
        private static FieldInfo healthBuffField;
        private static FieldInfo speedBuffField;
        private static FieldInfo damageBuffField;
        private static FieldInfo enemyClassField;

        private void Awake()
        {
            Instance = this;

            // AccessTools.Field also finds non-public fields, which is why these flags are read
            // through reflection rather than directly.
            sandifiedField = AccessTools.Field(typeof(EnemyIdentifier), "sandified");
            enragedField = AccessTools.Field(typeof(EnemyIdentifier), "enraged");
            blessedField = AccessTools.Field(typeof(EnemyIdentifier), "blessed");
            healthBuffField = AccessTools.Field(typeof(EnemyIdentifier), "healthBuff");
            speedBuffField = AccessTools.Field(typeof(EnemyIdentifier), "speedBuff");
            damageBuffField = AccessTools.Field(typeof(EnemyIdentifier), "damageBuff");
            enemyClassField = AccessTools.Field(typeof(EnemyIdentifier), "enemyClass");
        }

        private void Update()
        {
            // ModEnabled is checked for null first, so the HUD simply stays hidden if the settings
            // have not been created.
            bool isActive = ModEnabled != null && ModEnabled.Value && IsInActiveGameplay();

            if (!isActive)
            {
                // Markers are only deactivated, not destroyed, so the pool and canvas are reused
                // as soon as gameplay resumes.
                HideAllBlips();
                return;
            }

            // This must run before UpdateRadarBlips, because GetOrCreateBlip parents new markers
            // under canvasRoot and assigns the dot sprite.
            EnsureHudCreated();

            // FindObjectsOfType walks the whole scene, so it runs about four times a second; with
            // scans at t=1.00 the next one happens on the first frame at or after t=1.25.
            if (Time.time >= nextScanTime)
            {
                nextScanTime = Time.time + 0.25f;
                cachedEnemies = FindObjectsOfType(typeof(EnemyIdentifier)) as EnemyIdentifier[];
                // The as-cast yields null rather than throwing, and the empty array keeps the loop
                // in UpdateRadarBlips safe to run.
                if (cachedEnemies == null) cachedEnemies = new EnemyIdentifier[0];
            }

            UpdateRadarBlips();
        }

        /// <summary>
        /// Gameplay counts as active only when the player movement and gun singletons exist, the
        /// options manager is not paused, and the scene is not one of the two named menu scenes,
        /// compared case-insensitively.
        /// </summary>
        private bool IsInActiveGameplay()
        {
            if (MonoSingleton<NewMovement>.Instance == null || MonoSingleton<GunControl>.Instance == null) return false;
            if (MonoSingleton<OptionsManager>.Instance != null && MonoSingleton<OptionsManager>.Instance.paused) return false;
            string sceneName = SceneManager.GetActiveScene().name;
            if (string.Equals(sceneName, "Main Menu", StringComparison.OrdinalIgnoreCase) || string.Equals(sceneName, "Bootstrap", StringComparison.OrdinalIgnoreCase)) return false;
            return true;
        }

        /// <summary>
        /// Runs on every active frame but does its work only once; DontDestroyOnLoad keeps the
        /// canvas, and so every pooled marker, alive across scene changes.
        /// </summary>
        private void EnsureHudCreated()
        {
            if (canvasRoot != null) return;

            canvasRoot = new GameObject("CrosshairRadarHUD");
            DontDestroyOnLoad(canvasRoot);

            Canvas canvas = canvasRoot.AddComponent(typeof(Canvas)) as Canvas;
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A screen-space overlay with sorting order 95 draws above overlay canvases whose
            // order is lower.
            canvas.sortingOrder = 95;

            CanvasScaler scaler = canvasRoot.AddComponent(typeof(CanvasScaler)) as CanvasScaler;
            // With a 1920x1080 reference and a 0.5 width/height blend, ring radius and marker
            // sizes are in reference pixels: at 3840x2160 the scale factor is 2, so a 72 radius
            // spans 144 screen pixels.
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            scaler.referenceResolution = new Vector2(1920f, 1080f);
            scaler.matchWidthOrHeight = 0.5f;

            dotSprite = BuildDotSprite();
            chevronSprite = BuildChevronSprite();
            supremeDiamondSprite = BuildSupremeDiamondSprite();
        }

        /// <summary>
        /// Fills a 64x64 texture with a white disk of radius 18 around the centre (31.5, 31.5) on a
        /// clear background, so the dot covers about 36 of the marker's 64 units across; pixel
        /// (31,31) is 0.7 from the centre and white, while corner (0,0) is 44.5 away and clear.
        /// </summary>
        private Sprite BuildDotSprite()
        {
            int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            Color[] pixels = new Color[size * size];
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    float dx = y - (size - 1) * 0.5f;
                    float dy = x - (size - 1) * 0.5f;
                    float dist = Mathf.Sqrt(dx * dx + dy * dy);
                    // SetPixels reads the array row by row from the bottom, so x picks the row
                    // (vertical) and y the column (horizontal).
                    pixels[x * size + y] = dist <= 18f ? Color.white : Color.clear;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Builds a kite that points up the texture: rows 10..54 can be lit, and the lower bound
        /// relX &gt;= absY*0.55 makes it widen from nothing to a half-width of 20 at row 21 (relX
        /// 11). Above that, the cap (44-relX)*0.62 narrows it again, to 13.6 at row 32 and to a
        /// point at row 54.
        /// </summary>
        private Sprite BuildChevronSprite()
        {
            int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            Color[] pixels = new Color[size * size];
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    float absY = Mathf.Abs(y - (size - 1) * 0.5f);
                    float relX = x - 10f;
                    bool active = relX >= 0f && relX <= 44f && absY <= (44f - relX) * 0.62f && relX >= absY * 0.55f;
                    pixels[x * size + y] = active ? Color.white : Color.clear;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// Uses Manhattan distance from the centre to draw a hollow diamond band (19 to 26) plus a
        /// solid centre (8 or less); pixel (31,31) is at 1 and lit, pixel (31,9) is at 23 and lit
        /// in the band, and pixel (31,20) is at 12 and clear.
        /// </summary>
        private Sprite BuildSupremeDiamondSprite()
        {
            int size = 64;
            Texture2D tex = new Texture2D(size, size, TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Bilinear;
            Color[] pixels = new Color[size * size];
            for (int x = 0; x < size; x++)
            {
                for (int y = 0; y < size; y++)
                {
                    float dist = Mathf.Abs(y - (size - 1) * 0.5f) + Mathf.Abs(x - (size - 1) * 0.5f);
                    bool outer = dist >= 19f && dist <= 26f;
                    bool inner = dist <= 8f;
                    pixels[x * size + y] = (outer || inner) ? Color.white : Color.clear;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        /// <summary>
        /// indexSeed matters only for Rainbow: the hue advances 0.85 per second, giving a cycle of
        /// about 1.18 s, and each index adds a 0.13 phase offset. At t=1 with seed 2 the hue is
        /// 0.85+0.26=1.11, which wraps to 0.11.
        /// </summary>
        private static Color ResolvePresetColor(RadarColorPreset preset, int indexSeed)
        {
            if (preset == RadarColorPreset.White) return new Color(1f, 1f, 1f, 1f);
            if (preset == RadarColorPreset.Yellow) return new Color(1.0f, 0.88f, 0.1f, 1f);
            if (preset == RadarColorPreset.LightYellow) return new Color(1.0f, 0.95f, 0.5f, 1f);
            if (preset == RadarColorPreset.Orange) return new Color(1.0f, 0.45f, 0.04f, 1f);
            if (preset == RadarColorPreset.Red) return new Color(1.0f, 0.1f, 0.1f, 1f);
            if (preset == RadarColorPreset.DarkRed) return new Color(0.55f, 0.03f, 0.05f, 1f);
            if (preset == RadarColorPreset.LightBlue) return new Color(0.38f, 0.82f, 1f, 1f);
            if (preset == RadarColorPreset.Cyan) return new Color(0.1f, 0.95f, 0.95f, 1f);
            if (preset == RadarColorPreset.LimeGreen) return new Color(0.2f, 1f, 0.25f, 1f);
            if (preset == RadarColorPreset.Magenta) return new Color(1.0f, 0.2f, 0.85f, 1f);
            if (preset == RadarColorPreset.Violet) return new Color(0.68f, 0.28f, 1f, 1f);

            // Fallback: Rainbow (Smooth hue cycling)
            float hue = Mathf.Repeat(Time.time * 0.85f + indexSeed * 0.13f, 1f);
            return Color.HSVToRGB(hue, 0.95f, 1f);
        }

        /// <summary>
        /// Returns 2, 1 or 0. The boss flag wins first, then the reflected class value, whose text
        /// is checked for Supreme before Greater before Lesser, and only when neither gives an
        /// answer is the enemy type name matched against two lists of substrings. A class match
        /// returns early, so the type lists never override it.
        /// </summary>
        private int GetEnemyTier(EnemyIdentifier eid)
        {
            if (eid.isBoss) return 2;

            if (enemyClassField != null)
            {
                object val = enemyClassField.GetValue(eid);
                if (val != null)
                {
                    string classStr = val.ToString();
                    if (classStr.IndexOf("Supreme", StringComparison.OrdinalIgnoreCase) >= 0) return 2;
                    if (classStr.IndexOf("Greater", StringComparison.OrdinalIgnoreCase) >= 0) return 1;
                    if (classStr.IndexOf("Lesser", StringComparison.OrdinalIgnoreCase) >= 0) return 0;
                }
            }

            // These matches are case-insensitive substring checks, so any type name that contains
            // one of the listed words is promoted, and a name matching neither list becomes tier
            // 0.
            string typeStr = eid.enemyType.ToString();
            if (typeStr.IndexOf("Prime", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Gabriel", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("V2", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Ferryman", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Leviathan", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Minotaur", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Earthmover", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("HideousMass", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Insurrectionist", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 2;
            }

            if (typeStr.IndexOf("MaliciousFace", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Cerberus", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Swordsmachine", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Mindflayer", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Virtue", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Gutterman", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Guttertank", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Turret", StringComparison.OrdinalIgnoreCase) >= 0 ||
                typeStr.IndexOf("Mannequin", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return 1;
            }

            return 0;
        }

        /// <summary>
        /// True if the reflected flag is set, or if an EnrageEffect sits on the enemy or on one of
        /// its active children; passing false to GetComponentInChildren skips inactive ones.
        /// </summary>
        private bool IsEnraged(EnemyIdentifier eid)
        {
            if (enragedField != null && enragedField.FieldType == typeof(bool))
            {
                if ((bool)enragedField.GetValue(eid)) return true;
            }
            return eid.GetComponentInChildren(typeof(EnrageEffect), false) != null;
        }

        /// <summary>
        /// Reports false when the field is missing or not a bool, so on that path a sanded enemy
        /// just keeps its tier colour.
        /// </summary>
        private bool IsSandified(EnemyIdentifier eid)
        {
            if (sandifiedField != null && sandifiedField.FieldType == typeof(bool))
            {
                return (bool)sandifiedField.GetValue(eid);
            }
            return false;
        }

        private bool IsBlessed(EnemyIdentifier eid)
        {
            if (blessedField != null && blessedField.FieldType == typeof(bool))
            {
                return (bool)blessedField.GetValue(eid);
            }
            return false;
        }

        /// <summary>
        /// Any one of four signals counts: a radiance tier above 1.001 (the small margin keeps a
        /// float equal to 1 from passing) or any of the three bool buff fields.
        /// </summary>
        private bool IsRadiant(EnemyIdentifier eid)
        {
            if (eid.radianceTier > 1.001f) return true;
            if (healthBuffField != null && healthBuffField.FieldType == typeof(bool) && (bool)healthBuffField.GetValue(eid)) return true;
            if (speedBuffField != null && speedBuffField.FieldType == typeof(bool) && (bool)speedBuffField.GetValue(eid)) return true;
            if (damageBuffField != null && damageBuffField.FieldType == typeof(bool) && (bool)damageBuffField.GetValue(eid)) return true;
            return false;
        }

        /// <summary>
        /// Averages the colours of every active condition: puppet first, then radiant, enraged,
        /// sanded and blessed. Only with no condition does it fall back to the colour for the tier.
        /// </summary>
        private Color ComputeMixedBlipColor(int tier, bool isPuppet, bool radiant, bool enraged, bool sanded, bool blessed, int indexSeed)
        {
            int matchCount = 0;
            float r = 0f, g = 0f, b = 0f;
            // baseIsWhite stays true only for a puppet with no buffs, and that case skips
            // normalisation so a dark puppet colour such as DarkRed keeps its darkness.
            bool baseIsWhite = isPuppet;

            if (isPuppet)
            {
                Color pCol = ResolvePresetColor((PuppetColor != null) ? PuppetColor.Value : RadarColorPreset.DarkRed, indexSeed);
                r += pCol.r; g += pCol.g; b += pCol.b; matchCount++;
            }
            if (radiant)
            {
                Color pCol = ResolvePresetColor((RadiantColor != null) ? RadiantColor.Value : RadarColorPreset.Rainbow, indexSeed);
                r += pCol.r; g += pCol.g; b += pCol.b; matchCount++;
                baseIsWhite = false;
            }
            if (enraged)
            {
                Color pCol = ResolvePresetColor((EnragedColor != null) ? EnragedColor.Value : RadarColorPreset.Orange, indexSeed);
                r += pCol.r; g += pCol.g; b += pCol.b; matchCount++;
                baseIsWhite = false;
            }
            if (sanded)
            {
                Color pCol = ResolvePresetColor((SandedColor != null) ? SandedColor.Value : RadarColorPreset.LightYellow, indexSeed);
                r += pCol.r; g += pCol.g; b += pCol.b; matchCount++;
                baseIsWhite = false;
            }
            if (blessed)
            {
                Color pCol = ResolvePresetColor((BlessedColor != null) ? BlessedColor.Value : RadarColorPreset.LightBlue, indexSeed);
                r += pCol.r; g += pCol.g; b += pCol.b; matchCount++;
                baseIsWhite = false;
            }

            if (matchCount > 0)
            {
                float inv = 1.0f / matchCount;
                float mr = r * inv;
                float mg = g * inv;
                float mb = b * inv;

                // Scales the average so its brightest channel becomes 1. Orange (1, 0.45, 0.04)
                // mixed with LightBlue (0.38, 0.82, 1) averages to (0.69, 0.635, 0.52), then
                // scales by 1/0.69 to roughly (1, 0.92, 0.75).
                if (!baseIsWhite)
                {
                    float peak = Mathf.Max(mr, Mathf.Max(mg, mb));
                    // A near-black average is left as is, since dividing by a peak close to zero
                    // would blow the channels up before clamping.
                    if (peak > 0.01f)
                    {
                        float scale = 1.0f / peak;
                        mr = Mathf.Clamp01(mr * scale);
                        mg = Mathf.Clamp01(mg * scale);
                        mb = Mathf.Clamp01(mb * scale);
                    }
                }
                return new Color(mr, mg, mb, 1f);
            }

            if (tier == 2) return ResolvePresetColor((SupremeColor != null) ? SupremeColor.Value : RadarColorPreset.Red, indexSeed);
            if (tier == 1) return ResolvePresetColor((GreaterColor != null) ? GreaterColor.Value : RadarColorPreset.Yellow, indexSeed);
            return ResolvePresetColor((LesserColor != null) ? LesserColor.Value : RadarColorPreset.White, indexSeed);
        }

        /// <summary>
        /// Places one pooled marker per enemy that qualifies, in scan order, and then hides any
        /// pooled markers left over from frames that had more enemies.
        /// </summary>
        private void UpdateRadarBlips()
        {
            Camera cam = Camera.main;
            if (cam == null)
            {
                HideAllBlips();
                return;
            }

            // Each setting is validated every frame, so a bad value typed in the menu only changes
            // how the radar looks and never breaks the layout maths.
            float radius = (RingRadius != null && RingRadius.Value > 5f) ? Mathf.Clamp(RingRadius.Value, 20f, 350f) : 72f;
            float blipBase = (BlipSize != null && BlipSize.Value > 2f) ? Mathf.Clamp(BlipSize.Value, 6f, 64f) : 14f;
            float maxRange = (MaxRange != null && MaxRange.Value > 5f) ? Mathf.Clamp(MaxRange.Value, 10f, 300f) : 65f;
            float alphaBase = (Opacity != null && Opacity.Value > 0.01f) ? Mathf.Clamp01(Opacity.Value) : 0.95f;

            bool hideFront = HideFrontEnemies != null && HideFrontEnemies.Value;
            bool showPuppets = TrackPuppets == null || TrackPuppets.Value;
            bool blinkSupreme = SupremeBlink == null || SupremeBlink.Value;

            Vector3 myPos = cam.transform.position;
            Vector3 fwd = cam.transform.forward;
            // Forward is flattened to the horizontal plane so looking up or down does not rotate
            // the ring; when looking straight up or down the flattened vector vanishes, and world
            // forward is used instead.
            fwd.y = 0f;
            if (fwd.sqrMagnitude < 0.001f) fwd = Vector3.forward;
            fwd.Normalize();
            // This is the clockwise perpendicular of forward: forward (0,0,1) gives right (1,0,0).
            Vector3 right = new Vector3(fwd.z, 0f, -fwd.x);

            int blipCursor = 0;
            for (int i = 0; i < cachedEnemies.Length; i++)
            {
                EnemyIdentifier eid = cachedEnemies[i];
                // Unity's null check also catches enemies destroyed since the last scan, and dead
                // or inactive enemies are skipped without using a marker.
                if (eid == null || eid.dead || !eid.gameObject.activeInHierarchy) continue;

                bool isPuppet = eid.puppet;
                if (isPuppet && !showPuppets) continue;

                Vector3 dir = eid.transform.position - myPos;
                float dist = dir.magnitude;
                // Enemies farther than the range, or closer than half a metre, get no marker.
                if (dist > maxRange || dist < 0.5f) continue;

                Vector3 dirFlat = new Vector3(dir.x, 0f, dir.z);
                // An enemy almost straight above or below has no usable horizontal direction, so
                // it is skipped instead of producing a NaN bearing.
                if (dirFlat.sqrMagnitude < 0.001f) continue;
                dirFlat.Normalize();

                float dotF = Vector3.Dot(fwd, dirFlat);
                // 0.72 is the cosine of about 44 degrees, so with this option an enemy within
                // roughly 44 degrees either side of the flattened forward gets no marker.
                if (hideFront && dotF > 0.72f) continue;

                float dotR = Vector3.Dot(right, dirFlat);
                // The angle is measured counter-clockwise from screen right, so an enemy straight
                // ahead lands at 90 degrees (top of the ring), one behind at -90 (bottom) and one
                // to the right at 0.
                float angleRad = Mathf.Atan2(dotF, dotR);
                float angleDeg = angleRad * Mathf.Rad2Deg;

                // blipCursor counts markers used so far and is separate from i, so skipped enemies
                // leave no gaps in the pool.
                RectTransform blip = GetOrCreateBlip(blipCursor);
                Image img = blipImages[blipCursor];
                blipCursor++;

                int tier = GetEnemyTier(eid);
                bool radiant = IsRadiant(eid);
                bool enraged = IsEnraged(eid);
                bool sanded = IsSandified(eid);
                bool blessed = IsBlessed(eid);

                RadarShapePreset shape;
                float scaleMult;
                // The puppet check comes before the tier checks, so a puppet always takes the
                // puppet shape and the 0.72 size whatever its tier. With base 14 the sizes are
                // 10.1 for a puppet, 18.9 for tier 2, 16.1 for tier 1 and 11.9 for tier 0.
                if (isPuppet)
                {
                    shape = (PuppetShape != null) ? PuppetShape.Value : RadarShapePreset.Dot;
                    scaleMult = 0.72f;
                }
                else if (tier == 2)
                {
                    shape = (SupremeShape != null) ? SupremeShape.Value : RadarShapePreset.HollowDiamond;
                    scaleMult = 1.35f;
                }
                else if (tier == 1)
                {
                    shape = (GreaterShape != null) ? GreaterShape.Value : RadarShapePreset.Arrow;
                    scaleMult = 1.15f;
                }
                else
                {
                    shape = (LesserShape != null) ? LesserShape.Value : RadarShapePreset.Dot;
                    scaleMult = 0.85f;
                }

                switch (shape)
                {
                    case RadarShapePreset.Arrow:
                        img.sprite = chevronSprite;
                        break;
                    case RadarShapePreset.HollowDiamond:
                        img.sprite = supremeDiamondSprite;
                        break;
                    case RadarShapePreset.Dot:
                    default:
                        img.sprite = dotSprite;
                        break;
                }

                blip.gameObject.SetActive(true);
                blip.sizeDelta = new Vector2(blipBase * scaleMult, blipBase * scaleMult);
                // The marker is anchored at screen centre, so this is an offset on the ring: an
                // enemy ahead-left gives 135 degrees and, with radius 72, lands at about (-50.9,
                // 50.9).
                blip.anchoredPosition = new Vector2(Mathf.Cos(angleRad) * radius, Mathf.Sin(angleRad) * radius);
                // The kite and diamond sprites point up (90 degrees), so rotating them by angle
                // minus 90 aims them outward along their bearing; an enemy straight ahead needs no
                // rotation. Dots are never rotated.
                blip.localEulerAngles = (shape == RadarShapePreset.Dot) ? Vector3.zero : new Vector3(0f, 0f, angleDeg - 90f);

                // Fades from full strength at zero distance to half at max range: at 32.5 m with a
                // 65 m range the factor is 0.75, giving alpha 0.95 x 0.75 = 0.71 before any pulse.
                float fadeFactor = Mathf.Lerp(1.0f, 0.5f, dist / maxRange);
                // The enemy's array index is the rainbow phase seed, so its phase can shift
                // whenever a rescan changes the order.
                Color col = ComputeMixedBlipColor(tier, isPuppet, radiant, enraged, sanded, blessed, i);

                // Only non-puppet tier 2 markers blink: the multiplier runs between 0.35 and 1 and
                // repeats about every 0.42 s, since the period of |sin(7.5t)| is pi/7.5.
                float pulse = (!isPuppet && tier == 2 && blinkSupreme) ? (0.35f + 0.65f * Mathf.Abs(Mathf.Sin(Time.time * 7.5f))) : 1.0f;
                col.a = alphaBase * fadeFactor * pulse;
                img.color = col;
            }

            // Markers past the cursor belong to no enemy this frame; checking activeSelf first
            // avoids a SetActive call on markers that are already hidden.
            for (int i = blipCursor; i < blipPool.Count; i++)
            {
                if (blipPool[i].gameObject.activeSelf) blipPool[i].gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Grows both lists together until the index exists, so any index up to the current count
        /// is valid; it relies on canvasRoot and dotSprite already existing.
        /// </summary>
        private RectTransform GetOrCreateBlip(int index)
        {
            while (blipPool.Count <= index)
            {
                GameObject go = new GameObject("RadarBlip_" + blipPool.Count);
                go.transform.SetParent(canvasRoot.transform, false);
                RectTransform rt = go.AddComponent(typeof(RectTransform)) as RectTransform;
                rt.anchorMin = new Vector2(0.5f, 0.5f);
                rt.anchorMax = new Vector2(0.5f, 0.5f);
                rt.pivot = new Vector2(0.5f, 0.5f);

                Image img = go.AddComponent(typeof(Image)) as Image;
                img.sprite = dotSprite;
                // Raycasts are turned off so the markers never catch clicks meant for UI beneath
                // them.
                img.raycastTarget = false;

                blipPool.Add(rt);
                blipImages.Add(img);
            }
            return blipPool[index];
        }

        /// <summary>
        /// Safe to call before the HUD exists, since the pool is then empty; the null check skips
        /// markers whose objects have been destroyed.
        /// </summary>
        private void HideAllBlips()
        {
            for (int i = 0; i < blipPool.Count; i++)
            {
                if (blipPool[i] != null && blipPool[i].gameObject.activeSelf) blipPool[i].gameObject.SetActive(false);
            }
        }
    }
}
