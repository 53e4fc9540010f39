/*
 * Keeps a cave device's deploy and pack timelines and its core's modules matched to the island
 * state, on enable and on every later change. In the deploy or pack state the matching director is
 * seeked to the time already spent there. In any other state the device snaps to whichever pose
 * GetDeltaTime ranks closer. Module movement is animated early in a state and instant once it is
 * well past.
 */
using UnityEngine;
using UnityEngine.Playables;

public class CaveDeviceAnimations : MonoBehaviour
{
    [SerializeField]
    private TrainCore m_core;
    [NotNull]
    [SerializeField]
    private PlayableDirector m_deploy;
    [NotNull]
    [SerializeField]
    private PlayableDirector m_pack;
    [NotNull]
    [SerializeField]
    private IslandState m_deployState;
    [NotNull]
    [SerializeField]
    private IslandState m_packState;
    [SerializeField]
    [Tooltip("Delay between deploying crane and deploying modules")]
    private float m_moduleDeployDelay = 8f;

    private System.Action<Island> m_onStateChanged;

    private void Awake()
    {
        // The delegate is cached so that OnEnable adds and OnDisable removes the same instance.
        m_onStateChanged = OnStateChanged;
    }

    protected void OnEnable()
    {
        Island.StateInitOrChanged += m_onStateChanged;
        OnStateChanged(Island.Current);
    }

    protected void OnDisable()
    {
        Island.StateInitOrChanged -= m_onStateChanged;
    }

    private void OnStateChanged(Island island)
    {
        StopAllCoroutines();

        if (island.State == m_packState) // Pack animation is playing
        {
            AnimateState(false, island.StateElapsedTime);
            // Modules pack with animation during the first 2 s of the state and instantly after
            // that.
            AnimateModules(false, island.StateElapsedTime > 2f);
        }
        else if (island.State == m_deployState) // Deploy animation is playing
        {
            AnimateState(true, island.StateElapsedTime);

            // With the default 8 s delay, an elapsed time of 11 s is past 10 and snaps the
            // modules, 3 s waits 5 s, and 9 s waits max(0, -1) = 0 s and then animates.
            if (island.StateElapsedTime > m_moduleDeployDelay + 2f)
            {
                AnimateModules(true, true);
            }
            else
            {
                StartCoroutine(DelayedModuleDeploy(m_moduleDeployDelay - island.StateElapsedTime));
            }
        }
        else
        {
            // Animate between states
            if (island.GetDeltaTime(island.State, m_packState) < island.GetDeltaTime(island.State, m_deployState))
            {
                AnimateState(true, float.PositiveInfinity);
                AnimateModules(true, true);
            }
            else
            {
                AnimateState(false, float.PositiveInfinity);
                AnimateModules(false, true);
            }
        }
    }

    private void AnimateState(bool deploy, float time)
    {
        m_pack.enabled = !deploy;
        m_deploy.enabled = deploy;
        var director = deploy ? m_deploy : m_pack;
        // Clamping to the duration turns the PositiveInfinity passed for in-between states into
        // the last frame.
        director.time = System.Math.Min(time, director.duration);
    }

    private System.Collections.IEnumerator DelayedModuleDeploy(float delay)
    {
        yield return new WaitForSeconds(Mathf.Max(0f, delay));
        AnimateModules(true, false);
    }

    private void AnimateModules(bool deploy, bool instant)
    {
        if (m_core != null)
        {
            foreach (var module in m_core.Modules)
            {
                if (!instant)
                {
                    // Snapping first to the opposite state makes the animated move always start
                    // from the other end.
                    module.SetTargetState(deploy ? PackableState.Packed : PackableState.Deployed, true);
                }

                module.SetTargetState(deploy ? PackableState.Deployed : PackableState.Packed, instant);
            }
        }
    }
}
