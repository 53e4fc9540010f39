/*
 * Saved train state: TrainState, current and target locations, 2D travel position and heading,
 * world pose, path position and state time.
 */
using UnityEngine;

public class DataTrain : DataComponent
{
    public TrainState TrainState;

    public bool HasFinished;

    public ObjectReference Location;

    public Vector2 TravelPosition;

    public Vector2 TravelHeading;

    public int TravelLevel;

    public ObjectReference TargetLocation;

    public Vector2 TargetPosition;

    public Vector3 Position;

    public Quaternion Rotation;


    public float PathPosition;

    public float StateTime;
}
