/*
 * Spawns a pooled effect at a position and, when the spawned object has a SpriteFader, sets its
 * uniform scale and its sprite to the icon. The shorter overload takes the effect from the global
 * InventoryConfig.
 */
using UnityEngine;

public static class ItemIndicator
{
    public static void Spawn(Vector3 position, Sprite icon, float scale = 1f)
    {
        Spawn(GlobalConfig<InventoryConfig>.Value.ItemIndicator, position, icon, scale);
    }

    public static void Spawn(PooledEffect itemIndicatorEffect, Vector3 position, Sprite icon, float scale = 1f)
    {
        if (itemIndicatorEffect.Instantiate(position, Quaternion.identity).TryGetComponentSafe(out SpriteFader cloud))
        {
            cloud.transform.localScale = Vector3.one * scale;
            cloud.Sprite.sprite = icon;
        }
    }
}
