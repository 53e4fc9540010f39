/*
 * Holds edit-mode switches for which grid aspects to visualize. The 0.5 cube size matches the
 * half-unit grid used elsewhere.
 */
namespace Dorvoria
{
using UnityEngine.UIElements;
using UI = global::UI;

using UnityEditor;
using UnityEngine;

[ExecuteInEditMode]
public class GridVisualization : MonoBehaviour {
    public const float GridSize = 0.5f;

    public bool VisualizeCubes;
    public bool VisualizeCubes4;
    public bool VisualizeCubes12;
    public bool VisualizeTop = true;
    public bool VisualizeExterior = true;
}

}
