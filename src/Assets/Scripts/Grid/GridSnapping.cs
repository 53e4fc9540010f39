/*
 * Declares an empty component marked to run in both edit mode and play mode.
 */
namespace Dorvoria
{
using UnityEngine.UIElements;
using UI = global::UI;

using UnityEditor;
using UnityEngine;

[ExecuteAlways]
public class GridSnapping : MonoBehaviour {
}

}
