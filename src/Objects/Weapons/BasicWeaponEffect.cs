using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;

/// <summary> Weapon effect, which can spawn fx on impact, including a sparkles </summary>
[CreateAssetMenu(menuName = "Game/Weapons/Weapon effect")]
public class BasicWeaponEffect : WeaponEffect {
  [SerializeField, ReorderableList(SingleLine = true)]
  private Info[] m_effects = EmptyArray<Info>.Value;

  private bool m_containsChildSpawnedEffects = true;

  /// <summary> Call this method from server at all observers to play an effect </summary>
  public override void Play([NotNull] NetworkIdentity owner, in HitData data, bool playForOwner) {
    BasicWeaponEffectRpc.Send(owner, this, data.Position, data.Direction, data.Normal, data.HitIndex, playForOwner);

    foreach (var effect in m_effects) {
      Spawn(effect.Effect, effect.Flags, data.ColliderObject, data.Position, data.Direction, data.Normal, data.HitIndex);
    }
  }

  public void OnRpcPlay(Vector3 position, Vector3 direction, Vector3 normal, int hitIndex) {
    Collider hitCollider = null;

    // Reconstruction of hit point in case we are at client-side. At server-side we don't use Rpc to play effect, it's called directly
    var isHit = HitHelper.RaycastHitReconstruction(new Ray(position, direction), 1f, m_containsChildSpawnedEffects, out var contact);

    if (isHit) {
      // Update effect params with reproduced data
      position = contact.Position;
      normal = contact.Normal;
      hitCollider = contact.Collider;
    }

    // Spawn effect
    foreach (var effect in m_effects) {
      // If reconstruction failed, we shouldn't spawn children effects
      if (isHit || !effect.Flags.HasFlags(WeaponEffectFlags.AsChild)) {
        Spawn(effect.Effect, effect.Flags, hitCollider.GetGameObject(), position, direction, normal, hitIndex);
      }
    }
  }

  private void Awake() {
    m_containsChildSpawnedEffects = false;

    foreach (var info in m_effects) {
      if (info.Flags.HasFlags(WeaponEffectFlags.AsChild)) {
        m_containsChildSpawnedEffects = true;
        break;
      }
    }
  }

  private void Spawn(PooledEffect effect, WeaponEffectFlags flags, GameObject hitTarget, Vector3 position, Vector3 direction, Vector3 normal, int hitIndex) {
    var noHits = (int)flags & 0xF;

    if (noHits > 0 && hitIndex >= noHits) {
      return;
    }

    var rotation = default(Quaternion);

    if ((flags & WeaponEffectFlags.ReflectedDirection) != 0) {
      rotation = Quaternion.LookRotation(Vector3.Reflect(direction, normal));
    } else if ((flags & WeaponEffectFlags.Direction) != 0) {
      rotation = Quaternion.LookRotation(direction);
    } else if ((flags & WeaponEffectFlags.HitDirection) != 0 && hitTarget != null) {
      rotation = hitTarget.transform.rotation;
    } else {
      rotation = Quaternion.LookRotation(normal);
    }

    if ((flags & WeaponEffectFlags.WorldUp) == 0) {
      rotation = Quaternion.AngleAxis(Random.value * 360f, rotation.GetForward()) * rotation;
    }

    if (hitTarget != null && (flags & WeaponEffectFlags.AsChild) != 0) {
      effect.Instantiate(hitTarget.transform, position, rotation);
    } else {
      effect.Instantiate(position, rotation);
    }
  }

  /// <summary> Simple struct, used to describe effect, which should be played </summary>
  [System.Serializable]
  public struct Info {
    /// <summary> Reference to effect, which should be played </summary>
    [NotNull] public PooledEffect Effect;

    /// <summary> Various flags, which can describe effect behaviour </summary>
    [EnumFlag] public WeaponEffectFlags Flags;
  }
}
