/*
 * On Init, resolves ComponentType to a runtime type and adds that component to Prefab through
 * ContentPatch, which records an undo step; an unresolved type only logs an error.
 */
using UnityEngine;

[CreateAssetMenu( menuName = "Mods/AddComponentPatch" )]
public class AddComponentPatch : BundleInitAsset {
    [Tooltip( "Target prefab for patching" )]
    public GameObject Prefab;

    [Tooltip( "Component to add" )]
    public ComponentType ComponentType;

    public override void Init() {
        if ( ComponentType.TryGetType( out var componentType ) ) {
            ContentPatch.AddComponent( Prefab, componentType );
        } else {
            Debug.LogError( $"Cannot find component: {ComponentType.FullName}" );
        }
    }
}
