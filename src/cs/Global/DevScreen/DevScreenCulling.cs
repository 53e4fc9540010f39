/*
 * After each render context finishes, draws a unit wire sphere with GL lines at every entry in the
 * dynamic and static culling storages, coloured by each entry's IsVisible flag. Dynamic entries
 * are cyan when visible and magenta when not; static entries are green or red. The line material
 * is built in Awake from the UI/Line shader. The render hook is attached in OnEnable and removed
 * in OnDisable, so spheres are drawn only while the component is enabled.
 */
using Rock.Unity.Culling;
using System.Collections.Generic;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public class DevScreenCulling : MonoBehaviour
{
    [SerializeField] private Material m_lineMaterial;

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

    private void OnEndContextRendering(ScriptableRenderContext arg1, List<Camera> arg2)
    {
        m_lineMaterial.SetPass(0);

        // The loops are bounded by DataCount rather than the array lengths, so only populated
        // entries are drawn.
        for (int i = 0; i < CullingDynamicStorage.DataCount; ++i)
        {
            Transform transform = CullingDynamicStorage.Data.TransformComponents[i];
            bool visible = CullingDynamicStorage.Data.Runtimes[i].IsVisible;
            // Dynamic entries read the live transform position, while static entries below use
            // stored positions.
            Draw(transform.position, visible ? Color.cyan : Color.magenta);
        }

        for (int i = 0; i < CullingStaticStorage.DataCount; ++i)
        {
            float3 position = CullingStaticStorage.Data.Positions[i];
            bool visible = CullingStaticStorage.Data.Runtimes[i].IsVisible;
            Draw(position, visible ? Color.green : Color.red);
        }
    }

    /// <summary>
    /// Three circles around the up, right and forward axes form a wire sphere of radius 1.
    /// </summary>
    private static void Draw(float3 position, Color color)
    {
        DrawCircle(position, Vector3.up, color, 1, 16);
        DrawCircle(position, Vector3.right, color, 1, 16);
        DrawCircle(position, Vector3.forward, color, 1, 16);
    }

    private static void DrawLine(Vector3 from, Vector3 to, Color color)
    {
        GL.Begin(GL.LINES);
        GL.Color(color);
        GL.Vertex(from);
        GL.Vertex(to);
        GL.End();
    }

    /// <summary>
    /// The circle is swept around up in steps of 360/stepCount. Its stepCount + 1 segments include
    /// a zero-length first one and a last one that returns to the start.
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
