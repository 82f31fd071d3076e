/*
 * Lists screen anchor positions for a heads-up element; BottomRight is zero.
 */
using Configgy;
using HarmonyLib;
using UnityEngine;

namespace VariantSwap
{
    public enum HudAnchorCorner
    {
        BottomRight,
        BottomLeft,
        TopRight,
        TopLeft,
        Center
    }
}
