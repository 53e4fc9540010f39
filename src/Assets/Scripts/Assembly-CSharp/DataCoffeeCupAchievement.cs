/*
 * Data component tracking remaining caffeinated time for the coffee cup achievement.
 */
using UnityEngine;

public class DataCoffeeCupAchievement : DataComponent
{
    public float CaffeinatedTimeRemaining;
}
