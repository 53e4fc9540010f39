/*
 * Adds hand and elbow IK for the active tool to the Animation window preview. The preview graph
 * routes the sampled pose through a ThirdPersonIKJob playable. GetJobData binds the tool's IK
 * targets and refreshes the weights each time the preview updates. A delayed call then resamples
 * the window once.
 */
using UnityEngine;
using UnityEngine.Animations;
using UnityEngine.Playables;

[ExecuteAlways]
public class ToolAnimationPreviewIK : MonoBehaviour, IAnimationWindowPreview {
    [SerializeField]
    private ToolUser m_toolUser;

    private AnimationScriptPlayable m_ikPlayable;
    private Tool m_tool;
    private ToolThirdPersonPlacement m_placement;
    private bool m_dirty = true;
    private ThirdPersonIKJob m_jobData;

    /// <summary>
    /// When the component is reset in the editor, it picks up a ToolUser on the same object.
    /// </summary>
    private void Reset() => TryGetComponent(out m_toolUser);

    void IAnimationWindowPreview.StartPreview() { }

    void IAnimationWindowPreview.StopPreview() { }

    /// <summary>
    /// The IK playable takes one input, the preview's own animation, at full weight, and becomes
    /// the graph's output.
    /// </summary>
    Playable IAnimationWindowPreview.BuildPreviewGraph(PlayableGraph graph, Playable inputPlayable) {
        m_ikPlayable = AnimationScriptPlayable.Create(graph, GetJobData(), 1);
        m_ikPlayable.ConnectInput(0, inputPlayable, 0);
        m_ikPlayable.SetInputWeight(0, 1);
        return m_ikPlayable;
    }

    /// <summary>
    /// The dirty flag lets several updates that arrive before the delayed call runs lead to a
    /// single resample, because the first UpdateDirty clears it.
    /// </summary>
    void IAnimationWindowPreview.UpdatePreviewGraph(PlayableGraph graph) {
        if (m_ikPlayable.IsValid()) 
            m_ikPlayable.SetJobData(GetJobData());
        
        m_dirty = true;
        EditorUtils.DelayCall(UpdateDirty);
    }

    private void UpdateDirty() {
        if (m_dirty) {
            AnimatorEditorUtility.ResampleAnimationWindow();
            m_dirty = false;
        }
    }

    /// <summary>
    /// Bindings are rebuilt only when the active tool changes. The stored job keeps them between
    /// calls, while the weights are refreshed on every call.
    /// </summary>
    private ThirdPersonIKJob GetJobData() {
        var tool = m_toolUser != null ? m_toolUser.ActiveTool : null;
        if (m_tool != tool) {
            m_tool = tool;
            m_placement = m_tool != null ? m_tool.GetComponentInChildren<ToolThirdPersonPlacement>() : null;
            if (m_placement != null) {
                // Binds the placement's IK target transforms through the user's Animator so the
                // job can read them in the animation stream.
                m_jobData.LeftHand = m_toolUser.Animator.BindSceneTransform(m_placement.LeftHandIK);
                m_jobData.RightHand = m_toolUser.Animator.BindSceneTransform(m_placement.RightHandIK);
                m_jobData.LeftElbow = m_toolUser.Animator.BindSceneTransform(m_placement.LeftElbowIK);
                m_jobData.RightElbow = m_toolUser.Animator.BindSceneTransform(m_placement.RightElbowIK);
            } else {
                // With no tool or no placement, the job is reset to its defaults, which drops the
                // old bindings.
                m_jobData = new ThirdPersonIKJob();
            }
        }
        
        // Without a ToolUser, both weights are 0, so the job leaves the pose unchanged.
        m_jobData.LeftWeight = m_toolUser != null ? m_toolUser.ThirdPersonRig.LeftHandIKWeight : 0f;
        m_jobData.RightWeight = m_toolUser != null ? m_toolUser.ThirdPersonRig.RightHandIKWeight : 0f;
        return m_jobData;
    }
}
