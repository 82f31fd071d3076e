/*
 * A Unity component that swaps the weapon in the player's hand between its standard and alternate
 * prefab when a configurable key is pressed, and draws a small key icon on the game's HUD. Each
 * frame, Update hides the icon outside live, unpaused play, builds the icon once a suitable canvas
 * exists, re-lays it out from the settings, and starts a swap on a fresh key press. A swap works
 * out a saved-preference key and target state from the held weapon's components and then runs a
 * coroutine. The coroutine finds the matching prefab among GunSetter's asset references, puts a
 * new instance into the same GunControl slot, and records the choice in PrefsManager. The
 * isSwapping flag, which the coroutine owns, blocks a second swap until the first one finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Configgy;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;

namespace VariantSwap
{
    /// <summary>
    /// Component whose static Configgy fields show up in the settings menu under the General and
    /// HUD sections and are read live every frame, so changes take effect without a restart.
    /// </summary>
    public class VariantSwap : MonoBehaviour
    {
        [Configgy.Configgable("VariantSwap - General", "Enable VariantSwap")]
        public static ConfigToggle ModEnabled = new ConfigToggle(true);

        [Configgy.Configgable("VariantSwap - General", "Swap Keybind")]
        public static ConfigKeybind SwapKey = new ConfigKeybind(KeyCode.T);

        [Configgy.Configgable("VariantSwap - HUD", "Show Keybind HUD")]
        public static ConfigToggle ShowHud = new ConfigToggle(true);

        /// <summary>
        /// The values array and the label array line up by index, and the default index 0 selects
        /// BottomRight.
        /// </summary>
        [Configgy.Configgable("VariantSwap - HUD", "Anchor Position")]
        public static ConfigDropdown<HudAnchorCorner> HudAnchor = new ConfigDropdown<HudAnchorCorner>(
            new HudAnchorCorner[]
            {
                HudAnchorCorner.BottomRight, 
                HudAnchorCorner.BottomLeft, 
                HudAnchorCorner.TopRight, 
                HudAnchorCorner.TopLeft, 
                HudAnchorCorner.Center
            },
            new string[] { "Bottom Right", "Bottom Left", "Top Right", "Top Left", "Center" },
            0);

        [Configgy.Configgable("VariantSwap - HUD", "Size")]
        public static ConfigInputField<float> HudSize = new ConfigInputField<float>(54f);

        [Configgy.Configgable("VariantSwap - HUD", "X Offset")]
        public static ConfigInputField<float> HudXOffset = new ConfigInputField<float>(-24f);

        [Configgy.Configgable("VariantSwap - HUD", "Y Offset")]
        public static ConfigInputField<float> HudYOffset = new ConfigInputField<float>(165f);

        [Configgy.Configgable("VariantSwap - HUD", "Background Opacity (0 to 1)")]
        public static ConfigInputField<float> BgOpacity = new ConfigInputField<float>(0.72f);

        /// <summary>
        /// Set in Awake, so it points at the most recently woken instance.
        /// </summary>
        public static VariantSwap Instance { get; private set; }

        /// <summary>
        /// True from the start to the end of SwapRoutine, including its early exits, so Update
        /// can't start overlapping swaps.
        /// </summary>
        private bool isSwapping;

        // HUD UI elements
        private GameObject hudRoot;
        /// <summary>
        /// hudRect and bgImage are created together with hudRoot and are only used once hudRoot
        /// exists.
        /// </summary>
        private RectTransform hudRect;
        private UnityEngine.UI.Image bgImage;
        /// <summary>
        /// normalSprite and pressedSprite are regenerated as a pair by RebuildOctagonSprites.
        /// </summary>
        private Sprite normalSprite;
        private Sprite pressedSprite;
        /// <summary>
        /// The starting value -1 can never equal a clamped opacity in the 0..1 range, so the first
        /// layout pass always builds the sprites.
        /// </summary>
        private float cachedOpacity = -1f;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            // Hides the icon, but doesn't destroy it, whenever the mod is off or play isn't
            // active, and skips swap input in those states too.
            if (!ModEnabled.Value || !IsInActiveGameplay())
            {
                if (hudRoot != null && hudRoot.activeSelf) hudRoot.SetActive(false);
                return;
            }

            // Called every frame because creation can fail while no canvas is available yet, and
            // then it is retried on the next frame.
            EnsureHudExists();

            if (hudRoot != null)
            {
                hudRoot.SetActive(ShowHud.Value);
                if (ShowHud.Value)
                {
                    UpdateHudLayoutAndVisuals();
                }
            }

            // Edge-triggered key check avoids auto-repeat while the key is held
            if (!isSwapping && Input.GetKeyDown(SwapKey.Value))
            {
                TryToggleWeapon();
            }
        }

        /// <summary>
        /// Returns false on the named menu and bootstrap scenes, while the options pause is on, or
        /// when GunControl has no current weapon, and TryToggleWeapon relies on that last check to
        /// read currentWeapon.
        /// </summary>
        private bool IsInActiveGameplay()
        {
            string sceneName = SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(sceneName) || sceneName == "Main Menu" || sceneName == "Bootstrap") return false;
            if (MonoSingleton<OptionsManager>.Instance != null && MonoSingleton<OptionsManager>.Instance.paused) return false;
            return MonoSingleton<GunControl>.Instance != null && MonoSingleton<GunControl>.Instance.currentWeapon != null;
        }

        /// <summary>
        /// Creates the icon only once. It prefers the canvas that holds WeaponHUD, otherwise it
        /// takes the first active Screen Space Overlay canvas, and if neither exists it leaves
        /// hudRoot null.
        /// </summary>
        private void EnsureHudExists()
        {
            if (hudRoot != null) return;

            Canvas hudCanvas = null;
            if (MonoSingleton<WeaponHUD>.Instance != null)
            {
                hudCanvas = MonoSingleton<WeaponHUD>.Instance.GetComponentInParent(typeof(Canvas)) as Canvas;
            }

            if (hudCanvas == null)
            {
                Canvas[] allCanvases = UnityEngine.Object.FindObjectsOfType(typeof(Canvas)) as Canvas[];
                if (allCanvases != null)
                {
                    foreach (var c in allCanvases)
                    {
                        if (c.isActiveAndEnabled && c.renderMode == RenderMode.ScreenSpaceOverlay)
                        {
                            hudCanvas = c;
                            break;
                        }
                    }
                }
            }

            if (hudCanvas == null) return;

            hudRoot = new GameObject("VariantSwapHUD");
            // Passing false keeps the new object's local values instead of trying to preserve a
            // world position under the canvas.
            hudRoot.transform.SetParent(hudCanvas.transform, false);

            hudRect = hudRoot.AddComponent(typeof(RectTransform)) as RectTransform;
            bgImage = hudRoot.AddComponent(typeof(UnityEngine.UI.Image)) as UnityEngine.UI.Image;
        }

        /// <summary>
        /// Repositions the icon from the current settings on every frame, so menu edits show up at
        /// once.
        /// </summary>
        private void UpdateHudLayoutAndVisuals()
        {
            if (hudRect == null || bgImage == null) return;

            Vector2 anchorVector = new Vector2(1f, 0f); 
            switch (HudAnchor.Value)
            {
                case HudAnchorCorner.BottomRight: anchorVector = new Vector2(1f, 0f); break;
                case HudAnchorCorner.BottomLeft: anchorVector = new Vector2(0f, 0f); break;
                case HudAnchorCorner.TopRight: anchorVector = new Vector2(1f, 1f); break;
                case HudAnchorCorner.TopLeft: anchorVector = new Vector2(0f, 1f); break;
                case HudAnchorCorner.Center: anchorVector = new Vector2(0.5f, 0.5f); break;
            }

            hudRect.anchorMin = anchorVector;
            hudRect.anchorMax = anchorVector;
            // Anchor and pivot share one point, so the offset moves the icon's matching corner
            // away from the canvas corner. With the default BottomRight and offsets (-24, 165),
            // the icon's bottom-right corner sits 24 units left of and 165 units above the
            // canvas's bottom-right corner.
            hudRect.pivot = anchorVector;

            hudRect.anchoredPosition = new Vector2(HudXOffset.Value, HudYOffset.Value);

            // Sizes below 8, including zero and negative values, are raised to 8, so the icon
            // never collapses.
            float finalSize = Mathf.Max(8f, HudSize.Value);
            hudRect.sizeDelta = new Vector2(finalSize, finalSize);

            float opacity = Mathf.Clamp01(BgOpacity.Value);
            // Textures are regenerated only when opacity really changes or the sprites are
            // missing, not on every frame.
            if (normalSprite == null || pressedSprite == null || !Mathf.Approximately(cachedOpacity, opacity))
            {
                cachedOpacity = opacity;
                RebuildOctagonSprites(cachedOpacity);
            }

            // GetKey is level-triggered, so the pressed sprite shows for as long as the key is
            // held, unlike the one-shot check in Update.
            bool isPressed = Input.GetKey(SwapKey.Value);
            bgImage.sprite = isPressed ? pressedSprite : normalSprite;
        }

        /// <summary>
        /// Paints a 64×64 octagon pixel by pixel into two textures. Normal is a white border, a
        /// white arrow icon and a dark fill that uses the given alpha. Pressed keeps the border,
        /// turns the fill white and makes the arrow transparent, so the icon looks inverted while
        /// the key is held.
        /// </summary>
        private void RebuildOctagonSprites(float opacity)
        {
            int size = 64;
            int cutSize = 12;
            int borderThickness = 4;

            // The sprites of the previous opacity are freed with their textures.
            if (normalSprite != null) { Destroy(normalSprite.texture); Destroy(normalSprite); }
            if (pressedSprite != null) { Destroy(pressedSprite.texture); Destroy(pressedSprite); }

            Texture2D texNormal = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texNormal.filterMode = FilterMode.Point;

            Texture2D texPressed = new Texture2D(size, size, TextureFormat.RGBA32, false);
            texPressed.filterMode = FilterMode.Point;

            // Translucent dark gunmetal backdrop
            Color darkGunmetal = new Color(0.1f, 0.1f, 0.09f, opacity);
            Color stoneWhite = Color.white;
            Color clear = Color.clear;

            float center = (size - 1) / 2f;
            float outerRadius = 16.5f;
            float innerRadius = 11.5f;

            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    // dl and db are the distances to the nearest vertical and horizontal edges,
                    // and dc is the distance to the cut corner diagonal. For pixel (5,5), dc =
                    // 5+5-12 = -2, so the pixel is clear. For (7,7), dc = 2 < 4, so it is border.
                    // For (8,8), dc = 4, so it falls inside. For (32,2), dEdge = 2, so it is edge
                    // border.
                    int dl = Mathf.Min(x, size - 1 - x);
                    int db = Mathf.Min(y, size - 1 - y);
                    int dc = dl + db - cutSize;
                    int dEdge = Mathf.Min(Mathf.Min(dl, db), dc);

                    if (dEdge < 0)
                    {
                        texNormal.SetPixel(x, y, clear);
                        texPressed.SetPixel(x, y, clear);
                        continue;
                    }

                    // Brighter Stone White rectilinear chamfered border
                    if (dEdge < borderThickness)
                    {
                        texNormal.SetPixel(x, y, stoneWhite);
                        texPressed.SetPixel(x, y, stoneWhite);
                        continue;
                    }

                    // Clean thick circular swap cycle icon
                    bool isArrowIcon = IsCircularSwapArrowPixel(x, y, center, innerRadius, outerRadius);

                    // Pixels can only reach here if they lie inside the border, so the arrow can
                    // never overwrite the frame.
                    if (isArrowIcon)
                    {
                        texNormal.SetPixel(x, y, stoneWhite);
                        texPressed.SetPixel(x, y, clear);
                    }
                    else
                    {
                        texNormal.SetPixel(x, y, darkGunmetal);
                        texPressed.SetPixel(x, y, stoneWhite);
                    }
                }
            }

            // Apply uploads the pixels that SetPixel wrote, and sprites made before this call
            // would show stale texture data.
            texNormal.Apply();
            texPressed.Apply();

            normalSprite = Sprite.Create(texNormal, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
            pressedSprite = Sprite.Create(texPressed, new Rect(0, 0, size, size), new Vector2(0.5f, 0.5f));
        }

        // Draws a circular swap cycle mechanism using two ring arcs with arrowheads
        private bool IsCircularSwapArrowPixel(int x, int y, float center, float innerR, float outerR)
        {
            // Measures from the texture centre, 31.5 for a 64-pixel texture. The caller passes
            // 11.5 and 16.5, so the ring covers distances from 11.5 to 16.5 pixels.
            float dx = x - center;
            float dy = y - center;
            float dist = Mathf.Sqrt(dx * dx + dy * dy);
            float angle = Mathf.Atan2(dy, dx) * Mathf.Rad2Deg;
            // Atan2 returns -180..180, and this shifts it to 0..360 so the arc ranges can be
            // simple comparisons.
            if (angle < 0f) angle += 360f;

            // Ring segment from 15 to 155 degrees (140 degree arc)
            bool ringPart1 = dist >= innerR && dist <= outerR && angle >= 15f && angle <= 155f;

            // Ring segment from 195 to 335 degrees (140 degree arc)
            bool ringPart2 = dist >= innerR && dist <= outerR && angle >= 195f && angle <= 335f;

            // Arrowhead on the right side of the ring
            float rightHeadDx = dx - 14f; // Triangle center x offset
            // The first triangle is centred 14 right and 1 below centre, which lands in the ring's
            // right-hand gap between 335° and 15°. It is 0 wide at rightHeadDy = -4.5 and 7.125 wide
            // at +3, so its tip points toward lower y.
            float rightHeadDy = dy - (-1f); // Triangle center y offset
            bool rightArrowhead = rightHeadDy <= 3f && rightHeadDy >= -4.5f && Mathf.Abs(rightHeadDx) <= (rightHeadDy + 4.5f) * 0.95f;

            // Arrowhead on the left side of the ring
            float leftHeadDx = dx - (-14f);
            float leftHeadDy = dy - 1f;
            // The second triangle mirrors the first, centred 14 left and 1 above, inside the
            // left-hand gap between 155° and 195°, with its tip toward higher y.
            bool leftArrowhead = leftHeadDy >= -3f && leftHeadDy <= 4.5f && Mathf.Abs(leftHeadDx) <= (4.5f - leftHeadDy) * 0.95f;

            return ringPart1 || ringPart2 || rightArrowhead || leftArrowhead;
        }

        /// <summary>
        /// Finds the held weapon's slot and position in GunControl, then builds a preference key
        /// from a three-letter weapon prefix plus its variation number. For example, a standard
        /// revolver with gunVariation 1 gives "rev1" with a target of 2.
        /// </summary>
        private void TryToggleWeapon()
        {
            GunControl gc = MonoSingleton<GunControl>.Instance;
            GameObject currentWeapon = gc.currentWeapon;

            int foundSlotIndex = -1;
            int foundListIndex = -1;

            for (int slot = 0; slot < gc.slots.Count; slot++)
            {
                int index = gc.slots[slot].IndexOf(currentWeapon);
                if (index != -1)
                {
                    foundSlotIndex = slot;
                    foundListIndex = index;
                    break;
                }
            }

            // A weapon that isn't in any slot list is left untouched.
            if (foundSlotIndex == -1 || foundListIndex == -1) return;

            string prefKey = null;
            bool isAltVersion = false;

            Revolver rev = currentWeapon.GetComponent(typeof(Revolver)) as Revolver;
            if (rev != null)
            {
                isAltVersion = rev.altVersion;
                prefKey = "rev" + rev.gunVariation;
            }

            // The shotgun family has no altVersion flag. The Shotgun component means standard and
            // ShotgunHammer means alternate, and both share the "sho" prefix.
            Shotgun sho = currentWeapon.GetComponent(typeof(Shotgun)) as Shotgun;
            if (sho != null)
            {
                isAltVersion = false;
                prefKey = "sho" + sho.variation;
            }

            ShotgunHammer hammer = currentWeapon.GetComponent(typeof(ShotgunHammer)) as ShotgunHammer;
            if (hammer != null)
            {
                isAltVersion = true;
                prefKey = "sho" + hammer.variation;
            }

            // Each check overwrites the previous ones, so if several of these components were
            // present, the last one found would decide the key.
            Nailgun nail = currentWeapon.GetComponent(typeof(Nailgun)) as Nailgun;
            if (nail != null)
            {
                isAltVersion = nail.altVersion;
                prefKey = "nai" + nail.variation;
            }

            // Weapons of any other type produce no key and can't be swapped.
            if (prefKey == null) return;

            // Flips the state: 1 stands for standard and 2 for alternate, and this value is later
            // written to PrefsManager under prefKey.
            int targetValue = isAltVersion ? 1 : 2;

            Debug.Log($"[VariantSwap] Swapping {prefKey}: {(isAltVersion ? "Alternate (2)" : "Standard (1)")} -> {(targetValue == 2 ? "Alternate (2)" : "Standard (1)")}");

            StartCoroutine(SwapRoutine(foundSlotIndex, foundListIndex, prefKey, targetValue));
        }

        private IEnumerator SwapRoutine(int slotIndex, int listIndex, string prefKey, int targetValue)
        {
            isSwapping = true;

            GunControl gc = MonoSingleton<GunControl>.Instance;
            GunSetter gs = MonoSingleton<GunSetter>.Instance;

            if (gc == null || gs == null)
            {
                isSwapping = false;
                yield break;
            }

            // Search GunSetter's AssetReference fields for prefab with matching variation AND altVersion state
            GameObject targetPrefab = FindGunSetterPrefab(gs, prefKey, targetValue == 2);

            if (targetPrefab == null)
            {
                Debug.LogWarning($"[VariantSwap] Could not find GunSetter prefab for {prefKey} (target={targetValue}).");
                isSwapping = false;
                yield break;
            }

            // Reads the slot again here instead of reusing the weapon captured earlier, so the
            // object being replaced is whatever occupies that position now.
            GameObject oldWeapon = gc.slots[slotIndex][listIndex];
            Transform parent = oldWeapon != null ? oldWeapon.transform.parent : gc.transform;

            // Instantiate the loaded prefab directly. 
            GameObject newWeapon = UnityEngine.Object.Instantiate(targetPrefab, parent);
            
            newWeapon.transform.localPosition = targetPrefab.transform.localPosition;
            newWeapon.transform.localRotation = targetPrefab.transform.localRotation;
            newWeapon.transform.localScale = targetPrefab.transform.localScale;

            // Directly replace in GunControl slots & destroy old weapon
            gc.slots[slotIndex][listIndex] = newWeapon;
            // The slot entry is replaced before the destroy, so the list never points at the old
            // object once it has been removed.
            if (oldWeapon != null)
            {
                UnityEngine.Object.Destroy(oldWeapon);
            }

            // Update PlayerPrefs
            if (MonoSingleton<PrefsManager>.Instance != null)
            {
                MonoSingleton<PrefsManager>.Instance.SetInt(prefKey, targetValue);
            }

            // Waits one frame, by which point the deferred Destroy has run, before GunControl
            // rebuilds its list and equips the new object.
            yield return null;

            gc.UpdateWeaponList(false);
            gc.YesWeapon();

            // Force equip and play entry animation
            newWeapon.SetActive(true);
            gc.ForceWeapon(newWeapon, true);

            Debug.Log($"[VariantSwap] Directly swapped to {newWeapon.name} (alt={targetValue == 2})!");
            // The flag is cleared only at the very end, so no new swap can start until the new
            // weapon has been forced into the hand.
            isSwapping = false;
        }

        /// <summary>
        /// Splits prefKey into its first three characters and a single digit at index 3, so "nai2"
        /// gives "nai" and 2, and only variation numbers 0–9 parse. It then scans every instance
        /// field of GunSetter that holds an AssetReference array and returns the first matching
        /// prefab in field and index order.
        /// </summary>
        private GameObject FindGunSetterPrefab(GunSetter gs, string prefKey, bool wantAlt)
        {
            string weaponPrefix = prefKey.Substring(0, 3);
            int targetVariation = int.Parse(prefKey.Substring(3, 1));

            var fields = typeof(GunSetter).GetFields(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            foreach (var field in fields)
            {
                AssetReference[] refs = field.GetValue(gs) as AssetReference[];
                if (refs == null || refs.Length <= 0) continue;

                for (int i = 0; i < refs.Length; i++)
                {
                    AssetReference r = refs[i];
                    if (r == null) continue;

                    GameObject prefab = r.Asset as GameObject;
                    if (prefab == null)
                    {
                        // If the asset isn't loaded yet, this blocks the main thread until the
                        // synchronous load finishes. Loading through the reference keeps the
                        // asset on it, so later swaps reuse it instead of loading it again.
                        prefab = r.LoadAssetAsync<GameObject>().WaitForCompletion();
                    }

                    if (prefab == null) continue;

                    if (MatchesWeaponVariation(prefab, weaponPrefix, targetVariation, wantAlt))
                    {
                        return prefab;
                    }
                }
            }

            // Reaching here means no prefab matched. The caller logs its own warning as well and
            // clears isSwapping.
            Debug.LogWarning($"[VariantSwap] Could not find matching prefab for {prefKey} (wantAlt={wantAlt}).");
            return null;
        }

        /// <summary>
        /// For revolvers and nailguns, both variation and altVersion must match. For shotguns,
        /// wantAlt chooses which component must be present, and only variation is compared.
        /// </summary>
        private bool MatchesWeaponVariation(GameObject prefab, string weaponPrefix, int targetVariation, bool wantAlt)
        {
            if (weaponPrefix == "rev")
            {
                Revolver rev = prefab.GetComponent(typeof(Revolver)) as Revolver;
                return rev != null && rev.gunVariation == targetVariation && rev.altVersion == wantAlt;
            }
            else if (weaponPrefix == "sho")
            {
                if (wantAlt)
                {
                    ShotgunHammer hammer = prefab.GetComponent(typeof(ShotgunHammer)) as ShotgunHammer;
                    return hammer != null && hammer.variation == targetVariation;
                }
                else
                {
                    Shotgun sho = prefab.GetComponent(typeof(Shotgun)) as Shotgun;
                    return sho != null && sho.variation == targetVariation;
                }
            }
            else if (weaponPrefix == "nai")
            {
                Nailgun nai = prefab.GetComponent(typeof(Nailgun)) as Nailgun;
                return nai != null && nai.variation == targetVariation && nai.altVersion == wantAlt;
            }
            // Any other prefix never matches.
            return false;
        }
    }
}
