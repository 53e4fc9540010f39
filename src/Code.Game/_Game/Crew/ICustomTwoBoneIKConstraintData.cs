using UnityEngine;

/// <summary> Data of a two bone IK constraint: its bones and the names of its animated weight and target properties. </summary>
public interface ICustomTwoBoneIKConstraintData
{
    Transform Root { get; }
    Transform Mid { get; }
    Transform Tip { get; }
    Transform Hint { get; }

    string TargetPositionWeightFloatProperty { get; }
    string TargetRotationWeightFloatProperty { get; }
    string HintWeightFloatProperty { get; }
    string TargetPositionVector3Property { get; }
    string TargetRotationQuaternionProperty { get; }
}
