/*
 * Plain data class describing a tagged paint pattern with its coating and decals.
 */
using UnityEngine;

public class DataPaintPattern
{
    public string Tag;

    public PaintCoating Coating;

    public PaintDecal[] Decals;
}
