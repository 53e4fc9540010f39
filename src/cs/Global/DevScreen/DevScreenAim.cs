/*
 * Shows in a GUI box what the main camera is looking at: the hit object's path, any ItemObject and
 * SubpartSlot components on it or its parents, ExposedPrefab components in the editor, and the aim
 * distance during play. Separately, after every render context finishes, it uses GL lines to draw,
 * for each player holding a weapon with a reloader, the aim ray with a circle sized by the current
 * spread, plus a cross where one spread-applied ray lands. The line material is built in Awake.
 * The render hook is attached in OnEnable and removed in OnDisable, so the lines are drawn only
 * while the component is enabled.
 */
using Rock.Unity;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

public class DevScreenAim : MonoBehaviour
{
    /// <summary>
    /// Any serialized value is replaced in Awake by a hidden, unsaved material built from the
    /// UI/Line shader.
    /// </summary>
    [SerializeField] private Material m_lineMaterial;

    private float m_aimDistance;
    private Transform m_aimTransform;
    private Transform m_origin;

    private void Awake()
    {
        Shader shader = Shader.Find("UI/Line");
        m_lineMaterial = new Material(shader);
        m_lineMaterial.hideFlags = HideFlags.HideAndDontSave;
        m_lineMaterial.SetFloat("_ZTest", 0);
    }

    private void OnEnable()
    {
        RenderPipelineManager.endContextRendering += OnEndContextRendering;
    }

    private void OnDisable()
    {
        RenderPipelineManager.endContextRendering -= OnEndContextRendering;
    }

