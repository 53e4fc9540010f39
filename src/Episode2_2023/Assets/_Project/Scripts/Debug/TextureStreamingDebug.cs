/*
 * Registers a "TextureStreaming" panel with DevOutput when the game loads. Its GUI callback draws
 * a boxed label with the memory the graphics driver reports and the texture streaming memory
 * totals and texture counts that Unity exposes. The load and unload callbacks do nothing.
 */
using System.Text;
using UnityEngine;
using UnityEngine.Profiling;
using UnityEngine.Rendering;

public class TextureStreamingDebug
{
    /// <summary>
    /// Byte values are divided by this using integer division, so 1.5 MB of memory shows as 1 MB.
    /// </summary>
    private const int Mega = 1024 * 1024;
    /// <summary>
    /// One builder is reused and cleared on each draw, so the text is rebuilt every frame without a
    /// new buffer.
    /// </summary>
    private static readonly StringBuilder m_tmp = new StringBuilder(1024);
    private static GUIStyle Monospace => DevOutput.Styles.Monospace;

    /// <summary>
    /// Runs once at startup without needing any object in the scene.
    /// </summary>
    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        DevOutput.Register("TextureStreaming", OnGui, OnLoad, OnUnload);
    }

    private static void OnLoad()
    {
    }

    private static void OnUnload()
    {
    }


    private static void OnGui(bool hasInput)
    {
        GUILayout.BeginHorizontal();
        GUILayout.BeginHorizontal(GUI.skin.box);
        GUILayout.Space(20);
        GUILayout.BeginVertical();
        DrawDebug();
        GUILayout.EndVertical();
        GUILayout.Space(10);

        GUILayout.EndHorizontal();
        // The flexible space pushes the boxed panel to the left edge of the row.
        GUILayout.FlexibleSpace();
        GUILayout.EndHorizontal();
    }

    private static void DrawDebug()
    {
        GUILayout.BeginHorizontal();
        long drv = Profiler.GetAllocatedMemoryForGraphicsDriver() / Mega;

        m_tmp.Clear();
        m_tmp.AppendLine($"GPU Driver memory: {drv} MB");
        m_tmp.AppendLine($"NonStreamingMemory: {Texture.nonStreamingTextureMemory / Mega} MB");
        m_tmp.AppendLine($"CurrentMemory: {Texture.currentTextureMemory / Mega} MB");
        m_tmp.AppendLine($"DesiredMemory: {Texture.desiredTextureMemory / Mega} MB");
        m_tmp.AppendLine($"TargetMemory: {Texture.targetTextureMemory / Mega} MB");
        m_tmp.AppendLine($"TotalMemory: {Texture.totalTextureMemory / Mega} MB");

        m_tmp.AppendLine();
        m_tmp.AppendLine($"NonStreamingCount: {Texture.nonStreamingTextureCount}");
        m_tmp.AppendLine($"StreamingCount: {Texture.streamingTextureCount}");
        m_tmp.AppendLine($"StreamingLoadingCount: {Texture.streamingTextureLoadingCount}");
        m_tmp.AppendLine($"StreamingPendingLoad: {Texture.streamingTexturePendingLoadCount}");
        m_tmp.AppendLine($"StreamingMipmapUpload: {Texture.streamingMipmapUploadCount}");
        m_tmp.AppendLine($"StreamingRendererCount: {Texture.streamingRendererCount}");

        GUILayout.Label(m_tmp.ToString());
        GUILayout.EndHorizontal();
    }
}
