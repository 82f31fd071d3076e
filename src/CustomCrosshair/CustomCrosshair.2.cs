/*
 * Declares crosshair styles plus colour presets for interface elements and bars; each enum numbers
 * its members from zero in declared order.
 */
using Configgy;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.UI;

namespace CustomCrosshair
{
    public enum CrosshairStyle
    {
        DiagonalX,
        CrossPlus,
        Dot,
        CircleRing,
        Chevron,
        /// <summary>
        /// Highest style value, 5, and the only style not named after a shape.
        /// </summary>
        CustomFile
    }

    public enum UiColorPreset
    {
        Yellow,
        LimeGreen,
        White,
        Cyan,
        Gold,
        Red,
        Magenta,
        Orange,
        Violet
    }

    public enum BarColorPreset
    {
        DarkSlate,
        DarkCharcoal,
        PureBlack,
        DeepNavy,
        DarkCrimson
    }
}
