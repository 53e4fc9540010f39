/*
 * Crew data extended with a single reference to its locations object.
 */
using UnityEngine;

public class DataStandaloneCrew : DataCrew
{
    public ObjectReference Locations;
}
