/*
 * Shows a right-aligned IMGUI panel that lists each mission director found under the mission area
 * controllers of the active scene, with its time to the next mission start and the details of its
 * active work and hunt missions. The scene is scanned when the component is enabled and after each
 * scene load. The scan fills two caches: the controller array and a map from each controller to
 * its directors. Scene unload and disabling empty both caches. OnGUI walks the cached controllers
 * every frame and checks isActiveAndEnabled at draw time, so objects that were inactive during the
 * scan still appear once they become active.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;

///
/// Mission director debug overlay.
///
public class DevScreenMissionInfo : MonoBehaviour
{
  void Awake()
  {
    // Scene events are subscribed in Awake and removed in OnDestroy rather than in OnEnable and
    // OnDisable, so the caches are rebuilt or emptied on scene changes even while the overlay is
    // disabled.
    SceneManager.sceneLoaded += OnSceneLoaded;
    SceneManager.sceneUnloaded += OnSceneUnloaded;
  }

  void OnDestroy()
  {
    SceneManager.sceneLoaded -= OnSceneLoaded;
    SceneManager.sceneUnloaded -= OnSceneUnloaded;
  }

  void OnEnable() => InitFromCurrentScene();

  void OnDisable() => Clear();

  void OnGUI()
  {
    GUILayout.BeginHorizontal(GUILayout.ExpandWidth(true));
    // Pads by the screen width minus the 500-pixel panel, which pushes the box to the right edge;
    // on a 1920-pixel-wide screen the padding is 1420 pixels, and Mathf.Max keeps it at zero on
    // screens narrower than 500.
    GUILayout.Space(Mathf.Max(0, Screen.width - 500));
    GUILayout.FlexibleSpace();
    GUILayout.BeginVertical(GUI.skin.box, GUILayout.Width(500));
    GUILayout.Space(10);

    GUILayout.BeginVertical();

    foreach (var areaController in m_areaControllers)
    {
      // The null check covers controllers destroyed since the scan, and TryGetValue skips
      // controllers that have no entry in the director map.
      if (areaController != null &&
        areaController.isActiveAndEnabled &&
        m_directors.TryGetValue(areaController, out List<MissionDirector> directors))
      {
        foreach (var director in directors)
        {
          OnDirectorGui(director);
        }
      }
    }

    GUILayout.EndVertical();

    GUILayout.Space(10);
    GUILayout.EndVertical();
    GUILayout.EndHorizontal();
  }

  void OnDirectorGui(MissionDirector director)
  {
    if (director == null || !director.isActiveAndEnabled)
    {
      return;
    }

    float timeToNextMissionStart = director.TimeToNextMissionStart;
    // A negative value suppresses the line, so only a time of zero or more is printed.
    if (timeToNextMissionStart >= 0.0f)
    {
      GUILayout.Label($"{director.gameObject.name} next mission start: {timeToNextMissionStart}");
    }

    foreach (var mission in director.MainMissions)
    {
      if (mission.isActiveAndEnabled)
      {
        OnMissionGui(mission);
      }
    }

    foreach (var mission in director.SecondaryMissions)
    {
      if (mission.isActiveAndEnabled)
      {
        OnMissionGui(mission);
      }
    }
  }

  /// <summary>
  /// Work and hunt missions both print the name followed by drillship and structure lines, and only
  /// work missions add a remaining-time line; any other CogMission type prints nothing.
  /// </summary>
  void OnMissionGui(CogMission mission)
  {
    if (mission == null)
    {
      return;
    }

    if (mission is CogWorkMission workMission && workMission.isActiveAndEnabled)
    {
      GUILayout.Label(workMission.name);
      // Negative spaces pull the following detail lines up under the name, tightening the default
      // label spacing.
      GUILayout.Space(-4);

      // Remaining time
      GUILayout.Label($" - remaining time: {workMission.RemainingTime}");

      if (workMission.Drillship != null)
      {
        GUILayout.Space(-8);
        GUILayout.Label($" - drillship: {workMission.Drillship}, {workMission.Drillship.Train.Location}");
      }
      else
      {
        GUILayout.Space(-8);
        GUILayout.Label($" - no drillship");
      }

      if (workMission.Structure != null)
      {
        GUILayout.Space(-8);
        GUILayout.Label($" - structure: {workMission.Structure.name}, {workMission.Structure.Location}");
      }
      else
      {
        GUILayout.Space(-8);
        GUILayout.Label($" - no structure");
      }
    }

    if (mission is CogHuntMission huntMission && huntMission.isActiveAndEnabled)
    {
      GUILayout.Label(huntMission.name);
      GUILayout.Space(-4);

      if (huntMission.Drillship != null)
      {
        GUILayout.Space(-8);
        GUILayout.Label($" - drillship: {huntMission.Drillship}, {huntMission.Drillship.Train.Location}");
      }
      else
      {
        GUILayout.Space(-8);
        GUILayout.Label($" - no drillship");
      }


      if (huntMission.Structure != null)
      {
        GUILayout.Space(-8);
        GUILayout.Label($" - structure: {huntMission.Structure.name}, {huntMission.Structure.Location}");
      }
      else
      {
        GUILayout.Space(-8);
        GUILayout.Label($" - no structure");
      }
    }
  }

  private void InitFromCurrentScene()
  {
    // Clearing first makes each rescan, one per scene load, rebuild the caches instead of adding
    // to them.
    Clear();

    // Iterate through every root GameObjects and find MissionAreaController in them and their children.
    var rootGameObjects = SceneManager.GetActiveScene().GetRootGameObjects();
    // Only the active scene's roots are scanned, so controllers in other additively loaded scenes
    // are not listed; passing true to GetComponentsInChildren includes inactive objects.
    for (int index = rootGameObjects.Length - 1; index >= 0; --index)
    {
      var areaControllers = rootGameObjects[index].GetComponentsInChildren<MissionAreaController>(true);
      m_areaControllers = ArrayHelper.AppendTo(areaControllers, m_areaControllers);

      foreach (var controller in areaControllers)
      {
        // We cache Directors because it's faster than quering them every frame, which is
        // what we're doing with MissionAreaComtrollers. Surely, we could cache controllers,
        // but it's just used by developers.
        InitDirectors(controller, controller.WorkDirector);

        // When both properties refer to the same GameObject, the second scan is skipped so that
        // its directors are not recorded twice for the controller.
        if (controller.WorkDirector != controller.HuntDirector)
        {
          InitDirectors(controller, controller.HuntDirector);
        }
      }
    }
  }

  private void InitDirectors(MissionAreaController controller, GameObject parent)
  {
    if (parent == null)
    {
      return;
    }

    // Every MissionDirector under the given object, including inactive ones, is recorded against
    // the controller.
    var directors = parent.GetComponentsInChildren<MissionDirector>(true);
    foreach (var director in directors)
    {
      m_directors.Add(controller, director);
    }
  }

  private void Clear()
  {
    // Resetting to an empty array rather than null keeps the foreach in OnGUI valid before any
    // scan has run.
    m_areaControllers = System.Array.Empty<MissionAreaController>();
    m_directors.Clear();
  }

  private void OnSceneUnloaded(Scene scene) => Clear();

  private void OnSceneLoaded(Scene scene, LoadSceneMode mode) => InitFromCurrentScene();

  MissionAreaController[] m_areaControllers = System.Array.Empty<MissionAreaController>();
  Dictionary<MissionAreaController, List<MissionDirector>> m_directors = new Dictionary<MissionAreaController, List<MissionDirector>>();
}
