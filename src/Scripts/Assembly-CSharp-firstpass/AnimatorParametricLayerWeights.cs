/*
 * While this state is active, each listed layer's weight follows a float animator parameter. Every
 * OnStateMove copies each parameter's value into its layer weight. Parameter names are hashed and
 * layer names resolved to indices on state entry.
 */
using System;
using UnityEngine;
using UnityEngine.Animations;

[SharedBetweenAnimators]
public class AnimatorParametricLayerWeights : StateMachineBehaviour
{
    [SerializeField, ReorderableList(Draggable = true, AllowSelection = true, SingleLine = true)] private Element[] m_layers = EmptyArray<Element>.Value;

    [Validate]
    private string[] Validate()
    {
        // No validation messages are reported.
        return EmptyArray<string>.Value;
    }

    public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
    {
        // Resolution runs only while the first element's hash is still 0. Because one instance is
        // shared between animators, later animators reuse the indices resolved on the first one,
        // so controllers sharing this behaviour need matching layer order.
        if (m_layers.Length > 0 && m_layers[0].ParameterHash == 0)
        {
            for (int i = 0; i < m_layers.Length; ++i)
            {
                m_layers[i].ParameterHash = Animator.StringToHash(m_layers[i].Parameter);
                // GetLayerIndex returns -1 when no layer has that name.
                m_layers[i].LayerIndex = animator.GetLayerIndex(m_layers[i].Layer);
            }
        }
    }

    public override void OnStateMove(Animator animator, AnimatorStateInfo stateInfo, int layerIndex, AnimatorControllerPlayable controller)
    {
        for (int i = 0; i < m_layers.Length; ++i)
        {
            // The weight is copied each call without clamping, so the parameter value is used as
            // given.
            animator.SetLayerWeight(m_layers[i].LayerIndex, animator.GetFloat(m_layers[i].ParameterHash));
        }
    }

    [Serializable]
    public struct Element
    {
        [AnimatorParameter(AnimatorControllerParameterType.Float)]
        public string Parameter;

        [AnimatorLayer]
        public string Layer;

        /// <summary>
        /// The hash and index are runtime-only and rebuilt on entry, as they are not saved with the
        /// asset.
        /// </summary>
        [NonSerialized]
        public int ParameterHash;

        [NonSerialized]
        public int LayerIndex;
    }
}
