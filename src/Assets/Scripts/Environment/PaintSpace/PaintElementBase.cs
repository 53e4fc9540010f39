/*
 * Base contract for anything that can be positioned in a paint container and painted.
 */
using UnityEngine;

public abstract class PaintElementBase : MonoBehaviour
{
	public abstract void SetPaintTransform( PaintContainer container );
	public abstract void ApplyPaint( PaintPatternRuntime? pattern, PaintDecalLayer decalLayer, in Matrix4x4 paintOffset );
}
