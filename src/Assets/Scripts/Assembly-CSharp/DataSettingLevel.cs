/*
 * Data component storing a single integer setting level.
 */
using UnityEngine;

public class DataSettingLevel : DataComponent
{
    public int Level;
}
