/*
 * Caches whether grass detail is preloaded. On first read the value comes from the first terrain
 * found. When set, the value is applied as the inverse of collectDetailPatches on every terrain
 * currently found.
 */
using UnityEngine;

public static class TerrainGrassHelper
{
  public static bool PreloadGrass
  {
    get
    {
      Init();
      return m_preloadGrass.Value;
    }
    set
    {
      // m_preloadGrass is nullable, so the first set proceeds even before Init has run, and later
      // sets with an equal value return early.
      if (value == m_preloadGrass)
      {
        return;
      }

      var terrains = Object.FindObjectsByType<Terrain>(FindObjectsSortMode.None);
      foreach (var terrain in terrains)
      {
        terrain.collectDetailPatches = !value;
      }
      m_preloadGrass = value;
    }
  }

  private static void Init()
  {
    if (m_preloadGrass != null)
    {
      return;
    }

    var terrain = Object.FindFirstObjectByType<Terrain>();

    // With no terrain in the scene, the cache becomes false.
    m_preloadGrass = terrain != null && !terrain.collectDetailPatches;
  }

  static private bool? m_preloadGrass;
}
