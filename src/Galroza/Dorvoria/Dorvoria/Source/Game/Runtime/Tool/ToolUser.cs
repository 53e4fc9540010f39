using System.Linq;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary> Abstraction interface for objects which can manipulate tools.
/// Used as an intermediary between lower-level tool logic and higher-level object structure,
/// and implements reusable core functionality of the <see cref="Tools"/>.
/// Enables similar workflow with players, AI controlled agents or complex human-like actors. </summary>
public abstract class ToolUser : NetworkBehaviour {
  #region Serialized Data

  /// <summary> Agent cannot hit colliders under this transform via tools. </summary>
  [SerializeField, Tooltip("Tool ignores hits with this object hierarchy, can be null to ignore nothing")]
  Transform m_hitIgnoreRoot = null;
  /// <summary> Target serving as a "self" (enemies may want to aim at this object). </summary>
  [SerializeField, NotNull, Tooltip("The target to aim at if enemies want to attack this tool user.")]
  Target m_target = null;

  [Header("Humanoid data")]

  /// <summary> Animator component used to animate the actor. </summary>
  [SerializeField, Tooltip("Tool user animator")]
  Animator m_animator;
  /// <summary> Animators for third person character. </summary>
  [SerializeField, NotNull, Tooltip("Additional 3rd person animators")]
  Animator[] m_additionalAnimators = EmptyArray<Animator>.Value;
  /// <summary> Animator controller with empty hands holster state. </summary>
  [SerializeField, Tooltip("Animator controller for empty hands")]
  RuntimeAnimatorController m_defaultController;
  /// <summary> Look at component, required for lower body target aiming. </summary>
  [SerializeField] LookAt m_lookAt;
  /// <summary> Camera component for first person FPS camera, can be null. </summary>
  [SerializeField, Tooltip("Component active only in first person")]
  [FormerlySerializedAs("m_firstPerson")] // OBSOLETE name
  FirstPersonCamera m_camera = null;
  /// <summary> 3rd person rig used for IK. </summary>
  [SerializeField, Tooltip("Provides data for 3rd person tool attachment and IK")]
  ThirdPersonRig m_thirdPersonRig = null;
  /// <summary> Effect of tool firing and hit events to camera parameters
  /// such as camera shake, FOV scale, HUD visibility. </summary>
  [SerializeField, Tooltip("Camera effects")] ToolCameraEffects m_cameraEffects = null;
  /// <summary> First person hands component, can be null. </summary>
  [SerializeField, Tooltip("First person hands")] FirstPersonHands m_hands;
  /// <summary> Input for tool actions. </summary>
  [SerializeField, Tooltip("Input component for tools (fire, reload...)")] ToolInput m_toolInput = null;

  #endregion
  Vector3? m_aimTarget = null;
  /// <summary> Animator hash holder. </summary>
  AnimatorCache m_animatorCache;

  /// <summary> Per object tool inventory. </summary>
  public abstract InventoryBase Inventory { get; }
  /// <summary> Tool object which is currently held in hands. </summary>
  [Display(215)] public abstract Tool ActiveTool { get; }
  /// <summary> Location/rotation of aiming with active tool. </summary>
  public abstract QTransform AimOrigin { get; }

  /// <summary> Actor main animator. </summary>
  public Animator Animator => m_animator;
  /// <summary> Default animator controller used when no tool is active. </summary>
  public RuntimeAnimatorController DefaultAnimatorController => m_defaultController;
  /// <summary> All user animators including those from equipped tool. </summary>
  public AnimatorCache Animators => m_animatorCache;
  /// <summary> All user animators including those from equipped tool. </summary>
  [Display(91)] public ArraySlice<Animator> AnimatorArray => m_animatorCache.Animators;
  /// <summary> Look at component, required for lower body target aiming. </summary>
  public LookAt LookAt => m_lookAt;
  /// <summary> First person camera component, can be null. </summary>
  public FirstPersonCamera Camera => m_camera;
  /// <summary> Component storing mesh socket references and IK targets. </summary>
  public ThirdPersonRig ThirdPersonRig => m_thirdPersonRig;
  /// <summary> Effect of tool firing and hit events to camera parameters. </summary>
  public ToolCameraEffects CameraEffects => m_cameraEffects;
  /// <summary> First person hands animated components, can be null. </summary>
  public FirstPersonHands Hands => m_hands;
  /// <summary> Input component for tools (fire, reload...). </summary>
  public ToolInput ToolInput => m_toolInput;

