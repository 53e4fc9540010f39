/*
 * Asset holding two decal textures: a loading placeholder and an error decal.
 */
using UnityEngine;

public class DecalConfig : ScriptableObject {
    public Texture2D LoadingPlaceholder;
    public Texture2D ErrorDecal;
}
