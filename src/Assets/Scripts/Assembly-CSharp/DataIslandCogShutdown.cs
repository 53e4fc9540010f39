/*
 * Data component holding two reference queues: objects to shut down and drillships.
 */
using System.Collections.Generic;
using UnityEngine;

public class DataIslandCogShutdown : DataComponent
{
    public List<ObjectReference> ShutdownQueue = new List<ObjectReference>();

    public List<ObjectReference> DrillShipQueue = new List<ObjectReference>();
}
