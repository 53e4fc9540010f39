/*
 * Data component recording landing site occupancy as an array of site references paired with game
 * times, starting empty.
 */
using System;
using UnityEngine;

public class DataLandingSiteOccupancy : DataComponent
{
    [Serializable]
    public struct Element
    {
        public ObjectReference Site;

        public GameTime Time;

        public Element(ObjectReference site, GameTime time)
        {
            Site = site;
            Time = time;
        }
    }

    public Element[] OccupancyData = EmptyArray<Element>.Value;
}
