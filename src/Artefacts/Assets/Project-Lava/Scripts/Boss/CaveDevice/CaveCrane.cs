/*
 * Runs a single-grid drillship that blast waves leave alone and whose DeviceState shows exactly
 * one of main body, trash or rock. SetDestroyed records Destroyed at once but swaps the visuals
 * only after m_destructionDelay. Saving stores the state as an int next to the grid modules, and
 * the grid's direct child modules are listed as persistent children.
 */
using Newtonsoft.Json;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CaveCrane : Drillship, IPersistentBehaviour<DataCaveCrane>, IPersistentHierarchy
{
    public enum State
    {
        Normal,
        /// <summary>
        /// Idle shares the value 0 with Normal, so the enum holds only 0, 1 and 2, which fits the
        /// two bits per crane that CaveDeviceLaser serializes.
        /// </summary>
        Idle = Normal,
        Destroyed,
        Removed
    }

    [NotNull]
    [SerializeField]
    private TrainRuntime m_runtime;
    [NotNull]
    [SerializeField]
    private GridContainer m_grid;
    [NotNull]
    [SerializeField]
    private GameObject m_mainBody;
    [NotNull]
    [SerializeField]
    private GameObject m_trash;
    [NotNull]
    [SerializeField]
    private GameObject m_rock;
    [SerializeField]
    private float m_destructionDelay = 0.2f;

    private State m_state = State.Normal;

    public TrainRuntime Runtime => m_runtime;
    public GridContainer Grid => m_grid;
    public override int GridCount => 1;
    public override bool IsSafe => true; // Don't affect with blast wave

    [Display]
    public State DeviceState
    {
        get => m_state;
        set
        {
            m_state = value;
            m_mainBody.SetActive(value == State.Normal);
            m_trash.SetActive(value == State.Destroyed);
            m_rock.SetActive(value == State.Removed);
        }
    }

    public void SetDestroyed()
    {
        // Setting the field rather than the property lets reads of DeviceState see Destroyed
        // immediately, while the intact body stays visible until DestroySoon runs.
        m_state = State.Destroyed;
        StartCoroutine(DestroySoon());
    }

    private IEnumerator DestroySoon()
    {
        yield return new WaitForSeconds(m_destructionDelay);
        DeviceState = State.Destroyed;
    }

    public override GridContainer GetGrid(int index)
    {
        return m_grid;
    }

    void IPersistentBehaviourBase<DataCaveCrane>.Save(DataCaveCrane data)
    {
        data.State = (int)DeviceState;
        m_grid.Save(data.Modules);
    }

    void IPersistentBehaviour<DataCaveCrane>.Load(DataCaveCrane data)
    {
        DeviceState = (State)data.State;
        m_grid.Load(data.Modules);
    }

    void IPersistentHierarchy.GetChildren(HashSet<GameObject> results)
    {
        foreach (var module in m_grid.gameObject.GetComponentsInDirectChildren<GridModule>())
        {
            results.Add(module.gameObject);
        }
    }
}
