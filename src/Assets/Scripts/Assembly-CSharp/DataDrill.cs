/*
 * Data component with no fields of its own beyond DataComponent.
 */
using UnityEngine;

public class DataDrill : DataComponent
{
}
