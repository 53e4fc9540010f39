/*
 * Stores a terrain height grid as an asset and samples it with bilinear interpolation. The
 * HeightMap component places one grid in the world by wrapping it in a HeightMapInstance along
 * with its transform. It registers that instance with HeightMaps while enabled and unregisters it
 * when disabled.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

[CreateAssetMenu(menuName = "Game/HeightMapData")]
public class HeightMapData : ScriptableObject
{
    [ReadOnlyField] public Bounds Bounds;
    [ReadOnlyField] public int Width;
    [ReadOnlyField] public int Height;
    public float PixelsPerMeter = 20;
    [HideInInspector] public float[] Data;

    /// <summary>
    /// Row-major layout: with Width 4, [1, 2] reads Data[9].
    /// </summary>
    public float this[int x, int y]
    {
        get => Data[y * Width + x];
        set => Data[y * Width + x] = value;
    }

    /// <summary>
    /// x and z are relative to the grid's placement, in meters. They are scaled to pixels, clamped
    /// to the grid edges and blended between the four surrounding samples. With PixelsPerMeter 20,
    /// x = Bounds.min.x + 0.125 gives uv.x 2.5, lo 2, hi 3 and tx 0.5.
    /// </summary>
    public float GetHeight(float x, float z)
    {
        var uv = new Vector2(x - Bounds.min.x, z - Bounds.min.z) * PixelsPerMeter;
        uv.x = Mathf.Clamp(uv.x, 0f, Width - 1);
        uv.y = Mathf.Clamp(uv.y, 0f, Height - 1);
        var lo = new Vector2I(Mathf.FloorToInt(uv.x), Mathf.FloorToInt(uv.y));
        var hi = new Vector2I(Mathf.CeilToInt(uv.x), Mathf.CeilToInt(uv.y));

        var d00 = this[lo.x, lo.y];
        var d01 = this[lo.x, hi.y];
        var d10 = this[hi.x, lo.y];
        var d11 = this[hi.x, hi.y];

        // On an exact sample lo equals hi, and the 0 keeps a zero-width span out of ILerp.
        var tx = lo.x == hi.x ? 0f : MathUtil.ILerp(uv.x, lo.x, hi.x);
        var ty = lo.y == hi.y ? 0f : MathUtil.ILerp(uv.y, lo.y, hi.y);
        var d0 = MathUtil.Lerp(d00, d10, tx);
        var d1 = MathUtil.Lerp(d01, d11, tx);
        return Bounds.min.y + MathUtil.Lerp(d0, d1, ty);
    }
}

public class HeightMap : MonoBehaviour
{
    [NotNull, SerializeField] HeightMapData m_data;
    HeightMapInstance m_instance = new();

	void OnEnable()
	{
		m_instance.SetData(m_data, transform.position, transform.rotation);
        AddData();
    }

	void OnDisable()
	{
        RemoveData();
    }

    void AddData()
    {
        HeightMaps.Add(m_instance);
    }

    void RemoveData()
    {
        HeightMaps.Remove(m_instance);
    }

    /// <summary>
    /// Remove must run before SetData because HeightMaps finds the cells to clear from the
    /// instance's current placement. If the new placement were set first, the old cells would keep
    /// the instance.
    /// </summary>
    [Button(requireRuntime: false)]
    public void UpdateTransform()
    {
        if (isActiveAndEnabled)
        {
            RemoveData();
            m_instance.SetData(m_data, transform.position, transform.rotation);
            AddData();
        }
    }
}
