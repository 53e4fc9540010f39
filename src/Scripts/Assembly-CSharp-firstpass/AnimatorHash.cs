/*
 * Precomputed animator hashes for the parameter and state names that the code sets by number. Each
 * value equals Animator.StringToHash of its name, so a name here must match the name used in the
 * animator controller exactly, including case. The values are static readonly rather than const
 * because the hash is computed by a runtime call. Each is computed once when the class is first
 * initialized, so no string is hashed at each use.
 */
using UnityEngine;

public static class AnimatorHash
{
    /// <summary>
    /// Changing any string here changes its hash, and every controller that uses the old name must
    /// be renamed to match.
    /// </summary>
    public static readonly int State = Animator.StringToHash("State");
    public static readonly int Reset = Animator.StringToHash("Reset");
    public static readonly int Open = Animator.StringToHash("Open");
    public static readonly int Close = Animator.StringToHash("Close");
    public static readonly int Opened = Animator.StringToHash("Opened");
    public static readonly int Closed = Animator.StringToHash("Closed");
    public static readonly int Opening = Animator.StringToHash("Opening");
    public static readonly int Closing = Animator.StringToHash("Closing");
    public static readonly int StandBy = Animator.StringToHash("StandBy");
    public static readonly int Running = Animator.StringToHash("Running");
    public static readonly int Surface = Animator.StringToHash("Surface");
    public static readonly int Underground = Animator.StringToHash("Underground");
    public static readonly int SurfaceDuration = Animator.StringToHash("SurfaceDuration");
    public static readonly int UndergroundDuration = Animator.StringToHash("UndergroundDuration");
    public static readonly int SurfacingType = Animator.StringToHash("SurfacingType");

    /// <summary>
    /// Blank lines only group the names; a hash does not depend on its group or its place in the
    /// list.
    /// </summary>
    public static readonly int JumpStart = Animator.StringToHash("JumpStart");
    public static readonly int JumpEnd = Animator.StringToHash("JumpEnd");
    public static readonly int Speed = Animator.StringToHash("Speed");
    public static readonly int Strafe = Animator.StringToHash("Strafe");
    public static readonly int Rotation = Animator.StringToHash("Rotation");
    public static readonly int MovementSpeed = Animator.StringToHash("MovementSpeed");
    public static readonly int Jump = Animator.StringToHash("Jump");
    public static readonly int Crouch = Animator.StringToHash("Crouch");
    public static readonly int InAir = Animator.StringToHash("InAir");
    public static readonly int Ladder = Animator.StringToHash("Ladder");

    /// <summary>
    /// These ints fit the hash parameters of AnimatorCache, whose setters skip animators whose
    /// controllers do not declare the hash.
    /// </summary>
    public static readonly int Hit = Animator.StringToHash("Hit");
    public static readonly int FullyDead = Animator.StringToHash("FullyDead");
    public static readonly int Dead = Animator.StringToHash("Dead");

    public static readonly int YawSpeed = Animator.StringToHash("YawSpeed");
    public static readonly int PitchSpeed = Animator.StringToHash("PitchSpeed");
    public static readonly int AimAngle = Animator.StringToHash("AimAngle");
    public static readonly int LookAngle = Animator.StringToHash("LookAngle");

    /// <summary>
    /// A hash carries no type, so the same value works with the trigger, bool, float or integer
    /// setters; the controller's parameter type decides which setter applies.
    /// </summary>
    public static readonly int Fire = Animator.StringToHash("Fire");
    public static readonly int Firing = Animator.StringToHash("Firing");
    public static readonly int FireFinished = Animator.StringToHash("FireFinished");
    public static readonly int Equip = Animator.StringToHash("Equip");
    public static readonly int Reload = Animator.StringToHash("Reload");

    public static readonly int Attack = Animator.StringToHash("Attack");
    public static readonly int AttackAbort = Animator.StringToHash("AttackAbort");
    public static readonly int AttackDuration = Animator.StringToHash("AttackDuration");

    public static readonly int Aim = Animator.StringToHash("Aim");
    public static readonly int Abort = Animator.StringToHash("Abort");
    public static readonly int AimOnDuration = Animator.StringToHash("AimOnDuration");
    public static readonly int AimOffDuration = Animator.StringToHash("AimOffDuration");

    public static readonly int Charge = Animator.StringToHash("Charge");

    public static readonly int SelfTarget = Animator.StringToHash("SelfTarget");

    public static readonly int Detonate = Animator.StringToHash("Detonate");

    /// <summary>
    /// Longer names are hashed the same way; their length adds no cost after initialization.
    /// </summary>
    public static readonly int HandComputerActivateApp = Animator.StringToHash("HandComputerActivateApp");
    public static readonly int HandComputerDeactivateApp = Animator.StringToHash("HandComputerDeactivateApp");

    public static readonly int Sleeping = Animator.StringToHash("Sleeping");
    public static readonly int Disconnected = Animator.StringToHash("Disconnected");
    public static readonly int InGameWindow = Animator.StringToHash("InGameWindow");

    public static readonly int Spawn = Animator.StringToHash("Spawn");
    public static readonly int Despawn = Animator.StringToHash("Despawn");

    public static readonly int Deploy = Animator.StringToHash("Deploy");
    public static readonly int Deployed = Animator.StringToHash("Deployed");
    public static readonly int Pack = Animator.StringToHash("Pack");

    /// <summary>
    /// Adding a name here needs no other registration, since each field initializes itself.
    /// </summary>
    public static readonly int PeriscopeSurface = Animator.StringToHash("PeriscopeSurface");
}
