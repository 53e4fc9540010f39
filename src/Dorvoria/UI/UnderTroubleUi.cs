/*
 * Shows a progress bar for the transitions of the train found above the UI context. Each Update
 * picks a phase and computes progress and a cancel threshold, both as fractions of that phase's
 * total time. SetProgress then shows the elements that match the state, places a red line at the
 * threshold, and shows the abort marker while progress is below it. With no train, or outside
 * these phases, the root is hidden.
 */
using UnityEngine;
using UnityEngine.UI;

public class TravelTransitionProgress : MonoBehaviour
{
    /// <summary>
    /// An element's object is shown when its flags share any bit with the state passed to
    /// SetProgress.
    /// </summary>
    [System.Serializable]
    public struct Element
    {
        [NotNull]
        public GameObject Object;
        [EnumFlag]
        public TrainState States;
    }

    [NotNull]
    [SerializeField]
    private Slider                  m_progress;
    [NotNull]
    [SerializeField]
    private RectTransform           m_redLine;
    [NotNull]
    [SerializeField]
    private GameObject              m_root;
    [SerializeField]
    private RectTransform           m_abort;
    [SerializeField]
    private Element[]               m_elements          = EmptyArray<Element>.Value;

    private UiContext m_context;

    private void Awake()
    {
        m_context = GetComponentInParent<UiContext>();
    }

    private void Update()
    {
        var train = m_context.Context != null ? m_context.Context.GetComponentInParent<Train>() : null;
        if(train == null)
        {
            m_root.SetActive(false);
            return;
        }

        // Packing while Target equals Location is drawn on the deploy bar. Example: surface 10,
        // deploy 5, pack 4, one second into pack gives elapsed = 10 - 4 + 1 = 7 and progress 7/15.
        if(!train.HasFinished && train.State == TrainState.Pack && train.Target == train.Location)
        {
            var cancelTime  = train.GetSurfaceCancelTime();

            var surfaceTime = train.GetStateTotalTime(TrainState.Surface);
            var total       = surfaceTime + train.GetStateTotalTime(TrainState.Deploy);
            var elapsed     = surfaceTime - train.GetStateTotalTime(TrainState.Pack) + train.GetStateElapsedTime(TrainState.Pack);
            SetProgress(TrainState.Deploy, Mathf.Clamp01(elapsed / total), cancelTime / total);
        }
        else if(!train.HasFinished && (train.State & (TrainState.Deploy | TrainState.Surface)) != 0)
        {
            var cancelTime  = train.GetSurfaceCancelTime();
            var progress    = train.CalculateSurfaceDeployProgress(out var total);
            // A total of zero gives a threshold of 0, which hides the red line.
            var cancel      = total > 0 ? cancelTime / total : 0;
            SetProgress(train.State, progress, cancel);
        }
        else if(!train.HasFinished && (train.State & (TrainState.Pack | TrainState.Underground)) != 0)
        {
            // In the pack and underground phases the threshold is the length of the pack state.
            var cancelTime  = train.GetStateTotalTime(TrainState.Pack);
            var progress    = train.CalculatePackUndergroundProgress(out var total);
            var cancel      = total > 0 ? cancelTime / total : 0;
            SetProgress(train.State, progress, cancel);
        }
        else
        {
            m_root.SetActive(false);
        }
    }

    private void SetProgress(TrainState state, float progress, float cancelThreshold)
    {
        m_root.SetActive(true);

        foreach(var element in m_elements)
        {
            element.Object.SetActive((element.States & state) != 0);
        }

        m_progress.value = progress;
        // The red line appears only when there is a positive threshold. The threshold fraction is
        // passed as its horizontal anchor.
        m_redLine.gameObject.SetActive(cancelThreshold > 0);
        m_redLine.SetAnchorX(cancelThreshold);

        if(m_abort != null)
        {
            // The abort marker is optional. When present, it is shown only while progress hasn't
            // yet reached the threshold.
            m_abort.gameObject.SetActive(progress < cancelThreshold);
        }
    }
}
