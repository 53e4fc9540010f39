/*
 * Networked component that switches a character's skin definition. Assigning Skin in play mode,
 * whether from code, from network deserialization or from a save load, calls SetSkin. SetSkin
 * swaps the skeleton when the prefab differs, rebinds the animator, applies the mesh and marks the
 * state dirty for replication. The whole definition is written on every serialization and stored
 * in DataCharacterSkin for saves.
 */
using UnityEngine;
using System;
using UnityEngine.Networking;
using Object = UnityEngine.Object;

public class CharacterSkin : NetworkBehaviour, IPersistentBehaviourLateLoad<DataCharacterSkin>
{
    [NotNull] [SerializeField] private Animator m_animator;
    [NotNull] [SerializeField] private GameObjectEvents m_events;
    [NotNull] [SerializeField] private SkinnedMeshRenderer m_renderer;
    [NotNull] [SerializeField] [ReadOnlyField] private CharacterSkinDefinition m_skin;

    [EditorField]
    public CharacterSkinDefinition Skin
    {
        get => m_skin;
        set
        {
            // Outside play mode the value goes to SetSkinEditor; in play mode an unchanged value
            // does nothing.
            if (!Application.isPlaying)
            {
                SetSkinEditor(value);
            }
            else if (m_skin != value)
            {
                SetSkin(value);
            }
        }
    }

    protected override void Reset()
    {
        base.Reset();
        TryGetComponent(out m_animator);
        TryGetComponent(out m_events);
    }

    public override bool OnSerialize(NetworkWriter writer, bool initialState)
    {
        // Writes the definition regardless of initialState, so initial and delta updates carry the
        // same data.
        writer.SerializeDefinition(m_skin);
        return true;
    }

    public override void OnDeserialize(NetworkReader reader, bool initialState)
    {
        // Assigning through Skin means that a received definition equal to the current one
        // rebuilds nothing.
        Skin = reader.DeserializeDefinition() as CharacterSkinDefinition;
    }

    private void SetSkin(CharacterSkinDefinition skin)
    {
        if (skin == null)
        {
            Debug.LogError("Cannot set skin to null", gameObject);
            return;
        }

        bool invokeSkeletonChanged = m_skin.SkeletonPrefab != skin.SkeletonPrefab;
        GameObject skeleton = null;
        if (invokeSkeletonChanged)
        {
            // The old skeleton is found through the animator's humanoid hips bone and destroyed
            // immediately, so it is gone before Rebind runs.
            if (m_animator.TryGetBoneTransform(HumanBodyBones.Hips, out var hips))
            {
                DestroyImmediate(hips.gameObject);
            }

            skeleton = Instantiate(skin.SkeletonPrefab, transform);
            // Renaming drops the clone suffix that Unity adds on instantiation.
            skeleton.name = skin.SkeletonPrefab.name;
            m_renderer.rootBone = skeleton.transform;
        }

        m_skin = skin;
        // All dirty bits are set so the next network update serializes the new definition.
        SetDirtyBit(UInt32.MaxValue);

        m_animator.avatar = skin.Avatar;
        m_animator.Rebind();

        skin.Mesh.ApplyTo(m_renderer, m_animator);

        // Raised after Rebind and mesh application, so listeners receive bones that are already
        // bound.
        if (invokeSkeletonChanged)
        {
            m_events.Raise(new SkeletonChangedEvent
            {
                Skeleton = skeleton.transform
            });
        }
    }

    private void SetSkinEditor(CharacterSkinDefinition skin)
    {
    }

    void IPersistentBehaviourBase<DataCharacterSkin>.Save(DataCharacterSkin data)
    {
        data.Definition = m_skin;
    }
    
    void IPersistentBehaviourLateLoad<DataCharacterSkin>.LateLoad(DataCharacterSkin data)
    {
        Skin = data.Definition;
    }
}
