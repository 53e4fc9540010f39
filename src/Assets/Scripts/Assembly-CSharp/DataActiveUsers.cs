/*
 * Data component listing its users as an array of ObjectReference values.
 */
using UnityEngine;

public class DataActiveUsers : DataComponent
{
    public ObjectReference[] Users;
}
