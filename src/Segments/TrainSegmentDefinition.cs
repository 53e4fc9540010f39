/*
 * Item definition type for drillship segments, adding nothing to the base.
 */
using UnityEngine;

[CreateAssetMenu(menuName =  "Items/Train Segment")]
public class TrainSegmentDefinition : ItemDefinition
{
}
