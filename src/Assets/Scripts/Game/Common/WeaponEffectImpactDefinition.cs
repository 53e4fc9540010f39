/*
 * Picks one effect for a weapon hit and plays it once. Tree hits use TreeEffect. Hits with a known
 * physics material use the matching Materials entry, or DefaultEffect if none matches. Hits with
 * no material play nothing.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Weapons/Weapon Effect Material Hit")]
public class WeaponEffectMaterialHit : WeaponEffect
{
    [ReorderableList(SingleLine = true)]
    public Element[] Materials = EmptyArray<Element>.Value;

    [Tooltip("Default effect used when material-specific effect is not found")]
    public WeaponEffectDefinition DefaultEffect;

    [Tooltip("Effect for all terrain trees")]
    public WeaponEffectDefinition TreeEffect;

    public override void Play(UnityEngine.Networking.NetworkIdentity owner, in HitData data, bool playForOwner)
    {
        if (TryGetEffect(Materials, in data, TreeEffect, DefaultEffect, out var effect))
            effect.PlayOneShot(owner, in data, playForOwner);
    }

    private static bool TryGetEffect(Element[] effects, in HitData data, WeaponEffectDefinition treeEffect, WeaponEffectDefinition defaultEffect, out WeaponEffectDefinition effect)
    {
        // Trees are checked before the material lookup, so a tree hit never reaches Materials or
        // DefaultEffect.
        if (data.IsTreeHit())
        {
            effect = treeEffect;
            return effect != null;
        }

        if (data.TryGetHitMaterial(out var material))
        {
            for (int i = 0; i < effects.Length; i++)
            {
                // The first matching entry wins, and later duplicates for the same material are
                // ignored.
                if (effects[i].Material == material)
                {
                    effect = effects[i].Effect;
                    // A matching entry with a null Effect plays nothing and does not fall back to
                    // DefaultEffect.
                    return effect != null;
                }
            }

            effect = defaultEffect;
            return effect != null;
        }

        effect = null;
        return false;
    }

    [System.Serializable]
    public struct Element
    {
        public PhysicsMaterial Material;
        public WeaponEffectDefinition Effect;
    }
}
