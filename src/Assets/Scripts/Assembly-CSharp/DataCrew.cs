/// <summary>
/// Crew data stored as groups of ObjectReference arrays, starting empty rather than null.
/// </summary>
public class DataCrew : DataComponent
{
    public ObjectReference[][] Groups = EmptyArray<ObjectReference[]>.Value;
}
