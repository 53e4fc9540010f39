/*
 * Serializable palette record with two ulong ids, a thumbnail texture and a title.
 */
using System;
using UnityEngine;

[Serializable]
public class StoredPalette : Data
{
    public ulong WorkshopId;
    public ulong AuthorityId;

    public Texture2D Thumbnail;
    public string Title;
}
