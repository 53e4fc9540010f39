/*
 * Names the project's layer indices as integers and builds bitmasks from them for physics queries.
 * Each GetMask overload sets bit 1 << layer for every argument and ORs the results. A mask wrapped
 * in ~ selects every layer except the listed ones, and mask properties rebuild their value on
 * every read.
 */
using UnityEngine;

/// <summary>
/// Layers are defined in project settings
/// </summary>
public static class Layers
{
    /// <summary>
    /// Indices run from 0 to 30, so each one fits a bit of the int masks below.
    /// </summary>
    public static readonly int Default = 0;
    public static readonly int TransparentFX = 1;
    public static readonly int IgnoreRaycast = 2;
    public static readonly int DamageTrigger = 3;
    public static readonly int Water = 4;
    public static readonly int UI = 5;
    public static readonly int DropCrateInside = 6;
    public static readonly int PlayerPush = 7;
    public static readonly int ParticleKill = 8;

    public static readonly int Ghost = 9;
    public static readonly int Agent = 10;
    public static readonly int Terrain = 11;
    public static readonly int Floor = 12;
    public static readonly int AgentInside = 13;
    public static readonly int Invisible = 14;
    public static readonly int Dynamic = 15;
    public static readonly int Ragdoll = 16;
    public static readonly int RaycastHit = 17;

    public static readonly int DropCrate = 18;
    public static readonly int IgnoreCaveLights = 19;
    public static readonly int IgnoreInteriorLight = 20;
    public static readonly int IgnoreExteriorLights = 21;
    public static readonly int ZoneTrigger = 22;
    public static readonly int InteriorZone = 23;
    public static readonly int MainZone = 24;

    public static readonly int ZoneA = 25;
    public static readonly int ZoneB = 26;
    public static readonly int ZoneC = 27;
    public static readonly int ZoneD = 28;
    public static readonly int UndergroundZone = 29;
    public static readonly int ExteriorZone = 30;

    /// <summary>
    /// Excludes ten layers; for example, ~GetMask(2, 9) alone is ~(4 | 512) = ~516 = -517, which
    /// has every bit set except 2 and 9.
    /// </summary>
    public static int MaskToolRaycast => ~GetMask(IgnoreRaycast, Ghost, ZoneTrigger, Agent, AgentInside, Invisible, PlayerPush, UI, Water, ParticleKill);
    /// <summary>
    /// Unlike MaskToolRaycast it keeps Agent, AgentInside and PlayerPush, so physical-object
    /// queries also hit agents.
    /// </summary>
    public static int MaskPhysicalObject => ~GetMask(IgnoreRaycast, Ghost, ZoneTrigger, Invisible, UI, Water, ParticleKill);
    /// <summary>
    /// Lists the same ten layers as MaskToolRaycast in a different order, so the two masks are
    /// equal.
    /// </summary>
    public static int MaskExplosionVisibility => ~GetMask(IgnoreRaycast, Ghost, ZoneTrigger, Agent, AgentInside, PlayerPush, Invisible, UI, Water, ParticleKill);
    /// <summary>
    /// (1 &lt;&lt; 10) | (1 &lt;&lt; 13) = 1024 + 8192 = 9216.
    /// </summary>
    public static int MaskAgent => GetMask(Agent, AgentInside);
    /// <summary>
    /// Bits 24, 4 and 30: 16777216 + 16 + 1073741824 = 1090519056, a subset of MaskZones.
    /// </summary>
    public static int MaskMainZone => GetMask(MainZone, Water, ExteriorZone);
    /// <summary>
    /// Nine zone layers, built with the nine-argument overload.
    /// </summary>
    public static int MaskZones => GetMask(MainZone, Water, ExteriorZone, ZoneA, ZoneB, ZoneC, ZoneD, UndergroundZone, InteriorZone);
    /// <summary>
    /// Adds bit 11 (2048) to the zone mask; combining masks with | works because each layer is a
    /// separate bit.
    /// </summary>
    public static int MaskTerrainZones => GetMask(Terrain) | MaskZones;

    /// <summary>
    /// The overloads differ only in arity. A layer passed twice sets its bit once, and layer 31
    /// would set the sign bit and make the mask negative.
    /// </summary>
    public static int GetMask(int layer0) => 1 << layer0;
    public static int GetMask(int layer0, int layer1) => (1 << layer0) | (1 << layer1);
    public static int GetMask(int layer0, int layer1, int layer2) => (1 << layer0) | (1 << layer1) | (1 << layer2);
    public static int GetMask(int layer0, int layer1, int layer2, int layer3) => (1 << layer0) | (1 << layer1) | (1 << layer2) | (1 << layer3);
    public static int GetMask(int layer0, int layer1, int layer2, int layer3, int layer4) => (1 << layer0) | (1 << layer1) | (1 << layer2) | (1 << layer3) | (1 << layer4);
    public static int GetMask(int layer0, int layer1, int layer2, int layer3, int layer4, int layer5) => (1 << layer0) | (1 << layer1) | (1 << layer2) | (1 << layer3) | (1 << layer4) | (1 << layer5);
    public static int GetMask(int layer0, int layer1, int layer2, int layer3, int layer4, int layer5, int layer6) => (1 << layer0) | (1 << layer1) | (1 << layer2) | (1 << layer3) | (1 << layer4) | (1 << layer5) | (1 << layer6);
    public static int GetMask(int layer0, int layer1, int layer2, int layer3, int layer4, int layer5, int layer6, int layer7) => (1 << layer0) | (1 << layer1) | (1 << layer2) | (1 << layer3) | (1 << layer4) | (1 << layer5) | (1 << layer6) | (1 << layer7);
    public static int GetMask(int layer0, int layer1, int layer2, int layer3, int layer4, int layer5, int layer6, int layer7, int layer8) => (1 << layer0) | (1 << layer1) | (1 << layer2) | (1 << layer3) | (1 << layer4) | (1 << layer5) | (1 << layer6) | (1 << layer7) | (1 << layer8);
    public static int GetMask(int layer0, int layer1, int layer2, int layer3, int layer4, int layer5, int layer6, int layer7, int layer8, int layer9) => (1 << layer0) | (1 << layer1) | (1 << layer2) | (1 << layer3) | (1 << layer4) | (1 << layer5) | (1 << layer6) | (1 << layer7) | (1 << layer8) | (1 << layer9);
}
