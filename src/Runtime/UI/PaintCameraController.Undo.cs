/*
 * Restores one step of the paint undo history. The pattern comes back from its saved JSON, and
 * each segment reloads its paint by index. The palette and every segment are then marked fully
 * dirty and sent to clients.
 */
using Newtonsoft.Json;

public partial class PaintCameraController
{
    /// <summary>Puts back the selection, the selected pattern and the segments' paint of a step of the undo history.</summary>
    void ApplyUndoState(PaintUndoState state)
    {
        // Recording stays off while the state is applied, so these changes add no undo steps of
        // their own; the finally block puts back the earlier flag even when loading throws.
        bool prev = m_allowRecordUndo;
        m_allowRecordUndo = false;
        try
        {
            m_selectedPattern = state.PatternIndex;
            m_selectedDecal = state.DecalIndex;
            var pattern = JsonConvert.DeserializeObject<PaintPalette.Pattern>(state.SerializedPattern, JsonSettings.Save);
            pattern.Validate();
            ActivePattern = pattern;

            var segments = m_palette.GetComponentsInChildren<PaintSegment>();
            // Segments pair with saved paints by index; when the counts differ, the surplus on
            // either side is left untouched.
            for (int i = 0; i < segments.Length && i < state.SegmentsPaint.Count; i++)
            {
                ((IPersistentBehaviour<DataPaintSegment>)segments[i]).Load(state.SegmentsPaint[i]);
                segments[i].SetDirtyBit(uint.MaxValue);
                segments[i].SendClientChanges();
            }

            m_palette.SetDirtyBits(m_selectedPattern, true, byte.MaxValue);
            m_palette.Apply();
            m_palette.SendClientChanges();
            RefreshPaletteUI();
            RefreshPatternUI();
        }
        finally
        {
            m_allowRecordUndo = prev;
        }
    }
}
