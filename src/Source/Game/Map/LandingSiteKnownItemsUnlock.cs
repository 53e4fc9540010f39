using UnityEngine;

public class LandingSiteKnownItemUnlock : MonoBehaviour
{
    [NotNull]
    [SerializeField]
    private Train m_drillship;

    private void OnEnable()
    {
        m_drillship.TrainStateChanged += OnStateChanged;
    }

    private void OnDisable()
    {
        m_drillship.TrainStateChanged -= OnStateChanged;
    }

    private void OnStateChanged()
    {
        //nb: we need to check m_hasFinished for Deploy state as Pack uses the same state
        if (m_drillship.State == TrainState.Deploy &&
            m_drillship.HasFinished &&
            m_drillship.Location.TryGetComponentSafe(out LandingSiteKnownItems knownItems))
        {
            ItemMemory.Instance.AddKnownItems(knownItems.Items);
        }
    }
}