  /// <summary> Target to aim at. Aim origin adjusts to this target before applying the rest of the aim. </summary>
  /// <remarks> Can result into undefined aim direction when <see cref="AimAngle"/> is inited without it to old value;
  /// Currently no NRE protection to clearly blame invaders. </remarks>
  public Vector3? AimTarget { get => m_aimTarget; set => m_aimTarget = value; }
  /// <summary> Aiming angle in PITCH direction, local space. </summary>
  public float AimAngle =>
      Vector3.SignedAngle(Vector3.forward, transform.InverseTransformDirection(AimingRay.direction), Vector3.right);
  /// <summary> Look angle in PITCH direction, local space. </summary>
  public float LookAngle =>
      Vector3.SignedAngle(Vector3.forward,
          transform.InverseTransformDirection(Application.isPlaying && m_lookAt != null ? m_lookAt.WorldLookDirection : AimingRay.direction),
          Vector3.right
      );
  /// <summary> Aiming ray, may by biased by aim target. </summary>
  public Ray AimingRay {
    get {
      var aimOrigin = AimOrigin;
      return new Ray(aimOrigin.Position,
          m_aimTarget.HasValue ? (m_aimTarget.Value - aimOrigin.Position).normalized : aimOrigin.Forward
      );
    }
  }

  /// <summary> Ignore raycast hits with this root hierarchy (can be <c> null </c>). </summary>
  public Transform HitIgnoreRoot => m_hitIgnoreRoot;
  /// <summary> Indicates whether agent view is currently in first person. </summary>
  public bool IsFirstPerson => m_camera != null && m_camera.Camera.isActiveAndEnabled;
  /// <summary> Item definition representing the tool which is currently active. </summary>
  public ToolItemDefinition ActiveToolItem => TryGetActiveTool(out var instance) ? instance.Item : null;

  /// <summary> Animator state event, use for custom IK implementation. </summary>
  public event System.Action<Animator> AnimatorMove;
  /// <summary> Animator state event, use for custom IK implementation. </summary>
  public event System.Action<Animator, int> AnimatorIK;

  /// <summary> Initialization. </summary>
  protected virtual void Awake() {
    UpdateAnimatorCache();
  }

  void OnAnimatorMove() => AnimatorMove?.Invoke(m_animator);
  void OnAnimatorIK(int layerIndex) => AnimatorIK?.Invoke(m_animator, layerIndex);

  /// <summary> Get locked on self target. </summary>
  public Target GetSelfTarget() => m_target;

  /// <summary> Activate holster and animator state for <see cref="ActiveTool"/> or for default when no tool is active. </summary>
  public void SetActiveToolAnimator() => SwitchAnimators();

  protected void SwitchAnimators() {
    var tool = ActiveTool;
    // Update user animators
    bool userAnimatorActivated =
        m_animator != null &&
        m_animator.SwitchController(tool != null && tool.UserAnimatorController != null
            ? tool.UserAnimatorController : m_defaultController, forceRefresh: true);
    // Update hands animators
    bool handsAnimatorActivated =
        m_hands != null && m_hands.Animator.SwitchController(
            tool != null && tool.FirstPersonData != null
                ? tool.FirstPersonData.HandsController : m_hands.DefaultController,
            forceRefresh: true
        ) && m_hands.Animator.isActiveAndEnabled;

    UpdateAnimatorCache();

    if (userAnimatorActivated) {
      // Return to start state (activate holster) for user animators
      m_animatorCache.SetTrigger(m_animator, AnimatorHash.Reset);
      m_animator.Update(0.01f);
    }
    if (handsAnimatorActivated) {
      // Return to start state (activate holster) for hands animator
      m_animatorCache.SetTrigger(m_hands.Animator, AnimatorHash.Reset);
      m_hands.Animator.Update(0.01f);
    }
  }

  /// <summary> Update user and tool animator hash cache. Requires full rebuild when controller changes. </summary>
  public void UpdateAnimatorCache() {
    var toolAnimators = TryGetActiveTool(out var tool) ? tool.Animators : EmptyArray<Animator>.Value;
    m_animatorCache.SetAnimators(m_animator, m_additionalAnimators,
        m_hands != null ? m_hands.Animator : null, m_hands != null ? m_hands.AdditionalAnimators : ArrayReader<Animator>.Empty,
        toolAnimators);
    if (tool != null) tool.UpdateAnimatorState();
  }

  /// <summary> Enable user and tool animators. </summary>
  public void EnableToolAnimators(bool enable) {
    m_animator.enabled = enable;
    if (TryGetActiveTool(out var tool)) tool.EnableAnimators(enable);
  }

  /// <summary> Gets active tool if selected. </summary>
  public bool TryGetActiveTool(out Tool tool) {
    tool = ActiveTool;
    return tool != null;
  }

  /// <summary> Shortcut for tool API function. Supported on server only. </summary>
  public void SendToolAnimation(int hash) {
    if (isServer) m_rpcAnimation.CallRpc(this, hash);
  }
  // Received animations only on connected clients
  void OnRpcToolAnimation(int hash) {
    if (!isServer && !hasAuthority && TryGetActiveTool(out var tool)) tool.SetAnimatorTrigger(hash);
  }
  static readonly RpcCall<ToolUser, int> m_rpcAnimation = new RpcCall<ToolUser, int>(
      (comp, data) => comp.OnRpcToolAnimation(data), includeOwner: true
  );
}
