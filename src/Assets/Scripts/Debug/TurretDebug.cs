/*
 * While DevSettings.Instance.DebugAI is on, draws a text box next to each turret of tracked
 * drillships that have a DefenseSystem. TrackingHandler calls OnAdded and OnRemoved to keep the
 * drillship-to-defense-system map current while the component is enabled, and OnDisable
 * unsubscribes and clears the map. OnGUI walks the map every frame. Each turret's box shows its
 * target, aim distance, crosshair check, power state, loaded ammo, yaw and pitch.
 */
using Rock;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Draws several turret related info above them.
/// </summary>
public class TurretDebug : DevScreenDebugComponent, ITrackingHandlerCallback<Drillship>
{
  public override bool IsEnabled => DevSettings.Instance.DebugAI;

  private void OnEnable()
  {
    TrackingHandler<Drillship>.Subscribe(this, true);
  }

  private void OnDisable()
  {
    TrackingHandler<Drillship>.Unsubscribe(this, false);

    m_drillships.Clear();
  }

  private void OnGUI()
  {
    foreach (var pair in m_drillships)
    {
      foreach (var turret in pair.Value.Turrets)
      {
        DrawDebugGui(turret);
      }
    }
  }

  private void DrawDebugGui(Turret turret)
  {
    Vector3 screenPoint;
    // Turrets for which CanDrawGui returns false are skipped; otherwise it supplies the screen
    // point used for placement below.
    if (!UnityEngine.Camera.main.CanDrawGui(turret.transform.position, m_drawDistance, out screenPoint))
    {
      return;
    }

    string targetName = turret.Target != null ? turret.Target.name : "-no target-";
    // Distance from the muzzle to the aim point, rounded to whole metres; for example, 37.4 is
    // shown as "37 m".
    string aimPointStr = turret.AimTarget.HasValue ? $"{(turret.AimTarget.Value - turret.Muzzle.transform.position).magnitude:0} m" : "-";

    float aimPointOffset = 0;
    if (turret.Target != null)
    {
      turret.Target.GetAimPoint(out aimPointOffset);
    }

    // True only when an aim point exists, it is in range given the target's aim-point offset (0
    // without a target), and the hit test passes.
    bool inCrosshair = turret.AimTarget.HasValue &&
      turret.IsTargetInRange(turret.AimTarget.Value, aimPointOffset) &&
      turret.HitTest(turret.AimTarget.Value);

    string text =
      $"Target: {targetName}\r\n" +
      $"Target distance: {aimPointStr}\r\n" +
      $"Target in crosshair: {inCrosshair}\r\n" +
      $"Enabled (powered): {turret.isActiveAndEnabled}\r\n" +
      $"Loaded ammo: {(turret.Weapon.Reloader.LoadedAmmoItem != null ? turret.Weapon.Reloader.LoadedAmmoItem.Name : string.Empty)}\r\n" +
      $"Loaded ammo: {turret.Weapon.Reloader.LoadedAmmoAmount}\r\n" +
      $"Yaw: {turret.Yaw:0}°\r\n" +
      $"Pitch: {turret.Pitch:0}°";

    // Screen y counts from the bottom while GUI y counts from the top, hence Screen.height - y.
    // The area is screen-sized and starts half a screen higher, and the flexible spaces center the
    // box vertically on the turret. With a height of 1080 and y of 700, the area top is -160, so
    // the box centers at 380 = 1080 - 700; x is shifted 10 pixels right of the turret.
    var pos = new Vector2(screenPoint.x + 10, Screen.height - screenPoint.y - Screen.height * 0.5f);
    var size = new Vector2(Screen.width, Screen.height);

    GUILayout.BeginArea(new Rect(pos, size));
    GUILayout.FlexibleSpace();

    GUILayout.BeginHorizontal();

    GUILayout.BeginVertical(GUI.skin.box);
    GUILayout.Label(text);
    GUILayout.EndVertical();
    GUILayout.FlexibleSpace();
    GUILayout.EndHorizontal();
    GUILayout.FlexibleSpace();

    GUILayout.EndArea();
  }

  #region Implementation of ITrackingHandlerCallback<in Drillship>

  void ITrackingHandlerCallback<Drillship>.OnAdded(Drillship instance)
  {
    // Drillships without a DefenseSystem are never added, so OnRemoved can be called for a key
    // that is absent, which Dictionary.Remove tolerates.
    if (instance.TryGetComponent(out DefenseSystem defenseSystem))
    {
      m_drillships.Add(instance, defenseSystem);
    }
  }

  void ITrackingHandlerCallback<Drillship>.OnRemoved(Drillship instance)
  {
    m_drillships.Remove(instance);
  }

  #endregion

  private Dictionary<Drillship, DefenseSystem> m_drillships = new Dictionary<Drillship, DefenseSystem>();

  [SerializeField]
  private float m_drawDistance = 50;
}
