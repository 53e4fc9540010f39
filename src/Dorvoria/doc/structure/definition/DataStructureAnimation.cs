/// <summary>
/// Data component storing current and final structure states, an animation index and a time.
/// </summary>
public class DataStructureAnimation : DataComponent
{
	public StructureState CurrentState;
	public StructureState FinalState;
	public int CurrentAnimationIndex;
	public float CurrentTime;
}
