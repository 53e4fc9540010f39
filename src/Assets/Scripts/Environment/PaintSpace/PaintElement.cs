/*
 * Keeps a serialized list of renderers, each with a matrix from its own space into this element's
 * transform space. SetPaintTransform combines that matrix with the current transforms into a
 * per-renderer matrix into the container's space. ApplyPaint reads that matrix, so
 * SetPaintTransform must run first, because the container matrix is not serialized and stays at
 * its default until then. The two editor buttons build the list and refresh the stored matrices.
 */
using UnityEngine;
using System;
using System.Linq;

public class PaintElement : PaintElementBase
{
	[Serializable] public struct Element
	{
		[NotNull] public Renderer Renderer;
		public Matrix4x4 RendererToElement;
		/// <summary>
		/// Not serialized, so it holds no usable value after loading until SetPaintTransform fills
		/// it.
		/// </summary>
		[NonSerialized] public Matrix4x4 RendererToContainer;
	}

	public ArrayReader<Element> Renderers
	{
		get { return m_renderers; }
		// ToArray builds a new array, so later changes to the source sequence do not reach this
		// element.
		set { m_renderers = value.OrEmpty().ToArray(); }
	}

	[SerializeField] private Element[] m_renderers = EmptyArray<Element>.Value;


	public override void SetPaintTransform( PaintContainer container )
	{
		for( int i = 0; i < m_renderers.Length; ++i )
		{
			// Taken by ref so the write lands in the array; a struct copy would drop the new
			// matrix.
			ref Element element = ref m_renderers[i];
			// The rightmost matrix applies first: renderer space to element local space, then to
			// world, then to the container's local space.
			element.RendererToContainer =
				container.transform.worldToLocalMatrix *
				transform.localToWorldMatrix *
				element.RendererToElement;
		}
	}

	public override void ApplyPaint( PaintPatternRuntime? pattern, PaintDecalLayer decalLayer, in Matrix4x4 paintOffset )
	{
		for( int i = 0; i < m_renderers.Length; ++i )
		{
			ref Element element = ref m_renderers[i];

			// A null pattern clears the paint from each renderer instead of applying one.
			if( pattern != null )
				pattern.Apply( element.Renderer, paintOffset * element.RendererToContainer, decalLayer );
			else
				PaintPatternRuntime.Reset( element.Renderer );
		}
	}


	[Button]
	protected void LoadRenderers()
	{
		EditorUtils.RecordCompleteUndo( this, "LoadRenderers" );

		// Includes inactive children, keeps only colorized renderers, and skips renderers whose
		// nearest PaintElement is a nested one, so each renderer belongs to one element.
		m_renderers = GetComponentsInChildren<Renderer>( true )
			.Where( s => IsColorized( s ) && s.gameObject.GetComponentInParent<PaintElement>( true ) == this )
			.Select( s => new Element { Renderer = s, RendererToElement = s.transform.CalculateRelativeMatrix( transform ) } )
			.ToArray();

		EditorUtils.SetDirty( this );
	}

	[Button]
	public void Editor_UpdateRendererTransforms()
	{
		EditorUtils.RecordCompleteUndo( this, "UpdateTransforms" );

		for( int i = 0; i < m_renderers.Length; ++i )
		{
			ref Element element = ref m_renderers[i];
			// Refreshes only the matrices for the current renderer list, without rescanning the
			// children.
			element.RendererToElement = element.Renderer.transform.CalculateRelativeMatrix( transform );
		}

		EditorUtils.SetDirty( this );
	}

	public static bool IsColorized( Renderer renderer )
	{
		// The null checks short-circuit, so a missing material or shader just gives false.
		return renderer != null &&
			renderer.sharedMaterial != null &&
			renderer.sharedMaterial.shader != null &&
			renderer.sharedMaterial.shader.name.Contains( "Paint job", StringComparison.OrdinalIgnoreCase );
	}
}
