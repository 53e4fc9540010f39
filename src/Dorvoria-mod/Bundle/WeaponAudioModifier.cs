/*
 * At bundle init, passes new audio clips for a weapon prefab to ContentPatch.SetValue. It uses the
 * first kind of component found: an AudioSourcePool, then an AudioPlayRandom, then a plain
 * AudioSource. The plain AudioSource receives only the first clip, or null when none are given.
 */
using System;
using UnityEngine;

[CreateAssetMenu(menuName = "Mods/Weapon Audio Modifier", fileName = "WeaponAudioModifier")]
public class WeaponAudioModifier : BundleInitAsset {

    [NotNull]
    public string[] AudioObjectNames = new string[] { "Fire", "Shot" };
    [NotNull]
    public AudioClip[] AudioClips = EmptyArray<AudioClip>.Value;
    [NotNull]
    public GameObject WeaponPrefab;

    public override void Init() {
        if (TryGetComponent(WeaponPrefab, AudioObjectNames, out AudioSourcePool pool)) {
            ContentPatch.SetValue(AudioClips, pool.Clips, v => pool.Clips = v);
        } else if (TryGetComponent(WeaponPrefab, AudioObjectNames, out AudioPlayRandom random)) {
            ContentPatch.SetValue(AudioClips, random.Clips, v => random.Clips = v);
        } else if (TryGetComponent(WeaponPrefab, AudioObjectNames, out AudioSource source)) {
            ContentPatch.SetValue(AudioClips.At(0, null), source.clip, v => source.clip = v);
        }
    }

    /// <summary>
    /// Returns the first T in GetComponentsInChildren order, including inactive objects, whose
    /// object name contains any given name ignoring case. For example, "RifleFireSFX" matches
    /// "Fire".
    /// </summary>
    public static bool TryGetComponent<T>(GameObject root, ArrayReader<string> objectNames, out T result) where T : Component {
        foreach (var com in root.GetComponentsInChildren<T>(true)) {
            foreach (var objName in objectNames) {
                if (com.name.Contains(objName, System.StringComparison.OrdinalIgnoreCase)) {
                    result = com;
                    return true;
                }
            }
        }
        result = null;
        return false;
    }
}
