/*
 * Saved data that ties an owner object to a landing site, the site's game object and its cell
 * node. The two-argument constructor takes the location and node from the site.
 */
using UnityEngine;

public struct CrewLocationData : IData
{
    public GameObject Owner;
    public GameObject Location;
    public LandingSite Site;
    public CellNode Node;

    public CrewLocationData(GameObject owner, LandingSite site)
        : this(owner, site.gameObject, site, site.Node) { }
    
    public CrewLocationData(GameObject owner, GameObject location, LandingSite site, CellNode node)
    {
        Owner = owner;
        Location = location;
        Site = site;
        Node = node;
    }
}
