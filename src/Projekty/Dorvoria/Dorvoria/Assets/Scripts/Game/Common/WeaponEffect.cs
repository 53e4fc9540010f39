using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary>
/// Base abstract definition class that defines effects behavior used when <see cref="WeaponUser"/> hits a <see cref="IHitTarget"/>
/// </summary>
public abstract class WeaponEffect : Definition
{
    /// <summary>
    /// Called when hit target is affected
    /// </summary>
    /// <param name="data">Weapon hit data</param>
    /// <param name="playForOwner">True if the owner of the weapon should also play this effect</param>
    public abstract void Play(NetworkIdentity owner, in HitData data, bool playForOwner);
}

/// <summary>
/// A collection of <see cref="PooledEffect"/>'s used when the <see cref="WeaponUser"/> hits given <see cref="IHitTarget"/>
/// </summary>
[CreateAssetMenu(menuName = "Game/Weapons/Weapon effect")]
public class WeaponEffectDefinition : Definition
{
    [ReorderableList(SingleLine = true)]
    [FormerlySerializedAs("m_effects")]
    public Element[] Effects = EmptyArray<Element>.Value;

    [System.Serializable]
    public struct Element
    {
        [NotNull]
        public PooledEffect Effect;
        [EnumFlag]
        public WeaponEffectFlags Flags;
    }
}
