/*
 * Plays a weapon hit effect on the sender and replays it on receivers of the RPC. The sender
 * broadcasts the hit through WeaponEffectRpc and then spawns every effect locally using the real
 * hit collider. A receiver gets only position, direction, normal and hit index, so it rebuilds the
 * contact with a short raycast before spawning.
 */
using UnityEngine;
using UnityEngine.Networking;

public static class WeaponEffectRpcExtensions
{
    public static void PlayOneShot(this WeaponEffectDefinition definition, NetworkIdentity owner, in HitData data, bool playForOwner)
    {
        // The RPC goes out before the local spawn, and the playForOwner flag is passed through to
        // the send.
        WeaponEffectRpc.Send(owner, definition, data.Position, data.Direction, data.Normal, data.HitIndex, playForOwner);
        foreach (var effect in definition.Effects)
        {
            effect.Effect.Spawn(effect.Flags, data.ColliderObject, data.Position, data.Direction, data.Normal, data.HitIndex);
        }
    }

    public static void OnRpcPlayOneShot(this WeaponEffectDefinition definition, Vector3 position, Vector3 direction, Vector3 normal, int hitIndex)
    {
        // The flags of all effects are combined so that a single raycast serves every effect that
        // needs AsChild.
        WeaponEffectFlags flags = WeaponEffectFlags.None;
        foreach (var effect in definition.Effects)
        {
            flags |= effect.Flags;
        }

        bool asChild = flags.HasFlags(WeaponEffectFlags.AsChild);
        Collider collider = null;
        // The ray starts at the hit position and runs 1 unit along the shot direction. When it
        // hits, the rebuilt contact replaces the sent position and normal, and its collider
        // becomes the parent.
        bool hit = HitHelper.RaycastHitReconstruction(new Ray(position, direction), 1f, asChild, out var contact);
        if (hit)
        {
            position = contact.Position;
            normal = contact.Normal;
            collider = contact.Collider;
        }

        foreach (var effect in definition.Effects)
        {
            // An effect flagged AsChild needs a collider to attach to, so it is spawned only when
            // the raycast hit. Effects without that flag spawn at the sent position either way.
            if (hit || (!effect.Flags.HasFlags(WeaponEffectFlags.AsChild)))
            {
                effect.Effect.Spawn(effect.Flags, collider.GetGameObject(), position, direction, normal, hitIndex);
            }
        }
    }
}
