/*
 * Item definition for a phonograph song, holding its audio clip.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Items/Phonograph Song")]
public class PhonographSong : ItemDefinition
{
    [NotNull]
    public AudioClip AudioClip;
}
