using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;

/// <summary>
/// Displays state machine in runtime by querying the running logic.
/// </summary>
public class AiBrainDebug
    : MonoBehaviour
{
#pragma warning disable 649

    [SerializeField]
    private Vector3 m_drawOffset = Vector3.zero;

    [SerializeField]
    private float m_textDist = 30;

    [NotNull]
    [SerializeField]
    private AiBrain m_brain;

    [NotNull]
    [SerializeField]
    private Material m_lineMaterial;
#pragma warning restore 649

    private StringBuilder m_debugText = new StringBuilder(128);
    private string m_tmpString;
    private Vector3? m_screenPos;

    private void OnEnable()
    {
        m_screenPos = null;
        RenderPipelineManager.endContextRendering += OnEndContextRendering;
    }

    private void OnDisable()
    {
        RenderPipelineManager.endContextRendering -= OnEndContextRendering;
    }

    private void Reset()
    {
        TryGetComponent(out m_brain);
    }

    private void OnEndContextRendering(ScriptableRenderContext arg1, List<Camera> arg2)
    {
        m_lineMaterial.SetPass(0);
        m_debugText.Clear();

        var data = new AiBrainDebugData(transform, transform.TransformPoint(m_drawOffset), m_lineMaterial, m_debugText);
        AddThreadDebug(data, m_brain.MainThread);

        if (DevSettings.Instance.DebugAIVars)
        {
            data.Output.AppendLine();

            ArrayReader<AiStorageDefinition> variableDefinitions;
            if (m_brain.TryCast<AiBrain, BrainComponent>(out var comp))
            {
                variableDefinitions = comp.Instance.Variables;
            }
            else
            {
                variableDefinitions = EmptyArray<AiStorageDefinition>.Value;
            }

            for (var i = 0; i < variableDefinitions.Count; ++i)
            {
                var variable = variableDefinitions[i];
                var value = comp.Instance.Storage[i];
                if (value != null)
                {
                    data.Output.Append(variable.Name).Append(": ").AppendLine(FormatValue(variable, value));
                }
            }
        }

        m_debugText.TrimEnd("\r\n\t ");

        m_screenPos = default;
        foreach (var cam in arg2)
        {
            if (cam.CanDrawGui(transform, m_drawOffset, m_textDist, out var screenPos))
            {
                m_screenPos = screenPos;
                break;
            }
        }
    }

    private string FormatValue(AiStorageDefinition variable, AiStorage value)
    {
        var assetVal = value.BoxedValue;
        if (assetVal == null)
        {
            return "(null)";
        }

        if (assetVal.TryCast<object, Component>(out var component))
        {
            return component.gameObject.name;
        }
        else
        {
            return assetVal.ToString();
        }
    }

    private static void AddThreadDebug(AiBrainDebugData data, AiThread thread)
    {
        for (var i = 0; i < thread.StackSize; ++i)
        {
            var slotData = thread.Stack[i];
            data.LastTickTime = slotData.LastTickTime;
            if (slotData.Node is IAiNodeDebug debug)
            {
                debug.DebugDraw(data);
            }
            else
            {
                data.Output.AppendLine(slotData.Node.Name);
            }
        }

        foreach (var child in thread.Children)
        {
            data.Output.AppendLine();
            data.Output.Append("THREAD: ").AppendLine(child.Name);
            AddThreadDebug(data, child);
        }
    }

    private void OnGUI()
    {
        if (m_brain.isActiveAndEnabled && m_debugText.Length > 0 && m_screenPos != null)
        {
            if (!m_debugText.EqualsString(m_tmpString))
            {
                m_tmpString = m_debugText.ToString();
            }

            Vector2 pos = new Vector2(m_screenPos.Value.x + 10f, Screen.height - m_screenPos.Value.y - Screen.height * 0.5f);
            Vector2 size = new Vector2(Screen.width, Screen.height);
            GUILayout.BeginArea(new Rect(pos, size));
            GUILayout.FlexibleSpace();
            GUILayout.BeginHorizontal();
            GUILayout.BeginVertical(GUI.skin.box);
            GUILayout.Label(m_tmpString);
            GUILayout.EndVertical();
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();
            GUILayout.FlexibleSpace();
            GUILayout.EndArea();
        }
    }
}

/// <summary>
/// Data that can be made available during node drawing - normally mostly used to write
/// debug text on the screen with [Output] but for more advanced debugging some extra variables
/// like position and transform are provided too.
/// </summary>
[Serializable]
public struct AiBrainDebugData
{
    /// <summary>
    /// Object's transform
    /// </summary>
    public Transform Transform;
    /// <summary>
    /// World position, including with possible drawOffset applied.
    /// </summary>
    public Vector3 WorldPosition;
    /// <summary>
    /// Line material that allows drawing of lines.
    /// </summary>
    public Material LineMaterial;
    /// <summary>
    /// Output stringbuilder, which you can add text to that gets print to screen.
    /// </summary>
    public StringBuilder Output;
    /// <summary>
    /// Last time we ticked the node - drawing might be a frame or two later than ticking depending
    /// on your node execution, so there might be some errors in here.
    /// </summary>
    public float LastTickTime;

    /// <summary>
    /// Time elapsed since the node was last ticked.
    /// </summary>
    public float ElapsedTime => Time.time - LastTickTime;

    public AiBrainDebugData(Transform transform, Vector3 worldPosition, Material lineMaterial, StringBuilder output)
    {
        Transform = transform;
        WorldPosition = worldPosition;
        LineMaterial = lineMaterial;
        Output = output;
        LastTickTime = 0f;
    }

    /// <summary>
    /// Draw a debug line from a-to-b in the specified color.
    /// </summary>
    public void DrawLine(Vector3 from, Vector3 to, Color color)
    {
        GL.Begin(GL.LINES);
        GL.Color(color);
        GL.Vertex(from);
        GL.Vertex(to);
        GL.End();
    }

    public void DrawCircle(Vector3 center, Vector3 up, Color color, float radius, float stepCount = 32)
    {
        var angleStep = 360f / stepCount;
        var perpendicular = up.Perpendicular().normalized * radius;
        var prevVertex = perpendicular;
        for (var i = 0; i <= stepCount; ++i)
        {
            var nextVertex = Quaternion.AngleAxis(i * angleStep, up) * perpendicular;
            DrawLine(center + prevVertex, center + nextVertex, color);
            prevVertex = nextVertex;
        }
    }
}
