/*
 * Keeps up to sixteen paint patterns, each a coating plus at most four decals, and syncs them over
 * the network as deltas. Edit methods change m_patterns and call SetDirtyBits, which records a
 * per-slot bit, a per-field mask and a pending bit. OnSerialize writes only the marked slots and
 * fields. OnDeserialize reads them back and, on the server, marks them again so later broadcasts
 * pass them on. Apply moves pending slots into m_dirtyPatterns, disposes runtimes past the pattern
 * count and notifies registered containers. GetRuntime rebuilds a slot's runtime only while its
 * dirty bit is set.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class PaintPalette : NetworkBehaviour, IPersistentBehaviour<DataPaintPalette>
{
	public static readonly int PatternCount = 16;
	public static readonly int PatternDecalCount = 4;


	[Serializable] public struct Pattern
	{
		public string Tag;
		public PaintCoating Coating;
		public PaintDecal[] Decals;

		public Pattern( Color color )
		{
			Tag = null;
			Coating = new PaintCoating( color );
			Decals = EmptyArray<PaintDecal>.Value;
		}

		public void Validate()
		{
			if( Tag == null )
				Tag = string.Empty;

			Coating.Validate();

			if( Decals == null )
				Decals = EmptyArray<PaintDecal>.Value;

			for( int i = 0; i < Decals.Length; ++i )
				Decals[i].Validate();
		}
	}


	[Display] public HashSetReader<PaintContainer> Containers => m_containers;

	public ArrayReader<Pattern> Patterns => m_patterns;
	/// <summary>
	/// Returns a reference, so writes through it set no dirty bits; the caller must call
	/// SetDirtyBits afterwards.
	/// </summary>
	public ref Pattern this[int slot] => ref m_patterns[slot];

	/// <summary>
	/// Carries the same delta serialization, with fullState false, from a client to the server.
	/// </summary>
	private static readonly MessageProxy<PaintPalette> m_cmdUpdatePattern = new( 86, true,
		( comp, writer ) => comp.OnSerialize( writer, false ),
		( comp, msg ) => comp.OnDeserialize( msg.reader, false ),
		0, "CmdUpdatePalette" );

	[SerializeField] private Pattern[] m_patterns = EmptyArray<Pattern>.Value;

	private HashSet<PaintContainer> m_containers = new();
	private PaintPatternRuntime[] m_runtimes = new PaintPatternRuntime[PatternCount];
	/// <summary>
	/// Slots changed since the last Apply; they are passed to the containers and then cleared.
	/// </summary>
	private BitField16 m_pendingPatterns;
	/// <summary>
	/// Slots whose runtime must be rebuilt on the next GetRuntime call.
	/// </summary>
	private BitField16 m_dirtyPatterns;
	/// <summary>
	/// Per-slot field mask: bit 0 is the coating and bits 1 to 4 are decals 0 to 3.
	/// </summary>
	private BitField8[] m_syncDirtyFields = new BitField8[PatternCount];


	public PaintPalette()
	{
		m_sendInterval = 1f;
	}

	private void OnValidate()
	{
		// Marks every slot pending so edits made in the inspector rebuild the runtimes and notify
		// the containers.
		m_pendingPatterns = BitField16.Full;
		Apply();
	}

	private void OnDestroy()
	{
		foreach( var runtime in m_runtimes )
			runtime?.Dispose();

		ArrayHelper.Clear( m_runtimes );
	}


	public override void OnStartServer()
	{
		m_pendingPatterns = BitField16.Full;
		Apply();
	}

	public override bool OnSerialize( NetworkWriter writer, bool fullState )
	{
		int patternCount = writer.WriteLength( m_patterns, PatternCount );
		// One bit per slot, taken from the low sixteen sync dirty bits.
		var sentPatterns = writer.WriteBits16( new( (ushort) syncVarDirtyBits ), fullState );

		for( int i = 0; i < patternCount; ++i )
		{
			if( sentPatterns.GetBit( i ) )
			{
				ref var pattern = ref m_patterns[i];
				writer.WriteString( pattern.Tag );

				int decalCount = writer.WriteLength( pattern.Decals, PatternDecalCount );
				var sentDecals = writer.WriteBits8( m_syncDirtyFields[i], fullState );

				if( sentDecals.GetBit( 0 ) )
					pattern.Coating.Serialize( writer );

				for( int j = 0; j < decalCount; ++j )
				{
					if( sentDecals.GetBit( j + 1 ) )
						pattern.Decals[j].Serialize( writer );
				}
			}
		}

		// Cleared after each write so the next delta carries only later changes.
		Array.Clear( m_syncDirtyFields, 0, m_syncDirtyFields.Length );

		return true;
	}

	public override void OnDeserialize( NetworkReader reader, bool fullState )
	{
		int patternCount = reader.ReadLength( ref m_patterns, !fullState );
		var sentPatterns = reader.ReadBits16( fullState );

		for( int i = 0; i < patternCount; ++i )
		{
			if( sentPatterns.GetBit( i ) )
			{
				ref var pattern = ref m_patterns[i];
				pattern.Tag = reader.ReadString();

				int decalCount = reader.ReadLength( ref pattern.Decals, !fullState );
				var sentDecals = reader.ReadBits8( fullState );

				// The server accumulates the received field bits so its next broadcast forwards
				// them.
				if( NetworkServer.active )
					m_syncDirtyFields[i] |= sentDecals;

				if( sentDecals.GetBit( 0 ) )
					pattern.Coating.Deserialize( reader );

				for( int j = 0; j < decalCount; ++j )
				{
					if( sentDecals.GetBit( j + 1 ) )
						pattern.Decals[j].Deserialize( reader );
				}
			}
		}

		// Received slots become pending for Apply, and on the server they are also marked for
		// relay.
		m_pendingPatterns |= sentPatterns;
		if( NetworkServer.active )
			SetDirtyBit( sentPatterns.Bits );

		Apply();
	}


	public void Register( PaintContainer container )
	{
		m_containers.Add( container );
	}

	public void Unregister( PaintContainer container )
	{
		m_containers.Remove( container );
	}

	/// <summary>
	/// Example: dirtyCoating true and mask 0b0101 give 0b1011, meaning coating, decal 0 and decal
	/// 2.
	/// </summary>
	public void SetDirtyBits( int slot, bool dirtyCoating, byte dirtyDecalMask )
	{
		byte dirtyBits = dirtyCoating ? (byte) 0b1 : (byte) 0b0;
		dirtyBits |= (byte) (dirtyDecalMask << 1);

		SetDirtyBits( slot, dirtyBits );
	}

	public void SetDirtyBits( int slot, byte dirtyBits )
	{
		// Slot 3 sets sync bit 0b1000, which OnSerialize reads back as that slot's bit.
		SetDirtyBit( 1u << slot );
		m_syncDirtyFields[slot] |= new BitField8( dirtyBits );

		m_pendingPatterns.SetBit( slot );
	}

	public void AddPattern( Color color )
	{
		if( m_patterns.Length < PatternCount )
		{
			int newIndex = m_patterns.Length;
			Array.Resize( ref m_patterns, newIndex + 1 );
			m_patterns[newIndex] = new Pattern( color );
			// 0xFF marks the coating and every decal of the new slot.
			SetDirtyBits( newIndex, 0b1111_1111 );
		}
	}

	public void RemovePattern()
	{
		if( m_patterns.Length > 0 )
		{
			Array.Resize( ref m_patterns, m_patterns.Length - 1 );
			// After shrinking, Length equals the removed slot's index, so that slot is sent and
			// Apply disposes its runtime.
			SetDirtyBits( m_patterns.Length, 0b1111_1111 );
		}
	}

	public void DeletePattern( int index )
	{
		if( index >= 0 && index < m_patterns.Length )
		{
			ArrayHelper.RemoveAt( ref m_patterns, index );

			// Every later slot shifts down, so each one is resent. The bound includes the vacated
			// last slot; with five patterns, deleting index 1 marks slots 1 to 4.
			for( int i = index; i < m_patterns.Length + 1; ++i )
				SetDirtyBits( i, 0b1111_1111 );
		}
	}

	public void SetCoating( byte patternId, in PaintCoating coating )
	{
		m_patterns[patternId].Coating = coating;
		SetDirtyBits( patternId, 0b1 );
	}

	public void SetDecal( byte patternId, int decalIndex, in PaintDecal decal )
	{
		if( decalIndex >= PatternDecalCount )
			throw new ArgumentException( "Invalid decal index" );

		ref var pattern = ref m_patterns[patternId];
		// Grows the decal array up to the index, so any skipped decals keep their default values.
		if( decalIndex >= pattern.Decals.Length )
			Array.Resize( ref pattern.Decals, decalIndex + 1 );

		pattern.Decals[decalIndex] = decal;
		// decalIndex 2 gives mask 0b1000.
		SetDirtyBits( patternId, (byte) (0b1 << (decalIndex + 1)) );
	}


	public void Apply()
	{
		m_dirtyPatterns |= m_pendingPatterns;

		var existingPatterns = BitField16.Lowest( m_patterns.Length );
		// Only when a pending slot lies past the end of the array are its dirty bits dropped and
		// the trailing runtimes disposed.
		if( !(m_pendingPatterns & ~existingPatterns).IsEmpty )
		{
			m_dirtyPatterns &= existingPatterns;

			for( int i = m_patterns.Length; i < m_runtimes.Length; ++i )
			{
				if( m_runtimes[i] != null )
				{
					m_runtimes[i].Dispose();
					m_runtimes[i] = null;
				}
			}
		}

		foreach( var container in m_containers )
			container.NotifyPaletteChanged( new( (uint) m_pendingPatterns.Bits ) );

		m_pendingPatterns = BitField16.Empty;
	}

	public void SendClientChanges()
	{
		// Only a client without a server sends; a host already holds the state.
		if( !NetworkServer.active && NetworkClient.active && syncVarDirtyBits != 0 )
		{
			m_cmdUpdatePattern.SendToServer( this, netIdentity );
			// Clearing the bits keeps the same change from being sent again.
			ClearAllDirtyBits();
		}
	}

	public PaintPatternRuntime GetRuntime( int patternId )
	{
		if( patternId >= m_patterns.Length )
			return null;

		ref var runtime = ref m_runtimes[patternId];
		// A clean slot returns its cached runtime, which may still be null if the slot was never
		// marked.
		if( m_dirtyPatterns.GetBit( patternId ) )
		{
			ref var pattern = ref m_patterns[patternId];

			if( runtime == null )
				runtime = new();

			runtime.UpdateData( pattern.Coating, pattern.Decals );
			m_dirtyPatterns.ClearBit( patternId );
		}

		return runtime;
	}

	void IPersistentBehaviourBase<DataPaintPalette>.Save( DataPaintPalette data )
	{
		data.Patterns.Clear();

		foreach( var pattern in m_patterns )
		{
			var patternData = new DataPaintPattern();
			patternData.Tag = pattern.Tag;
			patternData.Coating = pattern.Coating;
			patternData.Decals = pattern.Decals;
			data.Patterns.Add( patternData );
		}
	}

	void IPersistentBehaviour<DataPaintPalette>.Load( DataPaintPalette data )
	{
		m_patterns = new Pattern[data.Patterns.Count];
		for( int i = 0; i < m_patterns.Length; ++i )
		{
			var patternData = data.Patterns[i];
			var p = new Pattern();
			p.Tag = patternData.Tag;
			p.Coating = patternData.Coating;
			p.Decals = patternData.Decals;
			// Replaces a null tag or decal array from loaded data.
			p.Validate();

			m_patterns[i] = p;
		}

		// Apply is not called here, so the change takes effect at the next Apply, such as
		// OnStartServer.
		m_pendingPatterns = BitField16.Full;
	}
}
