/*
 * Each frame, this component reads a configured list of boolean animator parameters and picks the
 * first configured state whose parameter pattern matches them. It then applies that state's layer
 * weights and turns on that state's object. Awake calls LoadData once to hash the parameter names
 * and look up layer indices, so Apply only works after Awake has run. Apply fills a reused bool
 * buffer, and FindState tests each state's pattern with MatchesParameters, where Ignore slots act
 * as wildcards. When no state matches, the weights and objects stay as they were.
 */
using System;
using Rock.Attributes;
using UnityEngine;
using UnityEngine.Animations.Rigging;

/// <summary>
/// Sets animator's layer weights based on animator's parameters
/// </summary>
public class WeaponAnimationState : MonoBehaviour
{
    public const string ParametersPropertyName = nameof(m_parameters);
    public const string LayersPropertyName = nameof(m_layers);
    public const string StatesPropertyName = nameof(m_states);

    /// <summary>
    /// Ignore makes a slot match either bool; False and True are 0 and 1, which MatchesParameters
    /// compares against the bool converted to 0 or 1.
    /// </summary>
    public enum ParameterValue
    {
        Ignore = -1,

        False = 0,

        True = 1,
    }

    [Serializable]
    public struct State
    {
        [Tooltip("Editor name of the state")]
        public string Name;

        [Tooltip("Parameter values, same size as Parameters")]
        public ParameterValue[] Parameters;

        [Tooltip("Object enabled with state")]
        public GameObject StateObject;

        /// <summary>
        /// The weights line up with m_layers by position, because Apply reads weights[i] for each
        /// resolved layer index i.
        /// </summary>
        [Tooltip("Layer weights, same size as Layers")]
        [Range(0, 1)]
        public float[] Weights;
    }

    [NotNull, SerializeField]
    private Animator m_animator;

    [NotNull, SerializeField, ReorderableList(SingleLine = true)]
    private string[] m_parameters = EmptyArray<string>.Value;

    [NotNull, SerializeField, ReorderableList(SingleLine = true)]
    private string[] m_layers = EmptyArray<string>.Value;

    [SerializeField]
    private State[] m_states = EmptyArray<State>.Value;
    
    private int[] m_parameterHashes;
    private int[] m_layerIndices;
    /// <summary>
    /// This buffer is sized once to the parameter count and reused on every Apply, so reading
    /// parameters each frame allocates nothing.
    /// </summary>
    private bool[] m_tmpValues;

    #region Unity lifecycle

    private void Awake()
    {
        LoadData();
    }

    private void Update()
    {
        Apply();
    }

    #endregion

    // Can be called externally to update layer weights before using
    public void Apply()
    {
        // Values are read in m_parameters order, so slot i of the buffer lines up with slot i of
        // every state's Parameters array.
        for(int i = 0; i < m_parameterHashes.Length; ++i)
            m_tmpValues[i] = m_animator.GetBool(m_parameterHashes[i]);

        // Only the first matching state is used, so the order of m_states sets priority between
        // overlapping patterns.
        if (FindState(m_tmpValues, out var index))
        {
            var state = m_states[index];
            var weights = state.Weights;

            for(int i = 0; i < m_layerIndices.Length; ++i)
                m_animator.SetLayerWeight(m_layerIndices[i], weights[i]);

            // Every other state's object is turned off first, skipping any that is the same object
            // as the chosen state's. Only then is the chosen object turned on.
            foreach(var stateObject in m_states)
            {
                if (stateObject.StateObject != null && stateObject.StateObject != state.StateObject)
                    stateObject.StateObject.SetActive(false);
            }

            if (state.StateObject != null)
                state.StateObject.SetActive(true);
        }
    }

    private void LoadData()
    {
        m_parameterHashes = new int[m_parameters.Length];
        m_tmpValues = new bool[m_parameters.Length];
        for (int i = 0; i < m_parameters.Length; ++i)
            m_parameterHashes[i] = Animator.StringToHash(m_parameters[i]);

        m_layerIndices = new int[m_layers.Length];
        for (int i = 0; i < m_layers.Length; ++i)
            m_layerIndices[i] = m_animator.GetLayerIndex(m_layers[i]);
    }

    private bool FindState(bool[] parameterValues, out int stateIndex)
    {
        for(int j = 0; j < m_states.Length; j++)
        {
            if (MatchesParameters(m_states[j].Parameters, parameterValues))
            {
                stateIndex = j;
                return true;
            }
        }

        stateIndex = -1;
        return false;
    }

    // Returns whether two arrays have same values with accounting for ignored slots
    private bool MatchesParameters(ParameterValue[] values1, bool[] values2)
    {
        // The loop runs over the pattern's length, so an empty pattern matches any input. Example:
        // pattern [True, Ignore] against [true, false] checks slot 0 (1 equals 1), skips slot 1,
        // and matches.
        for (int j = 0; j < values1.Length; j++)
        {
            var paramValue = values1[j];
            if (paramValue != ParameterValue.Ignore)
            {
                if ((int)paramValue != (values2[j] ? 1 : 0))
                    return false;
            }
        }

        return true;
    }
}
