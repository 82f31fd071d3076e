/*
 * Keeps a per-weapon ammo pool in static arrays indexed by slot (0 revolver, 1 shotgun, 2 nailgun,
 * 3 railcannon, 4 rocket launcher), with static helpers that spend, add and refill ammo, pick a
 * drop chance per enemy and spawn pickup sprites. The component instance refills the pools and
 * loads pickup sprites in Awake. Each frame it then detects the nailgun alt-fire press, spends
 * that cost, opens a time window in AmmoPatches, and redraws a lazily built overlay canvas of ammo
 * bars. Configgy settings are read live every frame, so changes take effect at once. Every
 * per-slot array must keep the same five-slot order.
 */
using System;
using System.IO;
using System.Reflection;
using BepInEx;
using Configgy;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace UKammomod
{
    /// <summary>
    /// The component drives the per-frame work, while the ammo state and helpers are static so
    /// other code can call them without a reference to it.
    /// </summary>
    public class Plugin : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and holds the most recently awoken component.
        /// </summary>
        public static Plugin Instance;

        // --- CONFIGGY CONFIGURATIONS ---
        [Configgy.Configgable("Ammo - General", "Enable Ammo Mod", 0)]
        public static ConfigToggle ModEnabled = new ConfigToggle(true);

        /// <summary>
        /// Checked after the per-weapon switches in TryConsumeAmmo and UpdateHud. When on, no ammo
        /// is spent and every bar shows full with INF labels.
        /// </summary>
        [Configgy.Configgable("Ammo - General", "Unlimited Ammo (All Weapons)", 0)]
        public static ConfigToggle UnlimitedAmmo = new ConfigToggle(false);

        [Configgy.Configgable("Ammo - General", "Drop Ammo Pickups On Enemy Hurt", 0)]
        public static ConfigToggle DropAmmoBoxes = new ConfigToggle(true);

        [Configgy.Configgable("Ammo - General", "Refill On Parry & Projectile Boost", 0)]
        public static ConfigToggle RefillOnParry = new ConfigToggle(true);

        [Configgy.Configgable("Ammo - General", "Refill On Cyber Grind Wave Clear", 0)]
        public static ConfigToggle RefillOnWaveClear = new ConfigToggle(true);

        /// <summary>
        /// Each per-weapon toggle is read through IsWeaponAmmoEnabled. Turning one off makes that
        /// weapon free to fire, hides its HUD row and stops its pickups from spawning.
        /// </summary>
        [Configgy.Configgable("Ammo - Weapons", "Revolver Ammo", 0)]
        public static ConfigToggle EnableRevolver = new ConfigToggle(true);

        [Configgy.Configgable("Ammo - Weapons", "Shotgun Ammo", 0)]
        public static ConfigToggle EnableShotgun = new ConfigToggle(true);

        [Configgy.Configgable("Ammo - Weapons", "Nailgun & Sawblade Ammo", 0)]
        public static ConfigToggle EnableNailgun = new ConfigToggle(true);

        [Configgy.Configgable("Ammo - Weapons", "Railcannon Ammo", 0)]
        public static ConfigToggle EnableRailcannon = new ConfigToggle(true);

        [Configgy.Configgable("Ammo - Weapons", "Rocket Launcher Ammo", 0)]
        public static ConfigToggle EnableRocket = new ConfigToggle(true);

        [Configgy.Configgable("Ammo - HUD", "Show Ammo HUD", 0)]
        public static ConfigToggle ShowHud = new ConfigToggle(true);

        /// <summary>
        /// Clamped to 0-1 in UpdateHud and used as the alpha of the panel background.
        /// </summary>
        [Configgy.Configgable("Ammo - HUD", "Background Opacity", 0)]
        public static FloatSlider BgOpacity = new FloatSlider(0.65f, 0f, 1f);

        /// <summary>
        /// UpdateHud clamps the width to 100-800 and the height to 14-100 before laying out rows.
        /// </summary>
        [Configgy.Configgable("Ammo - HUD", "Bar Width", 0)]
        public static ConfigInputField<float> BarWidth = new ConfigInputField<float>(310f);

        [Configgy.Configgable("Ammo - HUD", "Bar Height", 0)]
        public static ConfigInputField<float> BarHeight = new ConfigInputField<float>(29f);

        /// <summary>
        /// Clamped to 0-50 in UpdateHud and used as the vertical gap between visible rows.
        /// </summary>
        [Configgy.Configgable("Ammo - HUD", "Bar Separation (Pixels 0-50)", 0)]
        public static ConfigInputField<float> BarSeparation = new ConfigInputField<float>(5f);

        /// <summary>
        /// Both offsets move the panel from the bottom-right corner of the canvas without clamping,
        /// so a negative X shifts it left and a positive Y shifts it up.
        /// </summary>
        [Configgy.Configgable("Ammo - HUD", "HUD X Offset (From Bottom-Right)", 0)]
        public static ConfigInputField<float> HudOffsetX = new ConfigInputField<float>(-15f);

        [Configgy.Configgable("Ammo - HUD", "HUD Y Offset (From Bottom-Right)", 0)]
        public static ConfigInputField<float> HudOffsetY = new ConfigInputField<float>(15f);

        /// <summary>
        /// Clamped to 0.25-3 in UpdateHud and applied to the container's X and Y scale.
        /// </summary>
        [Configgy.Configgable("Ammo - HUD", "HUD Scale", 0)]
        public static ConfigInputField<float> HudScale = new ConfigInputField<float>(0.72f);

        [Configgy.Configgable("Ammo - HUD", "Reset HUD Position & Size", 0)]
        public static ConfigButton ResetHudPos = new ConfigButton(() =>
        {
            // Writes back the same values the HUD fields start with, guarding each field against
            // null before the set.
            if (BgOpacity != null) BgOpacity.SetValue(0.65f);
            if (BarWidth != null) BarWidth.SetValue(310f);
            if (BarHeight != null) BarHeight.SetValue(29f);
            if (BarSeparation != null) BarSeparation.SetValue(5f);
            if (HudOffsetX != null) HudOffsetX.SetValue(-15f);
            if (HudOffsetY != null) HudOffsetY.SetValue(15f);
            if (HudScale != null) HudScale.SetValue(0.72f);
        });

        // --- GLOBAL AMMO POOLS ---
        public static int[] CurrentAmmo = new int[5];
        /// <summary>
        /// CurrentAmmo holds the live counts, and AddAmmo and TryConsumeAmmo keep them between 0
        /// and these maxima. Every maximum is positive, which the HUD fill-ratio division relies
        /// on.
        /// </summary>
        public static readonly int[] MaxAmmo = new int[] { 25, 75, 125, 10, 25 };
        /// <summary>
        /// Amount one pickup of that slot gives, copied onto the pickup in SpawnAmmoBox; for
        /// example, a nailgun pickup adds 30 toward its cap of 125.
        /// </summary>
        public static readonly int[] BoxAmmoAmounts = new int[] { 8, 15, 30, 3, 6 };
        /// <summary>
        /// Per-slot weights in the shared slot order, highest for the revolver and lowest for the
        /// railcannon.
        /// </summary>
        public static readonly float[] WeaponDropWeights = new float[] { 1.0f, 0.8f, 0.6f, 0.2f, 0.4f };

        /// <summary>
        /// Filled by LoadPickupSprites with either a loaded image or a drawn fallback, so every
        /// entry is non-null after loading.
        /// </summary>
        private static readonly Sprite[] PickupSprites = new Sprite[5];
        /// <summary>
        /// Set before loading starts, so any later call, such as the one in SpawnAmmoBox, returns
        /// immediately.
        /// </summary>
        private static bool _spritesLoaded = false;

        /// <summary>
        /// Used for pickup object names and for the HUD row labels.
        /// </summary>
        private static readonly string[] SlotNames = new string[] { "REVOLVER", "SHOTGUN", "NAILGUN", "RAILCANNON", "ROCKET LAUNCHER" };
        /// <summary>
        /// Fill colour of each slot's HUD bar, also used for the drawn fallback pickup icon.
        /// </summary>
        public static readonly Color[] SlotColors = new Color[] {
            new Color(0.08f, 0.56f, 0.85f, 1f), // REV: Cal Blue 2
            new Color(0.95f, 0.08f, 0.08f, 1f), // SHO: ULTRAKILL Red
            new Color(0.66f, 0.20f, 0.95f, 1f), // NAIL: Bleed Purple
            new Color(0.14f, 0.82f, 0.30f, 1f), // RAIL: Whiplash Green
            new Color(0.95f, 0.74f, 0.08f)      // ROCK: Banked Gold
        };

        // HUD Canvas & Elements
        private GameObject hudRoot;
        /// <summary>
        /// Bottom-right anchored panel holding all rows; resized, moved and scaled every frame by
        /// UpdateHud.
        /// </summary>
        private RectTransform hudContainer;
        private Image panelBgImage;

        /// <summary>
        /// Per-slot HUD references are filled together by EnsureHudCreated and indexed by slot.
        /// UpdateHud assumes all of them are set once hudRoot exists.
        /// </summary>
        private readonly GameObject[] slotRows = new GameObject[5];
        private readonly RectTransform[] rowRects = new RectTransform[5];
        private readonly Image[] rowOuterBgs = new Image[5];
        private readonly RectTransform[] fillRects = new RectTransform[5];
        private readonly Text[] leftTexts = new Text[5];
        private readonly Text[] rightTexts = new Text[5];

        // --- ALT-FIRE STATE TRACKER ---
        private bool prevFire2 = false;

        // --- INITIALIZATION ---
        private void Awake()
        {
            // Instance is set first, then every slot is filled to MaxAmmo, then the sprites are
            // loaded so pickups spawned later find them ready.
            Instance = this;
            RefillAllAmmo();
            LoadPickupSprites();
        }

        private void Update()
        {
            // Alt-fire handling runs before the HUD update, so an ammo spend shows on the bars in
            // the same frame.
            HandleNailgunAltFire();
            UpdateHud();
        }

        private void HandleNailgunAltFire()
        {
            // A missing InputManager counts as the button not being pressed.
            bool fire2Pressed = (InputManager.Instance != null && InputManager.Instance.InputSource.Fire2.IsPressed);
            // Only the frame where the button goes from up to down counts, so holding it spends
            // ammo once rather than every frame.
            if (fire2Pressed && !prevFire2)
            {
                // Alt-fire pressed just now!
                if (GunControl.Instance != null && GunControl.Instance.currentWeapon != null)
                {
                    // Acts only when the held weapon has a Nailgun component whose altVersion is
                    // false; any other weapon leaves the AmmoPatches fields untouched.
                    Nailgun ng = GunControl.Instance.currentWeapon.GetComponent(typeof(Nailgun)) as Nailgun;
                    if (ng != null && !ng.altVersion)
                    {
                        // Try to consume 20 ammo for the alt-fire sawblade throw
                        AmmoPatches.AltFireAllowed = TryConsumeAmmo(2, AmmoPatches.NailgunAltFireCost);
                        // Grant a 0.75s window for the attack prefix, animation event & execution patches to run
                        AmmoPatches.AltFireFreeUntil = Time.time + 0.75f;
                    }
                }
            }
            // Stored every frame, including frames with no weapon held, so the press-edge check
            // stays accurate.
            prevFire2 = fire2Pressed;
        }

        private void OnDestroy()
        {
            // The HUD root survives scene loads, so it is removed here together with the
            // component.
            if (hudRoot != null) UnityEngine.Object.Destroy(hudRoot);
        }

        // --- GRAPHICS & SPRITE LOADER ---
        private static void LoadPickupSprites()
        {
            // Loading runs at most once per session.
            if (_spritesLoaded) return;
            _spritesLoaded = true;

            // Loads the image conversion assembly if it can and looks LoadImage up by name, so no
            // compile-time reference is needed. A failed assembly load is ignored, and a null
            // method makes every slot use the drawn fallback.
            try { Assembly.Load("UnityEngine.ImageConversionModule"); } catch { }
            MethodInfo miLoadImage = AccessTools.Method("UnityEngine.ImageConversion:LoadImage", new Type[] { typeof(Texture2D), typeof(byte[]) });

            // Keyword i belongs to slot i. Any file whose name contains the keyword, in any case,
            // and has one of these extensions is a candidate.
            string[] keywords = new string[] { "Revolver", "Shotgun", "Nailgun", "Railcannon", "Rocket" };
            string[] exts = new string[] { ".png", ".jpg", ".jpeg", ".webp" };

            string pluginsDir = Paths.PluginPath;
            for (int i = 0; i < 5; i++)
            {
                Sprite loaded = null;
                try
                {
                    if (miLoadImage != null && Directory.Exists(pluginsDir))
                    {
                        // The whole plugin tree is listed again for each slot, and the first
                        // listed file that matches and decodes wins. A file whose name holds two
                        // keywords can serve both slots.
                        string[] allFiles = Directory.GetFiles(pluginsDir, "*.*", SearchOption.AllDirectories);
                        for (int f = 0; f < allFiles.Length; f++)
                        {
                            string fName = Path.GetFileName(allFiles[f]);
                            string ext = Path.GetExtension(fName).ToLowerInvariant();
                            bool isImage = false;
                            for (int e = 0; e < exts.Length; e++) if (ext == exts[e]) isImage = true;
                            if (!isImage) continue;

                            if (fName.IndexOf(keywords[i], StringComparison.OrdinalIgnoreCase) >= 0)
                            {
                                byte[] bytes = File.ReadAllBytes(allFiles[f]);
                                // LoadImage replaces this texture's size and contents with the
                                // decoded image. It returns false when the bytes can't be decoded,
                                // and the search then continues with the next file.
                                Texture2D tex = new Texture2D(2, 2, TextureFormat.RGBA32, false);
                                
                                if ((bool)miLoadImage.Invoke(null, new object[] { tex, bytes }))
                                {
                                    // Key out dark background pixels to transparency
                                    Color32[] pixels = tex.GetPixels32();
                                    for (int p = 0; p < pixels.Length; p++)
                                    {
                                        Color32 c = pixels[p];
                                        // A pixel becomes fully transparent only when all three
                                        // channels are below 25 out of 255. For example, (20, 10,
                                        // 24) is cleared but (20, 30, 10) is kept.
                                        if (c.r < 25 && c.g < 25 && c.b < 25)
                                        {
                                            pixels[p] = new Color32(0, 0, 0, 0);
                                        }
                                    }
                                    tex.SetPixels32(pixels);
                                    tex.filterMode = FilterMode.Bilinear;
                                    // Apply uploads the edited pixels; without it the keyed
                                    // transparency would not appear.
                                    tex.Apply();

                                    // Using the longer side as pixels-per-unit makes the sprite
                                    // one world unit on that side; for example, a 512x256 image
                                    // becomes 1 by 0.5 units.
                                    float sizeMax = Mathf.Max(tex.width, tex.height);
                                    loaded = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f), sizeMax);
                                    break;
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A read or decode error is logged only for that slot, which then falls back
                    // to the drawn icon; the other slots still load.
                    UnityEngine.Debug.LogWarning("[UKammomod] Could not load sprite for " + keywords[i] + ": " + ex.Message);
                }

                // Fallback to procedural weapon icon if file not found or image loading failed
                PickupSprites[i] = loaded != null ? loaded : CreateProceduralWeaponSprite(i, SlotColors[i]);
            }
        }

        /// <summary>
        /// Draws a 128x128 single-colour icon on a transparent background by testing every pixel
        /// against shapes defined around the centre. With 128 pixels per unit the sprite is one
        /// world unit square, like a loaded image.
        /// </summary>
        private static Sprite CreateProceduralWeaponSprite(int slot, Color col)
        {
            int W = 128;
            Texture2D tex = new Texture2D(W, W, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[W * W];
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Color.clear;

            // 45 degree rotation
            float angle = 45f * Mathf.Deg2Rad;
            float cos = Mathf.Cos(angle);
            float sin = Mathf.Sin(angle);

            for (int y = 0; y < W; y++)
            {
                for (int x = 0; x < W; x++)
                {
                    float dx = x - 64f;
                    float dy = y - 64f;

                    // rx and ry are the pixel offset rotated by 45 degrees, so shapes laid out
                    // along ry run diagonally across the texture.
                    float rx = dx * cos + dy * sin;
                    float ry = -dx * sin + dy * cos;

                    if (slot == 0) // Revolver: Angled pistol (cylinder + grip + trigger + hammer)
                    {
                        if (Mathf.Abs(rx) <= 16f && ry >= -42f && ry <= -37f) pixels[y * W + x] = col; // Hammer
                        else if (Mathf.Abs(rx) <= 14f && ry >= -34f && ry <= 14f) pixels[y * W + x] = col; // Grip
                        else if (ry > 17f && ry <= 42f) // Tapered barrel
                        {
                            // t runs from 0 to 1 along the barrel, and the half-width eases from
                            // 14 to 5 with t squared. At ry 29.5, t is 0.5, so the half-width is
                            // 14 - 9 * 0.25 = 11.75.
                            float t = (ry - 17f) / 25f;
                            float barrelHW = Mathf.Lerp(14f, 5f, t * t);
                            if (Mathf.Abs(rx) <= barrelHW) pixels[y * W + x] = col;
                        }
                    }
                    else if (slot == 1) // Shotgun: Double-barrel shotgun with pump
                    {
                        if (Mathf.Abs(rx) <= 18f && ry >= -42f && ry <= -36f) pixels[y * W + x] = col; // Stock
                        else if (Mathf.Abs(rx) <= 15f && ry >= -36f && ry <= -22f) pixels[y * W + x] = col; // Grip
                        else if (Mathf.Abs(rx) <= 15f && ry >= -19f && ry <= 42f) pixels[y * W + x] = col; // Double barrel
                    }
                    else if (slot == 2) // Nailgun: Heavy drill with rear handle, angled nails, and side battery
                    {
                        // The drill disc is centred at offset (-10, +10) in unrotated coordinates,
                        // not in the rotated frame.
                        float cx = dx + 10f;
                        float cy = dy - 10f;
                        float dist = Mathf.Sqrt(cx * cx + cy * cy);
                        float ang = Mathf.Atan2(cy, cx);
                        // localAng is the position within one of 16 equal angular sectors, from 0
                        // to 1. The outer radius therefore ramps from 26 to 34 across each sector
                        // and drops back, giving a toothed edge.
                        float localAng = (ang + Mathf.PI) / (2f * Mathf.PI) * 16f % 1f;
                        float outerR = 26f + localAng * 8f;
                        // Drill heart
                        if (dist >= 8f && dist <= outerR) pixels[y * W + x] = col;
                        // Rear handle grip
                        float hRx = (dx - 18f) * cos + (dy + 14f) * sin;
                        float hRy = -(dx - 18f) * sin + (dy + 14f) * cos;
                        if (Mathf.Abs(hRx) <= 9f && hRy >= 30f && hRy <= 35f) pixels[y * W + x] = col;
                        // Battery box rail
                        else if (Mathf.Abs(hRx) <= 3.5f && hRy >= -34f && hRy <= 30f) pixels[y * W + x] = col;
                    }
                    else if (slot == 3) // Railcannon: Spoked cylinder battery with target focus lens
                    {
                        float distRC = Mathf.Sqrt(dx * dx + dy * dy);
                        float angRC = Mathf.Atan2(dy, dx);
                        // Outer spoked cylinder ring
                        if (distRC >= 34f && distRC <= 44f) pixels[y * W + x] = col;
                        // Inner crystal ring
                        else if (distRC >= 22f && distRC <= 29f) pixels[y * W + x] = col;
                        // Core target lens
                        else if (distRC <= 10f) pixels[y * W + x] = col;
                        // Three connecting spokes
                        for (int s = 0; s < 3; s++)
                        {
                            // Spokes point at 90, 210 and 330 degrees and cover pixels within 14
                            // degrees of each, between radii 12 and 42. They are painted whatever
                            // the ring tests above decided.
                            float spokeAng = (90f * Mathf.Deg2Rad) + s * (120f * Mathf.Deg2Rad);
                            float angDiff = Mathf.Abs(Mathf.DeltaAngle(angRC * Mathf.Rad2Deg, spokeAng * Mathf.Rad2Deg));
                            if (distRC >= 12f && distRC <= 42f && angDiff <= 14f) pixels[y * W + x] = col;
                        }
                    }
                    else if (slot == 4) // Rocket Launcher: Sleek tactical rocket
                    {
                        // Sleek rear main tail
                        if (Mathf.Abs(rx) <= 11f && ry >= -26f && ry <= 18f) pixels[y * W + x] = col;
                        // Main tapered warhead cone
                        else if (ry > 21f && ry <= 44f)
                        {
                            // The cone's half-width falls linearly from 11 at ry 21 to 0 at ry 44.
                            float coneHW = 11f * (1f - ((ry - 21f) / 23f));
                            if (Mathf.Abs(rx) <= coneHW) pixels[y * W + x] = col;
                        }
                        // Two elegant angled tail fins
                        else if (ry >= -40f && ry <= -12f && Mathf.Abs(rx) > 13f && Mathf.Abs(rx) <= 24f)
                        {
                            // Keeps only pixels below a sloped line, so each fin narrows toward
                            // its tip. At |rx| 13 the fin reaches up to ry -12, but at |rx| 24
                            // only to -12 - 11 * 1.1 = -24.1.
                            if (ry <= -12f - (Mathf.Abs(rx) - 13f) * 1.1f) pixels[y * W + x] = col;
                        }
                    }
                }
            }

            tex.SetPixels(pixels);
            tex.filterMode = FilterMode.Bilinear;
            tex.Apply();
            return Sprite.Create(tex, new Rect(0, 0, W, W), new Vector2(0.5f, 0.5f), W);
        }

        // --- PUBLIC API ---
        public static bool IsWeaponAmmoEnabled(int slot)
        {
            // A null toggle counts as enabled. With the master switch off every slot reports
            // disabled, and slots outside 0-4 are always disabled.
            if (ModEnabled != null && !ModEnabled.Value) return false;
            switch (slot)
            {
                case 0: return EnableRevolver == null || EnableRevolver.Value;
                case 1: return EnableShotgun == null || EnableShotgun.Value;
                case 2: return EnableNailgun == null || EnableNailgun.Value;
                case 3: return EnableRailcannon == null || EnableRailcannon.Value;
                case 4: return EnableRocket == null || EnableRocket.Value;
            }
            return false;
        }

        public static void RefillAllAmmo()
        {
            for (int i = 0; i < 5; i++) CurrentAmmo[i] = MaxAmmo[i];
        }

        public static void AddAmmo(int slot, int amount)
        {
            // Out-of-range slots and non-positive amounts do nothing. The result is capped at the
            // maximum, so 20 revolver ammo plus 8 gives 25, not 28.
            if (slot < 0 || slot >= 5 || amount <= 0) return;
            CurrentAmmo[slot] = Mathf.Clamp(CurrentAmmo[slot] + amount, 0, MaxAmmo[slot]);
        }

        public static int GetCurrentSlotIndex()
        {
            // Returns -1 when no weapon is held or the held one matches none of the listed
            // components.
            if (GunControl.Instance == null || GunControl.Instance.currentWeapon == null) return -1;

            GameObject current = GunControl.Instance.currentWeapon;
            if (current.GetComponent(typeof(Revolver)) != null) return 0;
            // ShotgunHammer shares the shotgun pool. The checks run in slot order and the first
            // match wins.
            if (current.GetComponent(typeof(Shotgun)) != null || current.GetComponent(typeof(ShotgunHammer)) != null) return 1;
            if (current.GetComponent(typeof(Nailgun)) != null) return 2;
            if (current.GetComponent(typeof(Railcannon)) != null) return 3;
            if (current.GetComponent(typeof(RocketLauncher)) != null) return 4;
            return -1;
        }

        public static bool TryConsumeAmmo(int slot, int amount = 1)
        {
            // Returns true without spending when the slot is disabled, ammo is unlimited or the
            // amount is zero or less. The disabled case also covers out-of-range slots, so the
            // array is never indexed with them.
            if (!IsWeaponAmmoEnabled(slot)) return true;
            if (UnlimitedAmmo != null && UnlimitedAmmo.Value) return true;
            if (amount <= 0) return true;
            // Spending is all or nothing: with 12 nailgun ammo, a cost of 20 returns false and
            // leaves 12, while a cost of 1 leaves 11.
            if (CurrentAmmo[slot] < amount) return false;
            CurrentAmmo[slot] = Mathf.Max(0, CurrentAmmo[slot] - amount);
            return true;
        }

        public static float GetEnemyDropChance(EnemyIdentifier eid)
        {
            // Tiers are checked in order and the first hit decides: a missing identifier gives
            // 0.25, a boss or any radiance gives 1.0, the listed tough types 0.75, the mid types
            // 0.5, and everything else 0.25.
            if (eid == null) return 0.25f;
            if (eid.isBoss) return 1.00f;
            if (eid.radianceTier > 0f) return 1.00f;
            
            // The radiant field is looked up by name and read only if it exists as a bool;
            // otherwise this test is skipped.
            FieldInfo fRad = AccessTools.Field(typeof(EnemyIdentifier), "radiant");
            if (fRad != null && fRad.FieldType == typeof(bool) && (bool)fRad.GetValue(eid)) return 1.00f;

            // Matching uses case-insensitive substrings of the enemy type name. Any name
            // containing Prime is therefore caught before the lower tiers, and V2 matches any name
            // containing those two characters.
            string name = eid.enemyType.ToString();
            if (name.IndexOf("Prime", StringComparison.OrdinalIgnoreCase) >= 0) return 1.00f;
            if (name.IndexOf("Mindflayer", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Swordsmachine", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Ferryman", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("HideousMass", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Insurrectionist", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Gutterman", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Guttertank", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("V2", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Gabriel", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Leviathan", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Minotaur", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Earthmover", StringComparison.OrdinalIgnoreCase) >= 0) return 0.75f;
            if (name.IndexOf("MaliciousFace", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Cerberus", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Virtue", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Turret", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Stalker", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Idol", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Mannequin", StringComparison.OrdinalIgnoreCase) >= 0
             || name.IndexOf("Schism", StringComparison.OrdinalIgnoreCase) >= 0) return 0.50f;
            return 0.25f;
        }

        public static void SpawnAmmoBox(Vector3 pos, int slot)
        {
            // Builds the pickup from plain objects: a sprite raised 1.1 units above the given
            // point, a black copy behind it as an outline, and an AmmoBoxPickup carrying the slot
            // and its box amount. Disabled or out-of-range slots spawn nothing.
            if (slot < 0 || slot >= 5 || !IsWeaponAmmoEnabled(slot)) return;
            // Makes sure PickupSprites is filled even if this runs before Awake; after the first
            // load this call returns at once.
            LoadPickupSprites();

            GameObject box = new GameObject("AmmoPickup_" + SlotNames[slot]);
            box.transform.position = pos + Vector3.up * 1.1f;
            box.transform.localScale = new Vector3(1.15f, 1.15f, 1.15f);
            box.layer = 2; // Ignore Raycast

            SpriteRenderer sr = (SpriteRenderer)box.AddComponent(typeof(SpriteRenderer));
            sr.sprite = PickupSprites[slot];
            sr.sortingOrder = 10;

            GameObject outline = new GameObject("Outline");
            outline.transform.SetParent(box.transform, false);
            outline.transform.localPosition = Vector3.zero;
            // The outline copy is 12 percent larger in X and Y and has a lower sorting order, so
            // only its black rim shows around the main sprite.
            outline.transform.localScale = new Vector3(1.12f, 1.12f, 1.0f);
            SpriteRenderer outlineSr = (SpriteRenderer)outline.AddComponent(typeof(SpriteRenderer));
            outlineSr.sprite = PickupSprites[slot];
            outlineSr.color = Color.black;
            outlineSr.sortingOrder = 9;

            AmmoBoxPickup pickup = (AmmoBoxPickup)box.AddComponent(typeof(AmmoBoxPickup));
            pickup.Slot = slot;
            pickup.Amount = BoxAmmoAmounts[slot];
        }

        // --- HUD GRAPHICS EDITOR ---
        private static Sprite _chamferBarSprite = null;
        private static Sprite _roundedPanelSprite = null;

        /// <summary>
        /// Draws and caches, once, a 256x64 white bar with all four corners cut at 45 degrees. A
        /// pixel is cleared when its horizontal plus vertical distance to a corner is under 8, so
        /// (3, 4) from the bottom-left is cleared but (4, 4) is kept.
        /// </summary>
        private static Sprite GetChamferBarSprite()
        {
            if (_chamferBarSprite != null) return _chamferBarSprite;
            int w = 256, h = 64, chamfer = 8;
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    bool cutTL = x + (h - 1 - y) < chamfer;
                    bool cutTR = w - 1 - x + (h - 1 - y) < chamfer;
                    bool cutBL = x + y < chamfer;
                    bool cutBR = w - 1 - x + y < chamfer;
                    pixels[y * w + x] = (cutTL || cutTR || cutBL || cutBR) ? Color.clear : Color.white;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            // The 10-pixel border makes sliced Images keep the cut corners unstretched when the
            // bar is resized.
            _chamferBarSprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(10, 10, 10, 10));
            return _chamferBarSprite;
        }

        /// <summary>
        /// Draws and caches, once, a 64x64 white square with corners rounded to radius 12. dx and
        /// dy measure how far a pixel lies into a corner zone, and the pixel stays only within the
        /// radius. Pixel (0, 0) gives 12 and 12, and 288 &gt; 144, so it is cleared; (6, 6) gives 6
        /// and 6, and 72 &lt;= 144, so it is kept.
        /// </summary>
        private static Sprite GetRoundedPanelSprite()
        {
            if (_roundedPanelSprite != null) return _roundedPanelSprite;
            int w = 64, h = 64, radius = 12;
            Texture2D tex = new Texture2D(w, h, TextureFormat.RGBA32, false);
            Color[] pixels = new Color[w * h];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int dx = 0, dy = 0;
                    if (x < radius) dx = radius - x;
                    else if (x >= w - radius) dx = x - (w - radius - 1);
                    if (y < radius) dy = radius - y;
                    else if (y >= h - radius) dy = y - (h - radius - 1);
                    bool inRound = (dx * dx + dy * dy <= radius * radius);
                    pixels[y * w + x] = inRound ? Color.white : Color.clear;
                }
            }
            tex.SetPixels(pixels);
            tex.Apply();
            // The 14-pixel border keeps the rounded corners at fixed size when the panel is
            // stretched.
            _roundedPanelSprite = Sprite.Create(tex, new Rect(0, 0, w, h), new Vector2(0.5f, 0.5f), 100f, 0, SpriteMeshType.FullRect, new Vector4(14, 14, 14, 14));
            return _roundedPanelSprite;
        }

        private static Font FindUltrakillFont()
        {
            // Searches every loaded Font, including ones not placed in a scene, and takes the
            // first whose name contains VCR. If none matches, the engine's built-in Arial is used.
            Font[] allFonts = Resources.FindObjectsOfTypeAll(typeof(Font)) as Font[];
            for (int i = 0; i < allFonts.Length; i++)
            {
                if (allFonts[i] != null && allFonts[i].name.IndexOf("VCR", StringComparison.OrdinalIgnoreCase) >= 0) return allFonts[i];
            }
            return Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        }

        private static bool IsInActiveGameplay()
        {
            // True only when the player movement and gun controller exist, the game isn't paused,
            // and the scene is neither the main menu nor the bootstrap scene.
            if (NewMovement.Instance == null || GunControl.Instance == null) return false;
            if (OptionsManager.Instance != null && OptionsManager.Instance.paused) return false;
            string scene = SceneManager.GetActiveScene().name;
            return !string.Equals(scene, "Main Menu", StringComparison.OrdinalIgnoreCase) && !string.Equals(scene, "Bootstrap", StringComparison.OrdinalIgnoreCase);
        }

        private void EnsureHudCreated()
        {
            // The HUD tree is built once; later calls return here while hudRoot exists. The root
            // is kept across scene loads and destroyed only in OnDestroy.
            if (hudRoot != null) return;

            hudRoot = new GameObject("UKAmmoModHUD");
            UnityEngine.Object.DontDestroyOnLoad(hudRoot);

            Canvas cv = (Canvas)hudRoot.AddComponent(typeof(Canvas));
            cv.renderMode = RenderMode.ScreenSpaceOverlay;
            cv.sortingOrder = 50;

            // Scales the canvas from a 1920x1080 reference, weighting width and height equally, so
            // HUD sizes and offsets are in reference pixels.
            CanvasScaler cs = (CanvasScaler)hudRoot.AddComponent(typeof(CanvasScaler));
            cs.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            cs.referenceResolution = new Vector2(1920f, 1080f);
            cs.matchWidthOrHeight = 0.5f;

            GameObject container = new GameObject("Container");
            container.transform.SetParent(hudRoot.transform, false);
            hudContainer = (RectTransform)container.AddComponent(typeof(RectTransform));
            // With the anchor and pivot at the bottom-right corner, anchoredPosition is an offset
            // from that corner and the panel grows up and to the left.
            hudContainer.anchorMin = new Vector2(1f, 0f);
            hudContainer.anchorMax = new Vector2(1f, 0f);
            hudContainer.pivot = new Vector2(1f, 0f);

            panelBgImage = (Image)container.AddComponent(typeof(Image));
            panelBgImage.sprite = GetRoundedPanelSprite();
            panelBgImage.type = Image.Type.Sliced;
            panelBgImage.color = new Color(0.05f, 0.05f, 0.05f, 0.65f);

            Font ukFont = FindUltrakillFont();
            Sprite chamferSpr = GetChamferBarSprite();

            for (int i = 0; i < 5; i++)
            {
                GameObject row = new GameObject(string.Format("Row_{0}", i));
                row.transform.SetParent(hudContainer, false);
                slotRows[i] = row;

                RectTransform rr = (RectTransform)row.AddComponent(typeof(RectTransform));
                // Rows hang from the container's top centre; UpdateHud stacks them downward using
                // negative Y.
                rr.anchorMin = new Vector2(0.5f, 1f);
                rr.anchorMax = new Vector2(0.5f, 1f);
                rr.pivot = new Vector2(0.5f, 1f);
                rowRects[i] = rr;

                Image outerBg = (Image)row.AddComponent(typeof(Image));
                outerBg.sprite = chamferSpr;
                outerBg.type = Image.Type.Sliced;
                outerBg.color = new Color(0.12f, 0.12f, 0.12f, 0.9f);
                rowOuterBgs[i] = outerBg;

                GameObject fillObj = new GameObject("Fill");
                fillObj.transform.SetParent(row.transform, false);
                RectTransform fr = (RectTransform)fillObj.AddComponent(typeof(RectTransform));
                // The fill stretches over the whole row with zero offsets. UpdateHud shortens it
                // by moving anchorMax.x to the ammo fraction, so the bar stays pinned to the left
                // edge.
                fr.anchorMin = new Vector2(0f, 0f);
                fr.anchorMax = new Vector2(1f, 1f);
                fr.pivot = new Vector2(0f, 0.5f);
                fr.offsetMin = Vector2.zero;
                fr.offsetMax = Vector2.zero;
                fillRects[i] = fr;

                Image fillImg = (Image)fillObj.AddComponent(typeof(Image));
                fillImg.sprite = chamferSpr;
                fillImg.type = Image.Type.Sliced;
                fillImg.color = SlotColors[i];

                GameObject lblObj = new GameObject("LeftText");
                lblObj.transform.SetParent(row.transform, false);
                RectTransform lr = (RectTransform)lblObj.AddComponent(typeof(RectTransform));
                lr.anchorMin = Vector2.zero;
                lr.anchorMax = Vector2.one;
                lr.offsetMin = new Vector2(12f, 0f);
                lr.offsetMax = new Vector2(-12f, 0f);
                Text lText = (Text)lblObj.AddComponent(typeof(Text));
                lText.font = ukFont;
                lText.fontSize = 17;
                lText.fontStyle = FontStyle.Normal;
                lText.alignment = TextAnchor.MiddleLeft;
                lText.color = Color.black;
                // Shows the maximum until the first UpdateHud call rewrites it.
                lText.text = string.Format("{0} {1}", SlotNames[i], MaxAmmo[i]);
                leftTexts[i] = lText;

                GameObject rblObj = new GameObject("RightText");
                rblObj.transform.SetParent(row.transform, false);
                // The right label covers the same area as the left one, with the same 12-pixel
                // margins, but is right-aligned so the two texts share the row.
                RectTransform rrl = (RectTransform)rblObj.AddComponent(typeof(RectTransform));
                rrl.anchorMin = Vector2.zero;
                rrl.anchorMax = Vector2.one;
                rrl.offsetMin = new Vector2(12f, 0f);
                rrl.offsetMax = new Vector2(-12f, 0f);
                Text rText = (Text)rblObj.AddComponent(typeof(Text));
                rText.font = ukFont;
                rText.fontSize = 17;
                rText.fontStyle = FontStyle.Normal;
                rText.alignment = TextAnchor.MiddleRight;
                rText.color = Color.black;
                rightTexts[i] = rText;
            }
        }

        private void UpdateHud()
        {
            // Hidden whenever the master switch or the HUD toggle is off, or gameplay isn't
            // active. The HUD is built only the first time it has to be shown.
            bool showHud = (ModEnabled == null || ModEnabled.Value)
                        && (ShowHud == null || ShowHud.Value)
                        && IsInActiveGameplay();

            if (!showHud)
            {
                if (hudRoot != null && hudRoot.activeSelf) hudRoot.SetActive(false);
                return;
            }

            EnsureHudCreated();
            if (!hudRoot.activeSelf) hudRoot.SetActive(true);

            // Live HUD Updates
            float bgOp = (BgOpacity != null) ? Mathf.Clamp01(BgOpacity.Value) : 0.65f;
            if (panelBgImage != null) panelBgImage.color = new Color(0.05f, 0.05f, 0.05f, bgOp);

            float bw = (BarWidth != null) ? Mathf.Clamp(BarWidth.Value, 100f, 800f) : 310f;
            float bh = (BarHeight != null) ? Mathf.Clamp(BarHeight.Value, 14f, 100f) : 29f;
            float rg = (BarSeparation != null) ? Mathf.Clamp(BarSeparation.Value, 0f, 50f) : 5f;
            float ox = (HudOffsetX != null) ? HudOffsetX.Value : -15f;
            float oy = (HudOffsetY != null) ? HudOffsetY.Value : 15f;
            float sc = (HudScale != null) ? Mathf.Clamp(HudScale.Value, 0.25f, 3.0f) : 0.72f;

            float panelPad = 8f;
            int activeCount = 0;
            // Row visibility follows the per-weapon toggles, and if every toggle is off the whole
            // container is hidden.
            for (int i = 0; i < 5; i++)
            {
                bool isEnabled = IsWeaponAmmoEnabled(i);
                slotRows[i].SetActive(isEnabled);
                if (isEnabled) activeCount++;
            }

            if (activeCount == 0)
            {
                hudContainer.gameObject.SetActive(false);
                return;
            }
            hudContainer.gameObject.SetActive(true);

            // Panel height is the rows plus the gaps between them plus padding at both ends. With
            // five rows of height 29, gap 5 and padding 8, that is 145 + 20 + 16 = 181, and the
            // width is 310 + 16 = 326.
            float totalH = (activeCount * bh) + (Mathf.Max(0, activeCount - 1) * rg) + panelPad * 2f;
            hudContainer.sizeDelta = new Vector2(bw + panelPad * 2f, totalH);
            hudContainer.anchoredPosition = new Vector2(ox, oy);
            hudContainer.localScale = new Vector3(sc, sc, 1f);

            int currentSlot = GetCurrentSlotIndex();
            bool unlimited = (UnlimitedAmmo != null && UnlimitedAmmo.Value);

            // curY walks down from the top padding, so with the defaults the visible rows start at
            // -8, -42, -76 and so on; hidden rows take no space.
            float curY = -panelPad;
            for (int i = 0; i < 5; i++)
            {
                if (!slotRows[i].activeSelf) continue;

                rowRects[i].sizeDelta = new Vector2(bw, bh);
                rowRects[i].anchoredPosition = new Vector2(0f, curY);
                curY -= (bh + rg);

                // Fill fraction: 15 of 75 shotgun ammo gives 0.2. With unlimited ammo the bars are
                // always full.
                float ratio = unlimited ? 1f : Mathf.Clamp01((float)CurrentAmmo[i] / MaxAmmo[i]);
                fillRects[i].anchorMax = new Vector2(ratio, 1f);

                bool isActive = (i == currentSlot);
                // The held weapon's row is drawn lighter, overriding the colour given when the row
                // was built.
                rowOuterBgs[i].color = isActive ? new Color(0.22f, 0.22f, 0.22f, 0.95f) : new Color(0.10f, 0.10f, 0.10f, 0.85f);

                // Both labels read INF when unlimited ammo is on; otherwise they show the current
                // count and /maximum.
                leftTexts[i].text = unlimited ? string.Format("{0} INF", SlotNames[i]) : string.Format("{0} {1}", SlotNames[i], CurrentAmmo[i]);
                rightTexts[i].text = unlimited ? "/INF" : string.Format("/{0}", MaxAmmo[i]);
            }
        }
    }
}
