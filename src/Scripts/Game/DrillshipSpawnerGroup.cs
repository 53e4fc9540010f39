/*
 * Collects the DrillshipSpawners under this object and links each one back to this group. A debug
 * view lists every tracked drillship across them by spawn time.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class DrillshipSpawnerGroup : MonoBehaviour
{
    public DrillshipSpawner[] Spawners { get => m_spawners; set => m_spawners = value; }

    [NotNull, SerializeField] private DrillshipSpawner[] m_spawners = EmptyArray<DrillshipSpawner>.Value;

    [DisplayPlay(20)]
    protected DictionaryEnumerable<TrainWagons, float> ActiveDrillships => m_spawners.SelectMany(s => s.Instances.Select(x => new KeyValuePair<TrainWagons, float>(x.Drillship, x.SpawnTime))).OrderBy(s => s.Value).ToDictionaryEnumerable();

    [Button(ButtonFlags.EditMode)]
    protected void Configure()
    {
        // Records undo and marks the group and each spawner dirty, so the editor keeps the
        // reassigned Group fields.
        this.RecordUndo("Configure spawners");
        m_spawners = GetComponentsInChildren<DrillshipSpawner>(true);
        this.SetDirty();

        foreach (var spawner in m_spawners)
        {
            spawner.RecordUndo("Configure spawners");
            spawner.Group = this;
            spawner.SetDirty();
        }
    }
}
