/*
 * When the host player becomes ready, this reads a saved drillship description from the startup
 * settings' file path and applies it. With an area GUID set, it spawns a new drillship from the
 * prefab at the first free landing site in that area. Without one, it keeps the host's primary
 * drillship, clears its crew, removes its non-default modules and reloads the saved data into it.
 * In both cases it claims the drillship for the host, places it, resets every player and clears
 * the startup settings.
 */
using Rock;
using System.Linq;
using UnityEngine;

public class CustomSettingsApplier : MonoBehaviour
{
    [SerializeField]
    private Train m_drillshipPrefab;

    /// <summary>
    /// Subscribing here and unsubscribing in OnDisable limits the handler to the time this
    /// component is enabled.
    /// </summary>
    private void OnEnable()
    {
        NewGameCallbacks.PlayerReady += InitDrillAndClaim;
    }

    private void OnDisable()
    {
        NewGameCallbacks.PlayerReady -= InitDrillAndClaim;
    }

    /// <summary>
    /// Any exception while reading the file is swallowed and reported as false, but content that is
    /// not a DataGameObject still returns true with a null result from the `as` cast.
    /// </summary>
    private bool TryGetDataGameObject(out DataGameObject dataObj)
    {
        try
        {
            dataObj = StartupGameSettings.Current.DrillshipPath.ReadFromFile() as DataGameObject;
            return true;
        }
        catch
        {
            dataObj = null;
            return false;
        }
    }

    /// <summary>
    /// The early returns leave StartupGameSettings untouched; the settings are cleared only when
    /// the method reaches its end, even if nothing was spawned or loaded.
    /// </summary>
    private void InitDrillAndClaim(bool gameLoaded)
    {
        if (Player.Host == null || StartupGameSettings.Current.DrillshipPath == null)
        {
            return;
        }

        if (!TryGetDataGameObject(out var dataObj))
        {
            return;
        }

        // A non-empty area GUID means a fresh drillship is spawned in that area; an empty one
        // means the host's existing drillship is reused.
        if (StartupGameSettings.Current.AreaGuid != GUID.Empty)
        {
            var sceneObjectIdentifier = SceneObjectRuntimeIds.Get(StartupGameSettings.Current.AreaGuid);
            if (sceneObjectIdentifier != null && sceneObjectIdentifier.TryGetComponent<QuestArea>(out var area))
            {
                if (TryFindLandingSite(area, out var landingSite))
                {
                    var train = Instantiate(m_drillshipPrefab);
                    _ = train.gameObject.LoadStandalone(dataObj);
                    SetUpTeam(train, landingSite);
                }
            }
        }
        else
        {
            if (Player.Host.AsCrew().PrimaryDrillship == null)
            {
                return;
            }

            var drillship = Player.Host.AsCrew().PrimaryDrillship.gameObject;
            if (drillship != null && drillship.TryGetComponent<Train>(out var train))
            {
                // The drillship's current location is preferred; only without one is a free site
                // searched near its travel position and level.
                var landingSite = train.Location;
                if (landingSite == null)
                {
                    landingSite = LandingSite.FindFree(drillship, train.TravelPosition, train.TravelLevel);
                }

                if (landingSite != null)
                {
                    // Read before the crew and modules are cleared, so SetUpTeam puts the
                    // drillship back on the surface or underground as it was.
                    bool isOnSurface = train.IsOnSurface;
                    train.Wagons.Crew.ClearAndUnclaim();

                    foreach (var wagonData in train.Wagons.Wagons)
                    {
                        // ToArray snapshots the modules so destroying them does not alter the
                        // collection being enumerated, and DestroyImmediate removes them at once
                        // rather than at frame end, before the saved data is loaded.
                        foreach (var module in wagonData.Wagon.Grid.Modules.ToArray())
                        {
                            if (!module.IsDefaultModule)
                            {
                                DestroyImmediate(module.gameObject);
                            }
                        }
                    }

                    _ = drillship.LoadStandalone(dataObj);
                    SetUpTeam(train, landingSite, isOnSurface);
                }
            }
        }

        StartupGameSettings.Current.Clear();
    }

    /// <summary>
    /// Returns the first site with no train, scanning cell nodes and their sites in lookup order.
    /// </summary>
    private bool TryFindLandingSite(QuestArea area, out LandingSite landingSite)
    {
        foreach (var cellNode in area.CellNodeLookup)
        {
            foreach (var site in cellNode.LandingSites)
            {
                if (site.Train == null)
                {
                    landingSite = site;
                    return true;
                }
            }
        }

        landingSite = null;
        return false;
    }

    /// <summary>
    /// Newly spawned drillships use the default true and deploy at the site; an underground one is
    /// teleported below and then set moving with Go.
    /// </summary>
    private void SetUpTeam(Train train, LandingSite landingSite, bool isOnSurface = true)
    {
        train.Wagons.Crew.Claim(Player.Host);

        if (isOnSurface)
        {
            train.Teleport(landingSite, TrainState.Deploy, true);
        }
        else
        {
            train.Teleport(landingSite, TrainState.Underground, true);
            train.Go();
        }

        foreach (var player in Player.Players)
        {
            PlayerSafeGuard.TryResetPlayer(train.Wagons.Crew, player.transform);
        }
        // Only a positive progression value is applied; zero or less leaves the current
        // progression unchanged.
        if(StartupGameSettings.Current.GameProgression > 0)
        {
            GameProgression.SetProgression(StartupGameSettings.Current.GameProgression);
        }
    }
}
