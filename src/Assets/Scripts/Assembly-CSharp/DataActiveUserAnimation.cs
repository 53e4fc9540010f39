/*
 * Data component holding a single QTransform pose named RelativePose for animation.
 */
using UnityEngine;

public class DataActiveUserAnimation : DataComponent
{
    public QTransform RelativePose;
}
