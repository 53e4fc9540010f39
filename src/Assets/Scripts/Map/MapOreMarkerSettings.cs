/*
 * Definition asset for the map ore marker, holding one display entry per ore and the four status
 * bar colors for empty, poor, normal and rich deposits.
 */
using System;
using UnityEngine;

public class MapOreMarkerSettings : Definition
{
    [Tooltip("Array of entries per ore that can be shown by the map ore marker")]
    public OreInfo[] OreInfos;
    [Tooltip("Color for the ore marker status bar when the deposits are empty")]
    public Color StatusColorEmpty;
    [Tooltip("Color for the ore marker status bar when the deposits contain low amount of the ore")]
    public Color StatusColorPoor;
    [Tooltip("Color for the ore marker status bar when the deposits contain normal amount of the ore")]
    public Color StatusColorNormal;
    [Tooltip("Color for the ore marker status bar when the deposits contain high amount of the ore")]
    public Color StatusColorRich;

    /// <summary>
    /// Serializable so the OreInfos array can be edited inline on the asset in the inspector.
    /// </summary>
    [Serializable]
    public struct OreInfo
    {
        [Tooltip("Type of the ore that this entry describes")]
        public ItemDefinition Ore;
        [Tooltip("Color of the ore background for better visual identification of ore type")]
        public Color BackgroundColor;
        [Tooltip("Amount of ore per landing site above which the deposit yield is considered normal (this value inclusive)")]
        public int AmountNormal;
        [Tooltip("Amount of ore per landing site above which the deposit is considered rich (this value inclusive)")]
        public int AmountRich;
    }
}