    private void OnGUI()
    {
        GUILayout.BeginHorizontal();
        GUILayout.BeginHorizontal(GUI.skin.box);
        GUILayout.Space(20);
        GUILayout.BeginVertical();

        Camera camera = Camera.main;
        if (camera != null)
        {
            Transform origin = camera.transform;

            // The ray starts at the main camera, reaches up to 1000 units, uses
            // Layers.MaskToolRaycast and includes triggers. Only the hit transform is kept.
            if (SubTriggerContainer.Raycast(origin.transform.position, origin.transform.forward, out _, out Transform transform, 1000,
                Layers.MaskToolRaycast, QueryTriggerInteraction.Collide))
            {
                LogObject(transform);
            }
            else
            {
                GUILayout.Label("- no hit -");
            }
        }

        GUILayout.EndVertical();
        GUILayout.Space(10f);
        GUILayout.EndHorizontal();
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    private void LogObject(Transform transform)
    {
        GUILayout.Label(transform.GetPath());

        // Passing true also finds inactive components, searching the hit object and all its
        // ancestors.
        ItemObject[] itemObjects = transform.gameObject.GetComponentsInParent<ItemObject>(true);
        if (itemObjects.Length > 0)
        {
            GUILayout.Space(16f);
            // Each item line shows its name and asset path, falling back to the item asset's name
            // when GetAssetPath returns null.
            GUILayout.Label($"Items: \r\n{itemObjects.Select(s => $"{s.Name} - {s.Item.GetAssetPath() ?? s.Item.name}").JoinString("\r\n")}");
        }

        SubpartSlot[] subpartSlots = transform.gameObject.GetComponentsInParent<SubpartSlot>(true);
        if (subpartSlots.Length > 0)
        {
            GUILayout.Space(16f);
            GUILayout.Label(
                $"Slots: \r\n{subpartSlots.Select(s => $"{s.SlotName}\r\n  GameObject: {s.name}\r\n  Attached subpart: {(s.Subpart != null ? s.Subpart.Name : "-empty-")}").JoinString("\r\n")}");
        }

        if (Application.isEditor)
        {
            ExposedPrefab[] subpartPrefabs = transform.gameObject.GetComponentsInParent<ExposedPrefab>(true);
            if (subpartPrefabs.Length > 0)
            {
                GUILayout.Space(16f);
                GUILayout.Label($"Prefabs: \r\n{subpartPrefabs.Select(s => $"{s.name} - {s.AssetId}").JoinString("\r\n")}");
            }
        }

        // A second ray from the first active camera uses default layers and no distance limit. On
        // a miss, m_aimTransform and m_aimDistance keep their last hit values, so the label shows
        // the most recent hit.
        if (Application.isPlaying)
        {
            m_origin = CameraPriority.GetActiveCamera(0).transform;
            if (Physics.Raycast(m_origin.position, m_origin.forward, out RaycastHit raycast))
            {
                m_aimDistance = Vector3.Distance(m_origin.position, raycast.point);
                m_aimTransform = raycast.transform;
            }

            GUILayout.Space(16f);
            GUILayout.Label($"Distance to {m_aimTransform.name}: {m_aimDistance}");
        }
    }

    private void OnEndContextRendering(ScriptableRenderContext arg1, List<Camera> arg2)
    {
        // The pass is set once before the loop, so every GL line drawn below uses the line
        // material.
        m_lineMaterial.SetPass(0);

        foreach (Player player in Player.Players)
        {
            if (!player.TryGetComponent(out ToolUser toolUser))
                continue;
            if (!(toolUser.ActiveTool is Weapon weapon))
                continue;
            if (weapon.Reloader == null)
                continue;

            Vector3? aim = toolUser.AimTarget;
            AmmoStats ammo = weapon.Reloader.LoadedAmmo;
            Ray ray = new Ray();
            // The ray starts at the projectile spawn point when the receiver is a projectile
            // receiver that has one, otherwise at the aim origin.
            ray.origin = weapon.Receiver is WeaponReceiverProjectile projectile && projectile.SpawnTransform != null
                ? projectile.SpawnTransform.position
                : toolUser.AimOrigin.Position;
            // The receiver's Aim result toward AimTarget is used as the direction. The aim
            // origin's forward is the fallback when there is no target or Aim returns false.
            if (!aim.HasValue || !weapon.Receiver.Aim(in ammo, null, aim.Value, out Vector3 projectileAim))
            {
                ray.direction = toolUser.AimOrigin.Forward;
            }
            else
            {
                ray.direction = projectileAim;
            }

            float spread = ammo.Spread;
            if (weapon.Receiver.Recoil != null)
            {
                WeaponRecoil.AccuracyInfo accuracy = weapon.Receiver.Recoil.GetAccuracy(in ammo);
                // With recoil, spread is max(recoil spread, cone) plus bloom, capped at MaxCone.
                // Example: Spread 1, Cone 2, Bloom 0.5, MaxCone 2 gives min(2 + 0.5, 2) = 2.
                spread = Mathf.Min(Mathf.Max(weapon.Receiver.Recoil.Spread, accuracy.Cone) + accuracy.Bloom, accuracy.MaxCone);
            }

            if (HitHelper.RaycastHit(ray, ammo.Range, toolUser.transform, true, out float hitDistance, out Contact contact))
            {
                // The line is green when the hit collider has an Agent on itself or a parent, and
                // red otherwise.
                Color color = contact.Collider != null && contact.Collider.gameObject.TryGetComponentInParent(out Agent _) ? Color.green : Color.red;
                // The circle shows the cone's cross-section at the hit: radius = tan(half spread)
                // × distance. For example, 2° at 10 units gives tan(1°) × 10 ≈ 0.175.
                float radius = Mathf.Tan(spread * 0.5f * Mathf.Deg2Rad) * hitDistance;
                Vector3 target = ray.origin + ray.direction * hitDistance;
                DrawLine(ray.origin, target, color);
                DrawCircle(target, ray.direction, color, radius);
            }

            // The computed spread is written into ammo before ApplySpread, so the sampled
            // direction comes from the same cone the circle shows.
            ammo.Spread = spread;
            ray.direction = ammo.ApplySpread(ray.direction).normalized;
            if (HitHelper.RaycastHit(ray, ammo.Range, toolUser.transform, true, out float spreadHitDistance, out Contact spreadContact))
            {
                Color color = spreadContact.Collider != null && spreadContact.Collider.gameObject.TryGetComponentInParent(out Agent _) ? Color.green : Color.red;
                Vector3 target = ray.origin + ray.direction * spreadHitDistance;
                // The cross lies in the plane spanned by the aim origin's right vector and its
                // cross product with the ray. Each diagonal runs from +x+y to −x−y, which is about
                // 0.28 from the centre to each tip.
                Vector3 x = toolUser.AimOrigin.Right, y = Vector3.Cross(ray.direction, x);
                float width = 0.2f;
                DrawLine(target + x * width + y * width, target - x * width - y * width, color);
                DrawLine(target - x * width + y * width, target + x * width - y * width, color);
            }
        }
    }

    /// <summary>
    /// Each segment is its own GL.LINES batch and relies on the caller having already set the
    /// material pass.
    /// </summary>
    private static void DrawLine(Vector3 from, Vector3 to, Color color)
    {
        GL.Begin(GL.LINES);
        GL.Color(color);
        GL.Vertex(from);
        GL.Vertex(to);
        GL.End();
    }

    /// <summary>
    /// A vector perpendicular to up, scaled to radius, is rotated around up in steps of
    /// 360/stepCount (22.5° for 16). The loop runs stepCount + 1 times: the first segment has zero
    /// length, and the last returns to the start to close the circle.
    /// </summary>
    private static void DrawCircle(Vector3 center, Vector3 up, Color color, float radius, float stepCount = 16)
    {
        float step = 360 / stepCount;
        Vector3 normal = up.Perpendicular().normalized * radius, lastPoint = normal;
        for (int i = 0; i <= stepCount; i++)
        {
            Vector3 newPoint = Quaternion.AngleAxis(i * step, up) * normal;
            DrawLine(center + lastPoint, center + newPoint, color);
            lastPoint = newPoint;
        }
    }
}
