using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using Object = UnityEngine.Object;

/// Additional audio sources that are enabled/disabled together with the zone.
/// Only works with main camera (and its audio listener component).
[ValidateComponent(typeof(Zone))]
public class ZoneAudioSources : MonoBehaviour
{
    /*  PROPERTIES    */
    
    [Validate("AudioSource, which are part of ZoneAudioSources must be disabled")]
    protected bool ValidateSourcesDisabled => m_sources.All(s => s == null || s.enabled == false);
    
    public ArrayReader<AudioSource> Sources => m_sources;
    
    /*  ATTRIBUTES    */
    
    [SerializeField, NotNull]
    private AudioSource[] m_sources = EmptyArray<AudioSource>.Value;
    
    /*  UNITY EDITOR METHODS    */
        
    [Button]
    private void LoadSources()
    {
        // Detects audiosources from opened scene.
        // Please note, the zone must work as getter so no references are injected beyond scene.

        if (TryGetComponent(out Zone zone) == false)
        {
            Debug.LogError($"ZoneAudioSources must be on the game object with Zone component");
            return;
        }

        var list = new System.Collections.Generic.List<AudioSource>(128);

        foreach (var root in gameObject.scene.GetRoots())
        {
            foreach (var source in root.GetComponentsInChildren<AudioSource>(true))
            {
                if (zone.Contains(source.transform.position))
                    list.Add(source);
            }
        }
        
        m_sources = list.ToArray();
        EditorUtils.SetDirty(this);
    }

    [Button]
    private void DisableSources()
    {
        foreach (var source in m_sources)
        {
            source.enabled = false;
            EditorUtils.SetDirty(source);
        }
    }
}
