/*
 * Game stand-in, the game's part of a level: loads a scene of the given name and puts in it the
 * managers, the player with the main camera, GunControl with a weapon in each slot, GunSetter with
 * both variants' prefabs (the alternates not loaded until Addressables loads them), the HUD canvas
 * with WeaponHUD and the stock crosshair image, and a few enemies.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Level
{
    public NewMovement Player;
    public Camera Camera;
    public GunControl Guns;
    public GameObject Revolver, Shotgun, Nailgun, Railcannon, Rocket;
    public GunSetter Setter;
    public OptionsManager Options;
    public InputManager Inputs;
    public PowerUpMeter Meter;
    public PrefsManager Prefs;
    public Canvas Hud;
    public Image StockCrosshair;
    public StyleHUD Style;
    public Punch Punch;
    public List<EnemyIdentifier> Enemies = new List<EnemyIdentifier>();
}

public static class LevelBuilder
{
    static readonly Font gameFont = new Font("VCR_OSD_MONO");

    public static Level Build(string sceneName = "Level 0-1")
    {
        SceneManager.LoadScene(sceneName);
        Level level = new Level();

        GameObject managers = new GameObject("GameManagers");
        level.Options = managers.AddComponent<OptionsManager>();
        level.Inputs = managers.AddComponent<InputManager>();
        level.Meter = managers.AddComponent<PowerUpMeter>();
        level.Prefs = managers.AddComponent<PrefsManager>();
        level.Setter = managers.AddComponent<GunSetter>();

        GameObject player = new GameObject("Player");
        level.Player = player.AddComponent<NewMovement>();
        GameObject camera = Child("Main Camera", player.transform);
        camera.transform.localPosition = new Vector3(0f, 1f, 0f);
        level.Camera = camera.AddComponent<Camera>();
        level.Punch = Child("Arm", camera.transform).AddComponent<Punch>();

        GameObject guns = Child("GunControl", camera.transform);
        level.Guns = guns.AddComponent<GunControl>();
        // Each slot here holds one weapon, unlike the game, where a slot holds every variant of
        // that weapon the player owns, so there is nothing to switch to within a slot.
        level.Revolver = Weapon(guns.transform, RevolverPrefab(1, false));
        level.Shotgun = Weapon(guns.transform, ShotgunPrefab(0, false));
        level.Nailgun = Weapon(guns.transform, NailgunPrefab(2, false));
        level.Railcannon = Weapon(guns.transform, Plain<Railcannon>("Railcannon"));
        level.Rocket = Weapon(guns.transform, Plain<RocketLauncher>("Rocket Launcher"));
        level.Guns.ForceWeapon(level.Revolver);

        level.Setter.revolverStandard = References(v => RevolverPrefab(v, false), true);
        level.Setter.revolverAlternate = References(v => RevolverPrefab(v, true), false);
        level.Setter.shotgunStandard = References(v => ShotgunPrefab(v, false), true);
        level.Setter.shotgunHammer = References(v => ShotgunPrefab(v, true), false);
        level.Setter.nailgunStandard = References(v => NailgunPrefab(v, false), true);
        level.Setter.nailgunAlternate = References(v => NailgunPrefab(v, true), false);

        GameObject hud = new GameObject("HUD");
        level.Hud = hud.AddComponent<Canvas>();
        level.Hud.renderMode = RenderMode.ScreenSpaceOverlay;
        GameObject weaponHud = Child("WeaponHUD", hud.transform);
        weaponHud.AddComponent<RectTransform>();
        weaponHud.AddComponent<WeaponHUD>();
        GameObject crosshair = Child("Crosshair", hud.transform);
        crosshair.AddComponent<RectTransform>().sizeDelta = new Vector2(32f, 32f);
        crosshair.AddComponent<Crosshair>();
        level.StockCrosshair = crosshair.AddComponent<Image>();
        Texture2D dot = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        level.StockCrosshair.sprite = Sprite.Create(dot, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        level.Style = Child("StyleHUD", hud.transform).AddComponent<StyleHUD>();

        level.Enemies.Add(Enemy(EnemyType.Filth, new Vector3(0f, 0f, 10f)));
        level.Enemies.Add(Enemy(EnemyType.Cerberus, new Vector3(12f, 0f, 0f)));
        level.Enemies.Add(Enemy(EnemyType.Swordsmachine, new Vector3(0f, 0f, -20f)));
        level.Enemies[2].isBoss = true;
        return level;
    }

    static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A weapon of GunControl, in a slot of its own, put away.</summary>
    static GameObject Weapon(Transform guns, GameObject prefab)
    {
        GameObject weapon = Object.Instantiate(prefab, guns);
        weapon.name = prefab.name;
        // The prefab here is an object in the scene, so it is destroyed once cloned; a real prefab
        // is an asset outside any scene and is left as it is.
        Object.Destroy(prefab);
        GunControl gc = guns.GetComponent<GunControl>();
        gc.slots.Add(new List<GameObject> { weapon });
        return weapon;
    }

    static AssetReference[] References(System.Func<int, GameObject> prefab, bool loaded)
    {
        AssetReference[] refs = new AssetReference[3];
        for (int v = 0; v < refs.Length; v++)
        {
            refs[v] = new AssetReference(prefab(v));
            if (loaded) Addressables.LoadAssetAsync<GameObject>(refs[v]).WaitForCompletion();
        }
        return refs;
    }

    /// <summary>Prefabs sit put away, as assets do, until instantiated.</summary>
    static GameObject Plain<T>(string name) where T : Component
    {
        // Unlike a real prefab asset, this object is in the scene, kept inactive so that adding
        // components runs no Awake and FindObjectsOfType skips it.
        GameObject go = new GameObject(name);
        go.SetActive(false);
        go.AddComponent<T>();
        go.transform.localPosition = new Vector3(0.3f, -0.4f, 0.6f);
        return go;
    }

    static GameObject RevolverPrefab(int variation, bool alternate)
    {
        GameObject go = Plain<Revolver>($"Revolver {(alternate ? "Alternate" : "Standard")} {variation}");
        Revolver r = go.GetComponent<Revolver>();
        r.gunVariation = variation;
        r.altVersion = alternate;
        return go;
    }

    static GameObject ShotgunPrefab(int variation, bool hammer)
    {
        if (hammer)
        {
            GameObject h = Plain<ShotgunHammer>($"Hammer {variation}");
            h.GetComponent<ShotgunHammer>().variation = variation;
            return h;
        }
        GameObject go = Plain<Shotgun>($"Shotgun {variation}");
        go.GetComponent<Shotgun>().variation = variation;
        return go;
    }

    static GameObject NailgunPrefab(int variation, bool alternate)
    {
        GameObject go = Plain<Nailgun>($"Nailgun {(alternate ? "Alternate" : "Standard")} {variation}");
        Nailgun n = go.GetComponent<Nailgun>();
        n.variation = variation;
        n.altVersion = alternate;
        return go;
    }

    static EnemyIdentifier Enemy(EnemyType type, Vector3 position)
    {
        GameObject go = new GameObject(type.ToString());
        go.transform.position = position;
        EnemyIdentifier eid = go.AddComponent<EnemyIdentifier>();
        eid.enemyType = type;
        return eid;
    }
}
