/*
 * Links a grid module's paint elements to the PaintSegment above it. It registers with the segment
 * while enabled and unregisters when disabled. It also forwards SetPaintTransform to its exterior
 * case and to the optional interior case and guts. An editor button records the case matrices with
 * the module closed and the guts matrices with it open.
 */
using UnityEngine;

[DefaultExecutionOrder( +10 ), ExecuteAlways]
public class PaintGridModule : MonoBehaviour
{
	public GridModule Module => m_module;
	public PaintElement InteriorCase => m_interiorCase;
	public PaintElement ExteriorCase => m_exteriorCase;
	public PaintElement Guts => m_guts;

	[NotNull, SerializeField] private GridModule m_module;
	[NotNull, SerializeField] private PaintElement m_exteriorCase;
	[SerializeField] private PaintElement m_interiorCase;
	[SerializeField] private PaintElement m_guts;

	private PaintSegment m_segment;


	private void OnEnable()
	{
		// Modules with no PaintSegment parent keep m_segment null and stay unregistered.
		if( gameObject.TryGetComponentInParent( out m_segment ) )
		{
			m_segment.AddModule( this );
		}
	}

	private void OnDisable()
	{
		if( m_segment != null )
		{
			m_segment.RemoveModule( this );
			// Cleared so that a later disable cannot remove the module twice.
			m_segment = null;
		}
	}


	public void SetPaintTransform( PaintContainer container )
	{
		m_exteriorCase.SetPaintTransform( container );

		// The interior case and the guts are optional, so a null one is skipped.
		if( m_interiorCase != null )
			m_interiorCase.SetPaintTransform( container );

		if( m_guts != null )
			m_guts.SetPaintTransform( container );
	}

	[Button( description = "Sets exterior and interior transforms to packed state and guts transforms to deployed state" )]
	private void UpdateElementTransforms()
	{
		if( TryGetComponent( out PackableModule packableModule ) )
		{
			// The case matrices must be captured while the module is closed and the guts matrices
			// while it is open, so the order of these calls matters.
			packableModule.Editor_SetClosed();

			m_exteriorCase.Editor_UpdateRendererTransforms();
			if( m_interiorCase != null )
				m_interiorCase.Editor_UpdateRendererTransforms();

			packableModule.Editor_SetOpen();

			m_guts.Editor_UpdateRendererTransforms();
		}
	}
}
