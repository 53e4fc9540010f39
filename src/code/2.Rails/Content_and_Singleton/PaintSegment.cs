/*
 * Keeps per-segment paint assignments as palette pattern indices and pushes the matching palette
 * runtime data onto paint elements. Named items carry one index each. Grid modules get an
 * exterior/interior/guts triple, looked up by the side they face (left, right or top) and by their
 * z layer, and top cover elements reuse the exterior entry of the top triples. Editing methods
 * change these indices and mark the component dirty for network sync, while NotifyPaletteChanged
 * repaints each element whose index bit is set in the given mask. The same state is written and
 * read as raw bytes for the network and copied into DataPaintSegment for persistence.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary>
/// Main paint container for segments. Responsible to manage the paint elements in the parent segment by storing
/// the index of the palette pattern and distributing the pattern data accordingly.
/// It has capabilities to override the palette pattern per-element without requiring changes in the palette.
/// </summary>
[ExecuteAlways]
public class PaintSegment : PaintContainer, IPersistentBehaviour<DataPaintSegment>
{
	/// <summary>
	/// One directly painted element: Name is the key used by Save and Load, PatternId is the
	/// palette index, and DecalLayer is both the layer passed to ApplyPaint and the filter that
	/// SetPattern matches against.
	/// </summary>
	[Serializable]
	public struct NamedItem
	{
		[UsedImplicitly, NotNull] public string Name;
		[UsedImplicitly, NotNull] public PaintElementBase Element;
		[FormerlySerializedAs("PaintIndex")] public byte PatternId;
		public PaintDecalLayer DecalLayer;
	}

	public const AxisFlags Left = AxisFlags.Left;
	public const AxisFlags Right = AxisFlags.Right;
	public const AxisFlags Top = AxisFlags.Top;
	/// <summary>
	/// Default module selection for SetPattern, covering all three module arrays.
	/// </summary>
	public const AxisFlags LeftRightTopAxes = AxisFlags.Left | AxisFlags.Right | AxisFlags.Top;

	/// <summary>
	/// Client-to-server message whose payload is the whole paint state: the sender runs OnSerialize
	/// and the receiver runs OnDeserialize, so both sides must agree on item count and array
	/// lengths.
	/// </summary>
	private static readonly MessageProxy<PaintSegment> m_cmdUpdatePattern = new(
		87, true, (comp, writer) =>
		{
			comp.OnSerialize(writer, false);
		},
		(comp, msg) =>
		{
			comp.OnDeserialize(msg.reader, false);
		}, 0, "CmdUpdatePattern");

	[UsedImplicitly]
	[NotNull]
	[SerializeField]
	private GridContainer m_grid;

	/// <summary>
	/// Exterior, Interior, Guts pattern indices
	/// </summary>
	[SerializeField, Tooltip("Paint index for exterior, interior, guts")]
	private Vector3Int[] m_leftModulePaints = EmptyArray<Vector3Int>.Value;

	/// <summary>
	/// Exterior, Interior, Guts pattern indices
	/// </summary>
	[SerializeField, Tooltip("Paint index for exterior, interior, guts")]
	private Vector3Int[] m_rightModulePaints = EmptyArray<Vector3Int>.Value;

	/// <summary>
	/// Same layout for modules facing up, with one entry per 4-unit z layer, matching SetSize and
	/// GetModulePattern.
	/// </summary>
	[SerializeField, Tooltip("Paint index for exterior, interior, guts")]
	private Vector3Int[] m_topModulePaints = EmptyArray<Vector3Int>.Value;

	[SerializeField] private NamedItem[] m_items = EmptyArray<NamedItem>.Value;

	[UsedImplicitly]
	[NotNull, SerializeField] 
	private PaintElement[] m_topCoverElements = EmptyArray<PaintElement>.Value;

	private TrainWagons m_wagons;
	/// <summary>
	/// Translation that moves the grid's world center to the local origin; every ApplyPaint and
	/// GetWorldToLocal use it.
	/// </summary>
	private Matrix4x4 m_paintOffset;
	/// <summary>
	/// Train-relative variant built by UpdateOffsetMatrices; it falls back to m_paintOffset when
	/// the segment can't be located in the train.
	/// </summary>
	private Matrix4x4 m_paintOffsetScaling;

	/// <summary>
	/// Modules registered through AddModule; being a HashSet, a module registered twice is kept
	/// once.
	/// </summary>
	private HashSet<PaintGridModule> m_modules = new HashSet<PaintGridModule>();

	public GridContainer Grid => m_grid;
	public ArrayReader<NamedItem> Items => new ArrayReader<NamedItem>(m_items);

	[Display] public int ModuleCount => m_modules.Count;

	public Vector3Int[] LeftModulePaints => m_leftModulePaints;
	public Vector3Int[] RightModulePaints => m_rightModulePaints;
	public Vector3Int[] TopModulePaints => m_topModulePaints;

	protected override void Reset()
	{
		base.Reset();

		// The grid is picked up only when a Wagon sits on the same GameObject; otherwise the field
		// is cleared.
		m_grid = gameObject.TryGetComponent(out Wagon wagon) ? wagon.Grid : null;
	}

	private void OnValidate()
	{
		UpdateTransforms();
		NotifyPaletteChanged(BitField32.Full);
	}

	protected override void Awake()
	{
		// Assigned only here, from the grid's position at Awake, so later grid moves don't change
		// the offset.
		m_paintOffset = Matrix4x4.Translate(-transform.InverseTransformPoint(m_grid.WorldCenter));
		base.Awake();
	}

	protected override void OnEnable()
	{
		UpdateTransforms();
		base.OnEnable();
	}

	/// <summary>
	/// No length prefixes: one byte per item, then three bytes per entry of the left, right and top
	/// arrays, in that order. OnDeserialize reads in the same order, so the arrays must have equal
	/// lengths on both ends.
	/// </summary>
	public override bool OnSerialize(NetworkWriter writer, bool initialState)
	{
		foreach (var l in m_items)
			writer.WriteByte(l.PatternId);

		WriteModuleIndices(writer, m_leftModulePaints);
		WriteModuleIndices(writer, m_rightModulePaints);
		WriteModuleIndices(writer, m_topModulePaints);

		return true;
	}

	public override void OnDeserialize(NetworkReader reader, bool initialState)
	{
		for (int i = 0; i < m_items.Length; i++)
			m_items[i].PatternId = reader.ReadByte();

		ReadModuleIndices(reader, m_leftModulePaints);
		ReadModuleIndices(reader, m_rightModulePaints);
		ReadModuleIndices(reader, m_topModulePaints);

		// Full mask, since any index may have changed.
		NotifyPaletteChanged(BitField32.Full);

		// On the server, marking everything dirty sends the received state on to the other
		// clients.
		if (NetworkServer.active)
			SetDirtyBit(uint.MaxValue);
	}

	private static void WriteModuleIndices(NetworkWriter writer, Vector3Int[] indices)
	{
		foreach (var moduleIndex in indices)
		{
			// Each component travels as a single byte, so the reader gets values in 0–255.
			writer.WriteByte((byte)moduleIndex.x);
			writer.WriteByte((byte)moduleIndex.y);
			writer.WriteByte((byte)moduleIndex.z);
		}
	}

	private static void ReadModuleIndices(NetworkReader reader, Vector3Int[] indices)
	{
		for (int i = 0; i < indices.Length; i++)
		{
			indices[i].x = reader.ReadByte();
			indices[i].y = reader.ReadByte();
			indices[i].z = reader.ReadByte();
		}
	}

	public void SendClientChanges()
	{
		// send changed pattern data to the host if we are in a host-client connection, but not in a server-only connection
		if (!NetworkServer.active && NetworkClient.active)
			if (syncVarDirtyBits != 0)
			{
				// Clearing after sending keeps the same changes from going out again on the next
				// call.
				m_cmdUpdatePattern.SendToServer(this, netIdentity);
				ClearAllDirtyBits();
			}
	}

	private void UpdateOffsetMatrices()
	{
		if (m_wagons == null)
			m_wagons = gameObject.GetComponentInParent<TrainWagons>(true);
		
		if (m_wagons != null && TryCalculateSegmentPosition(out var frontTracks, out var segmentPosition, out var segmentLength, out var trainLength))
		{
			// For example, a trainLength of 40 gives a scale of 2, so z is halved and the train
			// spans 20 units; the product applies the translation before the scaling.
			float scale = trainLength / 20f;
			Vector3 offset = transform.InverseTransformPoint(m_grid.WorldCenter);
			// Measures z from the train's midpoint: the z of the front tracks, plus the segment's
			// position along the train, minus half the train length.
			offset.z = transform.InverseTransformPoint(frontTracks.position).z + segmentPosition - trainLength * 0.5f;

			var translation = Matrix4x4.Translate(-offset);
			var scaling = Matrix4x4.Scale(new Vector3(1.0f, 1.0f, 1.0f / scale));
			m_paintOffsetScaling = scaling * translation;
		}
		else
			m_paintOffsetScaling = m_paintOffset;
	}

	/// <summary>
	/// Walks the wagons front to back, adding each wagon's front overhang, then its wheelbase plus
	/// rear overhang plus distance. For example, with two wagons each having front overhang 1,
	/// wheelbase 8 and rear overhang 1, the second wagon gets segmentPosition 11 (1+9+1) and
	/// trainLength is 20. If no wagon's transform is this one, found stays false and frontTracks
	/// stays null.
	/// </summary>
	private bool TryCalculateSegmentPosition(out Transform frontTracks, out float segmentPosition, out float segmentLength, out float trainLength)
	{
		segmentPosition = 0f;
		segmentLength = 0f;
		bool found = false;
		
		float position = 0.0f;
		float distance = m_wagons.WagonDistance * 0;
		frontTracks = null;

		foreach (WagonData wagonData in m_wagons.Wagons)
		{
			position += wagonData.FrontOverhang;
			float length = wagonData.WheelBase + wagonData.RearOverhang;

			// A later match overwrites an earlier one.
			if (wagonData.Wagon.transform == transform)
			{
				frontTracks = wagonData.Wagon.FrontTracks;
				segmentPosition = position;
				segmentLength = length;
				found = true;
			}
			
			position += length + distance;
		}
		
		trainLength = position;
		return found;
	}

	/// <summary>
	/// Paints the new module right away with the full mask, so modules added after the last palette
	/// notification still get their patterns.
	/// </summary>
	public void AddModule(PaintGridModule module)
	{
		m_modules.Add(module);
		module.SetPaintTransform(this);

		if (Palette != null)
			ApplyModulePaint(module, Palette, GetModulePattern(module.Module), BitField32.Full);
	}

	public void RemoveModule(PaintGridModule module)
	{
		m_modules.Remove(module);
	}

	[Button]
	public void NotifyPaletteChanged()
	{
		NotifyPaletteChanged(BitField32.Full);
	}

	public override void NotifyPaletteChanged(BitField32 changedPatternMask)
	{
		var palette = Palette;

		// Top cover elements pair by index with m_topModulePaints and use only its exterior value;
		// entries beyond the shorter of the two are not painted.
		foreach (var ni in m_items)
			ApplyPaint(ni.Element, palette, ni.PatternId, changedPatternMask, ni.DecalLayer);

		// most top and left top cover uses the top module
		for (int topCoverIndex = Mathf.Min(m_topCoverElements.Length, m_topModulePaints.Length),
		     i = 0;
		     i < topCoverIndex;
		     i++)
			ApplyPaint(m_topCoverElements[i], palette, m_topModulePaints[i].x, changedPatternMask,
				PaintDecalLayer.Exterior);

		// Null entries are skipped; with Unity's overloaded equality this also covers destroyed
		// modules.
		foreach (var module in m_modules)
			if (module != null)
				ApplyModulePaint(module, palette, GetModulePattern(module.Module), changedPatternMask);
	}

	private void ApplyModulePaint(PaintGridModule module,
		PaintPalette palette,
		Vector3Int patterns,
		BitField32 changedPatternMask)
	{
		// The exterior case is painted unconditionally, while interior and guts are optional.
		ApplyPaint(module.ExteriorCase, palette, patterns.x, changedPatternMask, PaintDecalLayer.Exterior);

		if (module.InteriorCase != null)
			ApplyPaint(module.InteriorCase, palette, patterns.y, changedPatternMask, PaintDecalLayer.Interior);

		if (module.Guts != null)
			ApplyPaint(module.Guts, palette, patterns.z, changedPatternMask, PaintDecalLayer.Guts);
	}

	private void ApplyPaint(PaintElementBase element,
		PaintPalette palette,
		int index,
		BitField32 applyMask,
		PaintDecalLayer decalLayer)
	{
		// Negative indices such as -1 skip painting; otherwise only indices whose bit is set in
		// the mask are touched.
		if (index >= 0 && applyMask.GetBit(index))
		{
			// With no palette the element still receives ApplyPaint, with a null runtime.
			var runtime = palette != null ? palette.GetRuntime(index) : null;
			element.ApplyPaint(runtime, decalLayer, m_paintOffset);
		}
	}

	[Button]
	public void UpdateTransforms()
	{
		foreach (var item in m_items)
			item.Element.SetPaintTransform(this);

		foreach (var element in m_topCoverElements)
			element.SetPaintTransform(this);

		foreach (var module in m_modules)
			module.SetPaintTransform(this);
	}

	public void SetItemPattern(int itemIndex, byte patternId)
	{
		// No bounds check here, so an out-of-range itemIndex throws; any change marks every dirty
		// bit.
		m_items[itemIndex].PatternId = patternId;
		SetDirtyBit(uint.MaxValue);
	}

	public Vector3Int GetModulePattern(GridModule module)
	{
		// Integer division groups z into 4-unit layers. For example, Min.z 9 gives layer 2, and
		// any Min.z from -3 to 3 gives layer 0, because division truncates toward zero.
		int layer = module.Bounds.Min.z / 4;
		// Only left, right and top have arrays; other directions get an empty array and the
		// (-1,-1,-1) fallback.
		return GetModuleArray(module.OrientedExteriorDirection).At(layer, new Vector3Int(-1, -1, -1));
	}

	/// <summary>
	/// Individual pattern's index will be stored in the components
	/// The components will apply their pattern based on their own properties (exterior, interior etc)
	/// </summary>
	public void SetModulePattern(GridModule module, Vector3Int patternId)
	{
		int layer = module.Bounds.Min.z / 4;

		var patterns = GetModuleArray(module.OrientedExteriorDirection);

		// Out-of-range layers are ignored and leave nothing dirty.
		if (layer >= 0 && layer < patterns.Length)
		{
			patterns[layer] = patternId;
			SetDirtyBit(uint.MaxValue);
		}
	}

	/// <summary>
	/// Allows setting only a single layer of the pattern.
	/// </summary>
	public void SetModulePattern(GridModule module, byte patternId, PaintDecalLayer layers)
	{
		// Starts from the current triple, so unselected channels keep their values and only
		// selected ones take patternId.
		var indices = GetModulePattern(module);

		if ((layers & PaintDecalLayer.Exterior) != 0)
			indices.x = patternId;
		if ((layers & PaintDecalLayer.Interior) != 0)
			indices.y = patternId;
		if ((layers & PaintDecalLayer.Guts) != 0)
			indices.z = patternId;

		SetModulePattern(module, indices);
	}

	/// <summary>
	/// Swaps every occurrence of one index for another across the items and all module arrays; it
	/// marks dirty and returns true only if something matched.
	/// </summary>
	public bool ReplacePattern(byte searchPatternId, byte replaceByPatternId)
	{
		bool dirty = false;

		for (int i = 0; i < m_items.Length; i++)
		{
			ref var item = ref m_items[i];
			item.PatternId = ReplacePattern(item.PatternId, ref dirty, searchPatternId, replaceByPatternId);
		}
		
		ReplacePattern(m_leftModulePaints, ref dirty, searchPatternId, replaceByPatternId);
		ReplacePattern(m_rightModulePaints, ref dirty, searchPatternId, replaceByPatternId);
		ReplacePattern(m_topModulePaints, ref dirty, searchPatternId, replaceByPatternId);
		
		if (dirty)
			SetDirtyBit(uint.MaxValue);

		return dirty;
	}

	public void ReplacePattern(Vector3Int[] modulePaintArray,
		ref bool dirty,
		byte searchPatternId,
		byte replaceByPatternId)
	{
		for (int i = 0; i < modulePaintArray.Length; i++)
		{
			ref var modulePaints = ref modulePaintArray[i];
			modulePaints.x = ReplacePattern(modulePaints.x, ref dirty, searchPatternId, replaceByPatternId);
			modulePaints.y = ReplacePattern(modulePaints.y, ref dirty, searchPatternId, replaceByPatternId);
			modulePaints.z = ReplacePattern(modulePaints.z, ref dirty, searchPatternId, replaceByPatternId);
		}
	}

	private static byte ReplacePattern(int patternId, ref bool dirty, byte searchPatternId, byte replaceByPatternId)
	{
		if (patternId == searchPatternId)
		{
			dirty = true;
			return replaceByPatternId;
		}

		return (byte)patternId;
	}

	/// <summary>
	/// Moves every index in [startingPatternId, PaintPalette.PatternCount) by offset, clamped to
	/// 0–255. For example, with start 5 and offset 2, index 7 becomes 9 and index 3 is untouched;
	/// with offset -10, index 5 becomes 0. Returns true when any value changed.
	/// </summary>
	public bool ShiftPattern(byte startingPatternId, int offset)
	{
		bool dirty = false;

		for (int i = 0; i < m_items.Length; i++)
		{
			ref var item = ref m_items[i];
			item.PatternId = ShiftPattern(item.PatternId, ref dirty, startingPatternId, offset);
		}

		ShiftPattern(m_leftModulePaints, ref dirty, startingPatternId, offset);
		ShiftPattern(m_rightModulePaints, ref dirty, startingPatternId, offset);
		ShiftPattern(m_topModulePaints, ref dirty, startingPatternId, offset);

		if (dirty)
			SetDirtyBit(uint.MaxValue);

		return dirty;
	}

	public void ShiftPattern(Vector3Int[] modulePaintArray,
		ref bool dirty,
		byte startingPatternId,
		int offset)
	{
		for (int i = 0; i < modulePaintArray.Length; i++)
		{
			ref var modulePaints = ref modulePaintArray[i];
			modulePaints.x = ShiftPattern(modulePaints.x, ref dirty, startingPatternId, offset);
			modulePaints.y = ShiftPattern(modulePaints.y, ref dirty, startingPatternId, offset);
			modulePaints.z = ShiftPattern(modulePaints.z, ref dirty, startingPatternId, offset);
		}
	}

	private static byte ShiftPattern(int patternId, ref bool dirty, byte startingPatternId, int offset)
	{
		byte newPatternId = patternId >= startingPatternId && patternId < PaintPalette.PatternCount
			? (byte)Mathf.Clamp(patternId + offset, 0, (byte)255)
			: (byte)patternId;

		// Dirty only when a value actually changed, so an offset of zero reports false.
		dirty |= newPatternId != patternId;
		return newPatternId;
	}

	/// <summary>
	/// Items are matched by their own DecalLayer; module arrays are chosen by moduleFlags and
	/// written only on the channels in layers. SetDirtyBit receives 0 when nothing was selected.
	/// </summary>
	public void SetPattern(byte patternId, PaintDecalLayer layers, AxisFlags moduleFlags = LeftRightTopAxes)
	{
		uint dirtyMask = 0;
		
		for (int i = 0; i < m_items.Length; i++)
		{
			ref var item = ref m_items[i];

			if ((item.DecalLayer & layers) != 0)
			{
				item.PatternId = patternId;
				dirtyMask = uint.MaxValue;
			}
		}

		if ((layers & (PaintDecalLayer.Exterior | PaintDecalLayer.Interior | PaintDecalLayer.Guts)) != 0)
		{
			if ((moduleFlags & AxisFlags.Left) != 0)
			{
				SetPattern(patternId, m_leftModulePaints, layers);
				// A selected array marks dirty even when it is empty.
				dirtyMask = uint.MaxValue;
			}
			if ((moduleFlags & AxisFlags.Right) != 0)
			{
				SetPattern(patternId, m_rightModulePaints, layers);
				dirtyMask = uint.MaxValue;
			}
			if ((moduleFlags & AxisFlags.Top) != 0)
			{
				SetPattern(patternId, m_topModulePaints, layers);
				dirtyMask = uint.MaxValue;
			}
		}
		
		SetDirtyBit(dirtyMask);
	}

	public static void SetPattern(int patternId, Vector3Int[] modulePaintArray, PaintDecalLayer layers)
	{
		for (int i = 0; i < modulePaintArray.Length; i++)
		{
			ref var modulePaints = ref modulePaintArray[i];
			if ((layers & PaintDecalLayer.Exterior) != 0)
				modulePaints.x = patternId;
			if ((layers & PaintDecalLayer.Interior) != 0)
				modulePaints.y = patternId;
			if ((layers & PaintDecalLayer.Guts) != 0)
				modulePaints.z = patternId;
		}
	}

	/// <summary>
	/// Returns the live arrays, so callers writing into them change this segment directly; a flag
	/// that matches no case, including a combined one, gets an empty array.
	/// </summary>
	public Vector3Int[] GetModuleArray(AxisFlags exteriorDirection)
	{
		switch (exteriorDirection)
		{
			case AxisFlags.Left:
				return m_leftModulePaints;
			case AxisFlags.Right:
				return m_rightModulePaints;
			case AxisFlags.Top:
				return m_topModulePaints;
			default:
				return EmptyArray<Vector3Int>.Value;
		}
	}

	public Matrix4x4 GetWorldToLocal()
	{
		// Maps world space to the segment's local space, then shifts it so the grid center is the
		// origin.
		return m_paintOffset * transform.worldToLocalMatrix;
	}

	[Button]
	private void SetSize()
	{
		// One entry per 4-unit z layer, the same grouping GetModulePattern uses; Array.Resize
		// keeps existing entries and pads new ones with zero vectors.
		Array.Resize(ref m_leftModulePaints, m_grid.SizeZ / 4);
		Array.Resize(ref m_rightModulePaints, m_grid.SizeZ / 4);
		Array.Resize(ref m_topModulePaints, m_grid.SizeZ / 4);
	}

	[Button]
	private void LoadElements()
	{
		// Undo is recorded before the arrays are replaced; rebuilt items start with PatternId 0
		// and the default DecalLayer.
		this.RecordCompleteUndo();
		// Children carrying a GridModule are left out. Of the rest, those whose parent name
		// contains "CoverModule" become top cover elements, and the others become named items.
		m_items = GetComponentsInChildren<PaintElement>(true)
		   .Where(s => !s.TryGetComponent(out GridModule _) && !s.transform.parent.name.Contains("CoverModule"))
		   .Select(s => new NamedItem { Element = s, Name = s.name })
		   .ToArray();

		m_topCoverElements = GetComponentsInChildren<PaintElement>(true)
		   .Where(s => !s.TryGetComponent(out GridModule _) && s.transform.parent.name.Contains("CoverModule"))
		   .ToArray();
		this.SetDirty();
	}

	/// <summary>
	/// Items are keyed by Name, so items sharing a name write one entry and the later item wins.
	/// </summary>
	void IPersistentBehaviourBase<DataPaintSegment>.Save(DataPaintSegment data)
	{
		foreach (var item in m_items)
			data.Elements[item.Name] = item.PatternId;

		data.TopModules = m_topModulePaints.CloneArray();
		data.LeftModules = m_leftModulePaints.CloneArray();
		data.RightModules = m_rightModulePaints.CloneArray();
	}

	/// <summary>
	/// Items missing from data get pattern 0. Arrays copy only the overlapping prefix, so entries
	/// past the shorter length keep their current values. No repaint happens here; LoadPaintJob
	/// calls NotifyPaletteChanged afterwards.
	/// </summary>
	void IPersistentBehaviour<DataPaintSegment>.Load(DataPaintSegment data)
	{
		for (int i = 0; i < m_items.Length; i++)
			m_items[i].PatternId = data.Elements.GetValueOrDefault(m_items[i].Name, (byte)0);

		Array.Copy(data.TopModules, m_topModulePaints, Math.Min(data.TopModules.Length, m_topModulePaints.Length));
		Array.Copy(data.LeftModules, m_leftModulePaints, Math.Min(data.LeftModules.Length, m_leftModulePaints.Length));
		Array.Copy(data.RightModules, m_rightModulePaints, Math.Min(data.RightModules.Length, m_rightModulePaints.Length));
	}
}
