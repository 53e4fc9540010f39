/*
 * Data component storing blackboard entries as a list of key, type id and boxed value.
 */
using System.Collections.Generic;

public class DataBlackboard : DataComponent
{
    public struct Item
    {
        public string Key;
        public string TypeId;
        public object Value;
    }

    public List<Item> Data = new List<Item>();
}
