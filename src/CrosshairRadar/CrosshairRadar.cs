/*
 * Declares the colour and shape choices for the radar's indicators; members number from zero in
 * declared order, so reordering changes their values.
 */
using Configgy;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace CrosshairRadar
{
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

    public enum RadarShapePreset
    {
        Dot,
        
        Arrow,
        
        HollowDiamond
    }
}
