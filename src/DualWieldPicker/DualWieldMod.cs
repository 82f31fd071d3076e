/*
 * Lets the player choose how many extra DualWield arms to equip from a menu built at runtime, and
 * keeps them running. Update handles the hotkeys and opens or closes the menu, pausing the game
 * only if it wasn't already paused. While arms are wanted, Update also keeps the PowerUpMeter
 * juice topped up. ApplyExtraArms always clears existing arms first, then a coroutine adds one
 * DualWield object per arm under GunControl. desiredExtraArms remembers the last applied count, so
 * RespawnPatch can restore the arms after death through OnPlayerRespawn.
 */
using BepInEx;
using Configgy;
using HarmonyLib;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace DualWieldPicker
{
    public class Plugin : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and read by RespawnPatch, so respawn restore works only once this component
        /// exists.
        /// </summary>
        public static Plugin Instance { get; private set; }
        [ConfiggableAttribute("DualWield - General", "Enable Dual Wield Picker", 0, null)]
        public static ConfigToggle ModEnabled = new ConfigToggle(true);

        [ConfiggableAttribute("DualWield - General", "Open Picker Key", 0, null)]
        public static ConfigKeybind OpenMenuKey = new ConfigKeybind(KeyCode.F6);

        [ConfiggableAttribute("DualWield - General", "Infinite Duration (No Timer)", 0, null)]
        public static ConfigToggle InfiniteDuration = new ConfigToggle(true);

        [ConfiggableAttribute("DualWield - General", "Auto-Restore On Respawn / Checkpoint", 0, null)]
        public static ConfigToggle PersistOnRespawn = new ConfigToggle(true);

        [ConfiggableAttribute("DualWield - General", "Clear All Dual Wield Key", 0, null)]
        public static ConfigKeybind ClearAllKey = new ConfigKeybind(KeyCode.F7);

        private bool isMenuOpen = false;
        /// <summary>
        /// The count shown in the menu, kept within 0..16 by the buttons; it takes effect only when
        /// APPLY is pressed.
        /// </summary>
        private int selectedCount = 1;
        /// <summary>
        /// The last applied count, within 0..16. Any non-zero value keeps the juice refill running
        /// and lets respawn restore the arms.
        /// </summary>
        private int desiredExtraArms = 0;
        /// <summary>
        /// Remembers whether the game was already paused when the menu opened, so CloseMenu doesn't
        /// lift a pause it didn't cause.
        /// </summary>
        private bool wasPausedBeforeOpen = false;

        private GameObject uiRoot;
        private Text countDisplayText;
        private Text statusText;
        /// <summary>
        /// Set once in EnsureUiBuilt before any label is created, because CreateLabel reads it.
        /// </summary>
        private Font cachedFont;

        private void Awake()
        {
            Instance = this;
        }

        private void Update()
        {
            // Turning the mod off closes an open menu on the next frame and makes every key do
            // nothing.
            if (ModEnabled != null && !ModEnabled.Value)
            {
                if (isMenuOpen) CloseMenu();
                return;
            }

            if (OpenMenuKey != null && Input.GetKeyDown(OpenMenuKey.Value))
            {
                // The key always closes an open menu, but opens one only during gameplay.
                if (isMenuOpen)
                    CloseMenu();
                else if (IsInGameplay())
                    OpenMenu();
            }

            if (ClearAllKey != null && Input.GetKeyDown(ClearAllKey.Value) && IsInGameplay())
            {
                ClearDualWield();
            }

            if (isMenuOpen && Input.GetKeyDown(KeyCode.Escape))
            {
                CloseMenu();
            }

            // Keep the juice meter topped up while extra arms are wanted
            if (desiredExtraArms > 0 && InfiniteDuration != null && InfiniteDuration.Value && IsInGameplay())
            {
                KeepJuiceInfinite();
            }
        }

        /// <summary>
        /// Gameplay means a named scene other than "Main Menu" or "Bootstrap", with both the
        /// GunControl and NewMovement singletons present.
        /// </summary>
        private bool IsInGameplay()
        {
            string sceneName = SceneManager.GetActiveScene().name;
            if (string.IsNullOrEmpty(sceneName) || sceneName == "Main Menu" || sceneName == "Bootstrap") return false;
            return MonoSingleton<GunControl>.Instance != null && MonoSingleton<NewMovement>.Instance != null;
        }

        private void OpenMenu()
        {
            // The UI is built on the first open and reused after that.
            EnsureUiBuilt();
            isMenuOpen = true;
            uiRoot.SetActive(true);

            int currentExtra = GetCurrentExtraArms();
            // With no arms present, the previous menu choice is kept rather than reset.
            if (currentExtra > 0) selectedCount = currentExtra;

            RefreshUiText();

            if (MonoSingleton<OptionsManager>.Instance != null)
            {
                wasPausedBeforeOpen = MonoSingleton<OptionsManager>.Instance.paused;
                if (!wasPausedBeforeOpen)
                    MonoSingleton<OptionsManager>.Instance.Pause();
            }

            // Unlocks and shows the cursor so the buttons can be clicked.
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }

        private void CloseMenu()
        {
            isMenuOpen = false;
            if (uiRoot != null) uiRoot.SetActive(false);

            if (MonoSingleton<OptionsManager>.Instance != null && !wasPausedBeforeOpen)
            {
                MonoSingleton<OptionsManager>.Instance.UnPause();
            }
        }

        private void EnsureUiBuilt()
        {
            // Built only once; DontDestroyOnLoad keeps the canvas alive across scene loads, so it
            // is never rebuilt.
            if (uiRoot != null) return;

            cachedFont = FindUltrakillFont();

            uiRoot = new GameObject("DualWieldPickerCanvas");
            DontDestroyOnLoad(uiRoot);
            Canvas canvas = uiRoot.AddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws this overlay above canvases with a lower order.
            canvas.sortingOrder = 999;

            CanvasScaler scaler = uiRoot.AddComponent<CanvasScaler>();
            scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // All positions and sizes below are in 1920x1080 reference units and scale with the
            // real screen.
            scaler.referenceResolution = new Vector2(1920, 1080);

            uiRoot.AddComponent<GraphicRaycaster>();

            // Anchored to all four edges with zero offsets, so the dark backdrop covers the whole
            // screen.
            GameObject bgObj = CreatePanel("Backdrop", uiRoot.transform, new Color(0, 0, 0, 0.72f));
            RectTransform bgRect = bgObj.GetComponent<RectTransform>();
            bgRect.anchorMin = Vector2.zero; bgRect.anchorMax = Vector2.one;
            bgRect.offsetMin = Vector2.zero; bgRect.offsetMax = Vector2.zero;

            GameObject panelObj = CreatePanel("Window", uiRoot.transform, new Color(0.08f, 0.08f, 0.08f, 0.96f));
            RectTransform panelRect = panelObj.GetComponent<RectTransform>();
            panelRect.anchorMin = new Vector2(0.5f, 0.5f); panelRect.anchorMax = new Vector2(0.5f, 0.5f);
            panelRect.sizeDelta = new Vector2(560f, 440f);
            panelRect.anchoredPosition = Vector2.zero;

            Outline outline = panelObj.AddComponent<Outline>();
            outline.effectColor = new Color(0.95f, 0.15f, 0.15f, 1f);
            outline.effectDistance = new Vector2(3f, -3f);

            CreateLabel("Title", panelObj.transform, "DUAL WIELD PICKER", 32, new Color(1f, 0.22f, 0.22f, 1f), new Vector2(0f, 175f), new Vector2(500f, 45f));
            CreateLabel("Subtitle", panelObj.transform, "SELECT EXTRA WEAPON ARMS TO EQUIP", 18, new Color(0.8f, 0.8f, 0.8f, 1f), new Vector2(0f, 138f), new Vector2(500f, 30f));

            CreateButton("MinusBtn", panelObj.transform, "-", 34, new Color(0.2f, 0.2f, 0.2f, 1f), new Vector2(-130f, 75f), new Vector2(65f, 55f), () =>
            {
                selectedCount = Mathf.Max(0, selectedCount - 1);
                RefreshUiText();
            });

            countDisplayText = CreateLabel("CountText", panelObj.transform, "1 EXTRA ARM", 28, Color.white, new Vector2(0f, 75f), new Vector2(185f, 55f));

            CreateButton("PlusBtn", panelObj.transform, "+", 34, new Color(0.2f, 0.2f, 0.2f, 1f), new Vector2(130f, 75f), new Vector2(65f, 55f), () =>
            {
                selectedCount = Mathf.Min(16, selectedCount + 1);
                RefreshUiText();
            });

            int[] presetValues = new int[] { 0, 1, 2, 3, 4, 6 };
            string[] presetLabels = new string[] { "0 (OFF)", "1 (DUAL)", "2 (TRIPLE)", "3 (QUAD)", "4 (PENTA)", "6 (CHAOS)" };

            for (int i = 0; i < presetValues.Length; i++)
            {
                // Copied into a per-iteration local, so each button's lambda captures its own
                // count instead of the shared loop variable.
                int countVal = presetValues[i];
                // Lays the six presets out in a three-column grid. For example, i = 4 gives col 1
                // and row 1, so x = 0 and y = 5 - 58 = -53.
                int col = i % 3; int row = i / 3;
                float posX = (col - 1) * 165f;
                float posY = 5f - row * 58f;

                CreateButton($"Preset_{countVal}", panelObj.transform, presetLabels[i], 18, new Color(0.16f, 0.16f, 0.18f, 1f), new Vector2(posX, posY), new Vector2(150f, 46f), () =>
                {
                    selectedCount = countVal;
                    RefreshUiText();
                });
            }

            CreateButton("ApplyBtn", panelObj.transform, "APPLY & CLOSE", 22, new Color(0.78f, 0.12f, 0.12f, 1f), new Vector2(-125f, -125f), new Vector2(225f, 52f), () =>
            {
                // Apply closes the menu, while Clear below leaves it open so the updated status
                // stays visible.
                ApplyExtraArms(selectedCount);
                CloseMenu();
            });

            CreateButton("ClearBtn", panelObj.transform, "CLEAR ALL", 22, new Color(0.25f, 0.25f, 0.25f, 1f), new Vector2(125f, -125f), new Vector2(225f, 52f), () =>
            {
                selectedCount = 0;
                ClearDualWield();
                RefreshUiText();
            });

            statusText = CreateLabel("StatusText", panelObj.transform, "ACTIVE EXTRA ARMS: 0", 17, new Color(0.65f, 0.9f, 0.65f, 1f), new Vector2(0f, -180f), new Vector2(500f, 30f));
        }

        private void RefreshUiText()
        {
            if (countDisplayText != null)
            {
                if (selectedCount == 0) countDisplayText.text = "0 (NONE)";
                else if (selectedCount == 1) countDisplayText.text = "1 EXTRA ARM";
                else countDisplayText.text = $"{selectedCount} EXTRA ARMS";
            }
            if (statusText != null)
            {
                int currentExtra = GetCurrentExtraArms();
                // The status counts the DualWield components actually present, not selectedCount;
                // the player's own weapon adds one to the total.
                statusText.text = $"ACTIVE EXTRA ARMS: {currentExtra}  |  TOTAL WEAPONS: {currentExtra + 1}";
            }
        }

        public void ApplyExtraArms(int count)
        {
            // Without GunControl nothing changes, not even desiredExtraArms.
            if (MonoSingleton<GunControl>.Instance == null) return;
            desiredExtraArms = Mathf.Clamp(count, 0, 16);

            // Existing arms are removed first, so the new count replaces what is equipped rather
            // than adding to it.
            ClearDualWieldObjectsOnly();

            if (desiredExtraArms <= 0)
            {
                RefreshUiText();
                return;
            }

            // The arms are added by a coroutine that starts on the next frame.
            StartCoroutine(SpawnDualWieldRoutine(desiredExtraArms));
        }

        private IEnumerator SpawnDualWieldRoutine(int count)
        {
            // Waiting one frame lets the deferred Destroy calls from ClearDualWieldObjectsOnly
            // finish before new arms are added.
            yield return null; 
            GunControl gc = MonoSingleton<GunControl>.Instance;
            if (gc == null) yield break;

            PowerUpMeter meter = MonoSingleton<PowerUpMeter>.Instance;
            if (meter != null)
            {
                // Fills the meter to 30, the same value KeepJuiceInfinite restores.
                meter.juice = 30f;
                meter.latestMaxJuice = 30f;
            }

            for (int i = 0; i < count; i++)
            {
                GameObject dwObj = new GameObject($"DualWieldPicker_Arm_{i + 1}");
                // Each arm is a child of GunControl at its origin, which is where
                // ClearDualWieldObjectsOnly and GetCurrentExtraArms look for it.
                dwObj.transform.SetParent(gc.transform, false);
                dwObj.transform.localPosition = Vector3.zero;
                dwObj.transform.localRotation = Quaternion.identity;

                DualWield dw = dwObj.AddComponent<DualWield>();
                if (dw != null)
                {
                    // Staggered delay of 0.05 s per arm: arm 1 gets 0.05 and arm 3 gets 0.15.
                    dw.delay = (i + 1) * 0.05f;
                }
            }

            // Another frame passes before the weapon list is refreshed and the status text
            // updated.
            yield return null;
            gc.UpdateWeaponList(false);
            RefreshUiText();
        }

        public void ClearDualWield()
        {
            // Zeroing the desired count also stops the juice refill and the respawn restore.
            desiredExtraArms = 0;
            ClearDualWieldObjectsOnly();
            RefreshUiText();
        }

        private void ClearDualWieldObjectsOnly()
        {
            if (MonoSingleton<GunControl>.Instance == null) return;
            // includeInactive is true, so disabled arms are removed as well.
            Component[] dwComponents = MonoSingleton<GunControl>.Instance.GetComponentsInChildren(typeof(DualWield), true);
            foreach (Component c in dwComponents)
            {
                // Detached first, so a recount in this frame no longer sees the arm that Destroy
                // removes only at the end of the frame.
                if (c != null) c.transform.SetParent(null, false);
                if (c != null) Destroy(c.gameObject);
            }

            if (MonoSingleton<PowerUpMeter>.Instance != null)
            {
                // Empties the meter once the arms are gone.
                MonoSingleton<PowerUpMeter>.Instance.juice = 0f;
            }

            MonoSingleton<GunControl>.Instance.UpdateWeaponList(false);
        }

        private int GetCurrentExtraArms()
        {
            if (MonoSingleton<GunControl>.Instance == null) return 0;
            // Counts inactive arms as well.
            Component[] dwComponents = MonoSingleton<GunControl>.Instance.GetComponentsInChildren(typeof(DualWield), true);
            return dwComponents != null ? dwComponents.Length : 0;
        }

        // Refills the juice meter to 30 once it drops below 29 while extra arms exist
        private void KeepJuiceInfinite()
        {
            // Checks the actual arm count, so the refill stops once no arms remain, even if
            // desiredExtraArms is still set.
            if (MonoSingleton<PowerUpMeter>.Instance != null && GetCurrentExtraArms() > 0)
            {
                if (MonoSingleton<PowerUpMeter>.Instance.juice < 29.0f)
                {
                    MonoSingleton<PowerUpMeter>.Instance.juice = 30f;
                    MonoSingleton<PowerUpMeter>.Instance.latestMaxJuice = 30f;
                }
            }
        }

        public void OnPlayerRespawn()
        {
            if (ModEnabled != null && !ModEnabled.Value) return;
            // Restores only when arms had been applied and the persist toggle is on; a null toggle
            // disables restore.
            if (PersistOnRespawn != null && PersistOnRespawn.Value && desiredExtraArms > 0)
            {
                StartCoroutine(DelayedRespawnRestore());
            }
        }

        private IEnumerator DelayedRespawnRestore()
        {
            yield return new WaitForSeconds(0.15f);
            // Runs 0.15 s after respawn and re-applies only if no arms are left, so arms that are
            // still present are not rebuilt.
            if (desiredExtraArms > 0 && GetCurrentExtraArms() == 0)
            {
                ApplyExtraArms(desiredExtraArms);
            }
        }

        private Font FindUltrakillFont()
        {
            // Searches every loaded Font, including assets outside any scene, and returns the
            // first whose name contains "VCR". The built-in Arial is the fallback.
            Font[] allFonts = Resources.FindObjectsOfTypeAll(typeof(Font)) as Font[];
            if (allFonts != null)
            {
                foreach (Font f in allFonts)
                {
                    if (f != null && f.name.IndexOf("VCR", System.StringComparison.OrdinalIgnoreCase) >= 0)
                        return f;
                }
            }
            return Resources.GetBuiltinResource(typeof(Font), "Arial.ttf") as Font;
        }

        private GameObject CreatePanel(string name, Transform parent, Color color)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(parent, false);
            g.AddComponent<RectTransform>();
            Image img = g.AddComponent<Image>();
            img.color = color;
            return g;
        }

        private Text CreateLabel(string name, Transform parent, string content, int fontSize, Color color, Vector2 pos, Vector2 size)
        {
            GameObject g = new GameObject(name);
            g.transform.SetParent(parent, false);
            RectTransform rt = g.AddComponent<RectTransform>();
            // With the default centre anchors, pos is an offset from the parent's centre.
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;

            Text txt = g.AddComponent<Text>();
            txt.font = cachedFont;
            txt.text = content;
            txt.fontSize = fontSize;
            txt.color = color;
            txt.alignment = TextAnchor.MiddleCenter;
            return txt;
        }

        private Button CreateButton(string name, Transform parent, string label, int fontSize, Color bgColor, Vector2 pos, Vector2 size, System.Action onClick)
        {
            GameObject g = CreatePanel(name, parent, bgColor);
            RectTransform rt = g.GetComponent<RectTransform>();
            rt.anchoredPosition = pos;
            rt.sizeDelta = size;

            Button btn = g.AddComponent<Button>();
            ColorBlock c = btn.colors;
            c.normalColor = bgColor;
            // Hover brightens the colour by 35% and pressing darkens it by 20%; the alpha channel
            // is scaled too.
            c.highlightedColor = bgColor * 1.35f;
            c.pressedColor = bgColor * 0.8f;
            btn.colors = c;

            btn.onClick.AddListener(() => onClick?.Invoke());
            // The label is sized to the whole button and centred on it.
            CreateLabel("Label", g.transform, label, fontSize, Color.white, Vector2.zero, size);
            return btn;
        }
    }

    [HarmonyPatch(typeof(NewMovement), "Respawn")]
    public static class RespawnPatch
    {
        [HarmonyPostfix]
        public static void Postfix()
        {
            // A respawn that happens before the picker component exists does nothing.
            if (Plugin.Instance != null)
            {
                Plugin.Instance.OnPlayerRespawn();
            }
        }
    }
}
