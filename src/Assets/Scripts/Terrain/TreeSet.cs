/*
 * Tree set asset that supplies a TreePrototype for its prefab and creates TreeInstance values with
 * a random rotation and random height and width scales drawn from two inspector curves. Prototype
 * refreshes and returns one cached object, so every caller gets the same instance.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Terrain/Tree set")]
public class TreeSet : TerrainObjectSet
{
    public GameObject Prefab;

    [Tooltip("Distribution of tree size")]
    [Height(64)]
    public AnimationCurve Scale = AnimationCurve.Linear(0, 1, 1, 1.5f);
    [Tooltip("Distribution of tree width")]
    [Height(64)]
    public AnimationCurve WidthScale = AnimationCurve.Linear(0, 0.8f, 1, 1.3f);

    private TreePrototype m_prototype = new TreePrototype();

    public TreePrototype Prototype
    {
        get
        {
            m_prototype.prefab =  Prefab;
            m_prototype.bendFactor = 0;

            // Returns null while no prefab is set, although the cached prototype is still updated
            // first.
            return (Prefab != null) ? m_prototype : null;
        }
    }

    [Button(ButtonFlags.ContextMenu | ButtonFlags.InspectorButton)]
    private void ResetScale()
    {
        // Restores the same default curves as the field initializers.
        Scale = AnimationCurve.Linear(0, 1, 1, 1.5f);
        WidthScale = AnimationCurve.Linear(0, 0.8f, 1, 1.3f);
    }

    public TreeInstance GenerateInstance(int layerIndex, Vector2 normalizedPosition, float normalizedHeight)
    {
        // Each curve is sampled at its own random point in 0 to 1, and a null curve gives 1. With
        // the default curves, a sample of 0.5 gives a height scale of 1.25 and a width factor of
        // 1.05.
        float scale = Scale?.Evaluate(UnityEngine.Random.value) ?? 1.0f;
        float widthScale = WidthScale?.Evaluate(UnityEngine.Random.value) ?? 1.0f;
        // Position is in normalized terrain space, with the 2D y mapped to z and the height placed
        // in y. Rotation is a random angle from 0 to 2π radians. Width is the width factor times
        // the height scale, so the default curves give widths from 0.8 to 1.95.
        return new TreeInstance()
        {
            color = Color.white,
            heightScale = scale,
            lightmapColor = Color.white,
            position = new Vector3(normalizedPosition.x, normalizedHeight, normalizedPosition.y),
            prototypeIndex = layerIndex,
            rotation = UnityEngine.Random.value * 2.0f * Mathf.PI,
            widthScale = scale * widthScale,
        };
    }
}
