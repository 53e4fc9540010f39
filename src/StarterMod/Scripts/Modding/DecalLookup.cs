/*
 * Dictionary from ushort ids to decal name and path pairs, with a public IsLoaded flag that the
 * class itself never sets.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Steamworks;
using UnityEngine;

public class DecalLookup : Dictionary<ushort, DecalLookup.Decal> {
    public bool IsLoaded;
    
    public DecalLookup() {
    }

    public DecalLookup( int capacity ) : base( capacity ) {
    }
        
    public struct Decal {
        public string Name;
        public string Path;
    }
}
