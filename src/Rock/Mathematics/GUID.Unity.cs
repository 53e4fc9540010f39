using UnityEngine;

public partial struct GUID
{
    // The 128 bits of the hash as an id (ids made from names).
    public static explicit operator GUID(Hash128 hash) => Parse(hash.ToString());
}
