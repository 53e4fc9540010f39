/*
 * Switches two sets of objects on or off according to the state of the Train found in the parent
 * hierarchy. Awake caches that train and an UpdateState delegate. OnEnable subscribes the delegate
 * to TrainStateChanged and applies the current state at once, and OnDisable unsubscribes it.
 * Whether the train has finished its transition decides which flag mask is tested.
 */
using System;
using Rock;
using UnityEngine;

public class TrainStateActivation : MonoBehaviour
{
    [SerializeField, Tooltip("Objects will be active when train is in these in-progress states (not finished transitions)."), EnumFlag]
    TrainState m_activeStates = TrainState.Deploy | TrainState.Pack | TrainState.Surface | TrainState.Underground;
    [SerializeField, Tooltip("Objects will be active when train is in these final states (finished transitions)."), EnumFlag]
    TrainState m_finalStates = TrainState.Deploy | TrainState.Pack | TrainState.Surface | TrainState.Underground;
    [SerializeField, NotNull, Tooltip("Objects which are active when train is in state(s) selected above.")]
    UnityEngine.Object[] m_active = EmptyArray<UnityEngine.Object>.Value;
    [SerializeField, NotNull, Tooltip("Objects which are inactive when train is in state(s) selected above.")]
    UnityEngine.Object[] m_inactive = EmptyArray<UnityEngine.Object>.Value;

    Train m_train;
    /// <summary>
    /// Created once in Awake and reused for both subscribing and unsubscribing, so enabling and
    /// disabling do not create a new delegate each time.
    /// </summary>
    Action m_updateState;

    [Display("IsActive", "Whether object should be active in current train state or not.")]
    bool Editor_IsStateActive => IsStateActive(GetComponentInParent<Train>());

    public bool IsStateActive(Train train)
    {
        if (train != null)
        {
            // Example: a train that has finished in Surface, with m_finalStates = Deploy|Pack,
            // gives a zero mask test and returns false. While the train is still mid-transition,
            // m_activeStates is checked instead.
            var states = train.HasFinished ? m_finalStates : m_activeStates;
            return ((states & train.State) != 0);
        }

        return false;
    }

    void Awake()
    {
        m_train = GetComponentInParent<Train>();
        m_updateState = UpdateState;
    }

    void OnEnable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged += m_updateState;

            UpdateState();
        }
    }

    void OnDisable()
    {
        if (m_train != null)
        {
            m_train.TrainStateChanged -= m_updateState;
        }
    }

    void UpdateState()
    {
        var isActive = IsStateActive(m_train);
        m_active.OrEmpty().SetActive(isActive);
        m_inactive.OrEmpty().SetActive(!isActive);
    }
}
