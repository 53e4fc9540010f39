/*
 * Asset holding hit-confirmation audio clips, empty by default.
 */
using UnityEngine;

public class UiHitDefinition : Definition
{
    public AudioClip[] HitConfirmation = EmptyArray<AudioClip>.Value;
}
