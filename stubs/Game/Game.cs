/*
 * Game stand-ins: the game's classes that the suite reads, drives or patches, with only the
 * members it uses. Each method the suite patches adds its name to GameTrace when its own body
 * runs, so a caller sees whether a prefix let it through.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.AddressableAssets;

public static class GameTrace
{
    /// <summary>Host: the bodies of patched game methods that ran, in order.</summary>
    public static readonly List<string> Calls = new List<string>();
}

public class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    public static T Instance { get; private set; }

    protected virtual void Awake() => Instance = (T)this;
}

public class NewMovement : MonoSingleton<NewMovement>
{
    /// <summary>
    /// This stub only records the call and leaves the player untouched, unlike the game's Respawn,
    /// which brings the player back.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Respawn() => GameTrace.Calls.Add("NewMovement.Respawn");
}

public class GunControl : MonoSingleton<GunControl>
{
    public GameObject currentWeapon;
    public List<List<GameObject>> slots = new List<List<GameObject>>();

    /// <summary>The game rebuilds its derived weapon lists here; the stand-in keeps none.</summary>
    public void UpdateWeaponList(bool firstTime = false) { }

    public void YesWeapon()
    {
        if (currentWeapon != null) currentWeapon.SetActive(true);
    }

    /// <summary>Puts the weapon in the hand: it becomes current and the others are put away.</summary>
    public void ForceWeapon(GameObject weapon, bool setActive = true)
    {
        foreach (List<GameObject> slot in slots)
            foreach (GameObject w in slot)
                if (w != null && w != weapon) w.SetActive(false);
        currentWeapon = weapon;
        weapon.SetActive(setActive);
    }
}

public class OptionsManager : MonoSingleton<OptionsManager>
{
    public bool paused;
    public void Pause() => paused = true;
    public void UnPause() => paused = false;
}

public class InputManager : MonoSingleton<InputManager>
{
    public class ActionState
    {
        /// <summary>Host: whether the button is down.</summary>
        public bool IsPressed { get; set; }
    }

    public class PlayerInput
    {
        public readonly ActionState Fire1 = new ActionState(), Fire2 = new ActionState();
    }

    public readonly PlayerInput InputSource = new PlayerInput();
}

public class PowerUpMeter : MonoSingleton<PowerUpMeter>
{
    public float juice;
    public float latestMaxJuice;
}

public class PrefsManager : MonoSingleton<PrefsManager>
{
    /// <summary>
    /// Values live only in memory in this stub, so nothing set here survives the run, unlike the
    /// game's PrefsManager, which saves its preferences.
    /// </summary>
    readonly Dictionary<string, int> ints = new Dictionary<string, int>();
    public void SetInt(string key, int value) => ints[key] = value;
    public int GetInt(string key, int fallback = 0) => ints.TryGetValue(key, out int v) ? v : fallback;
}

/// <summary>Holds both variants of each weapon as prefab references.</summary>
public class GunSetter : MonoSingleton<GunSetter>
{
    public AssetReference[] revolverStandard, revolverAlternate, shotgunStandard, shotgunHammer, nailgunStandard, nailgunAlternate;
}

public class WeaponHUD : MonoSingleton<WeaponHUD> { }

public class Crosshair : MonoBehaviour { }

public class Coin : MonoBehaviour
{
    public bool shot;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() => GameTrace.Calls.Add("Coin.Start");
}

public enum EnemyType
{
    Filth, Stray, Cerberus, MaliciousFace, Virtue, Turret, Stalker, Idol, Mannequin, Schism,
    Swordsmachine, Mindflayer, Ferryman, HideousMass, Insurrectionist, Gutterman, Guttertank,
    V2, Gabriel, Leviathan, Minotaur, Earthmover, MinosPrime
}

public class EnemyIdentifier : MonoBehaviour
{
    public bool dead, puppet, isBoss;
    public float radianceTier;
    public EnemyType enemyType;
    public bool sandified, enraged, blessed, healthBuff, speedBuff, damageBuff, radiant;
    /// <summary>Lesser, Greater or Supreme; unset on the stand-in's plain enemies.</summary>
    public string enemyClass;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Death(bool fromExplosion)
    {
        // This stub only records the call and sets dead, unlike the game's Death, which also kills
        // the enemy in the scene.
        GameTrace.Calls.Add("EnemyIdentifier.Death");
        dead = true;
    }
}

public class EnrageEffect : MonoBehaviour { }

public class Revolver : MonoBehaviour
{
    public bool altVersion;
    public int gunVariation;

    /// <summary>
    /// Each Shoot in this stub only records its name and fires nothing, unlike the game's weapons.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shoot() => GameTrace.Calls.Add("Revolver.Shoot");
}

public class Shotgun : MonoBehaviour
{
    public int variation;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shoot() => GameTrace.Calls.Add("Shotgun.Shoot");
}

public class ShotgunHammer : MonoBehaviour
{
    public int variation;
}

public class Nailgun : MonoBehaviour
{
    public bool altVersion;
    public int variation;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shoot() => GameTrace.Calls.Add("Nailgun.Shoot");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SuperSaw() => GameTrace.Calls.Add("Nailgun.SuperSaw");
}

public class Railcannon : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shoot() => GameTrace.Calls.Add("Railcannon.Shoot");
}

public class RocketLauncher : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Shoot() => GameTrace.Calls.Add("RocketLauncher.Shoot");
}

public class Punch : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Parry() => GameTrace.Calls.Add("Punch.Parry");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ParryProjectile() => GameTrace.Calls.Add("Punch.ParryProjectile");
}

public class StyleHUD : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPoints(int points, string pointID) => GameTrace.Calls.Add("StyleHUD.AddPoints");
}

public class EndlessGrid : MonoBehaviour
{
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void NextWave() => GameTrace.Calls.Add("EndlessGrid.NextWave");
}

public class DualWield : MonoBehaviour
{
    public float delay;
}
