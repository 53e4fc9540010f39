/*
 * Maps each animator parameter hash to a bitmask of the animators, by index and up to 32, that
 * declare it. Parameter sets are cached per runtime controller instance ID in a static dictionary
 * shared by every instance. A controller with a base controller reuses a set already cached for
 * that base. Update refreshes the set of each active animator and rebuilds the hash-to-mask map
 * only when some animator's set reference changed. GetMask then answers lookups from that map.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public struct AnimatorParameterInfo
{
    /// <summary>
    /// The static cache is never cleared here, and one set object is shared by every animator whose
    /// controller maps to the same ID.
    /// </summary>
    private static Dictionary<int, HashSet<int>> m_globalCache = new Dictionary<int, HashSet<int>>(8);

    /// <summary>
    /// The field is readonly, but struct copies still share the same dictionary.
    /// </summary>
    private readonly Dictionary<int, int> m_parameters;
    private HashSet<int>[] m_perAnimatorParameters;

    public AnimatorParameterInfo(int defaultAnimatorCapacity, int defaultParameterCapacity)
    {
        m_parameters = new Dictionary<int, int>(defaultParameterCapacity);
        m_perAnimatorParameters = new HashSet<int>[defaultAnimatorCapacity];
    }

    public void Update(ArrayReader<Animator> animators, int animatorCount)
    {
        // Masks are 32-bit ints, one bit per animator, which limits the count to 32.
        if (animatorCount > 32)
        {
            throw new ArgumentException("Too many animators, max 32 is supported", nameof(animators));
        }

        ArrayHelper.EnsureCapacity(ref m_perAnimatorParameters, animatorCount);
        bool hasChanges = false;

        for (int i = 0; i < animatorCount; ++i)
        {
            Animator animator = animators[i];
            // Inactive animators keep the set from when they were last active, or null, and still
            // count in the rebuild.
            if (animator.isActiveAndEnabled)
            {
                HashSet<int> parameters = GetParameters(animator);

                ref HashSet<int> currentParameters = ref m_perAnimatorParameters[i];
                // This is a reference comparison; because the cache returns the same set object
                // for the same controller, an unchanged controller causes no rebuild.
                if (currentParameters != parameters)
                {
                    currentParameters = parameters;
                    hasChanges = true;
                }
            }
        }

        if (hasChanges)
        {
            // The map is rebuilt from scratch over the first animatorCount slots; slots beyond
            // that count are left out.
            m_parameters.Clear();
            for (int i = 0; i < animatorCount; ++i)
            {
                HashSet<int> parameters = m_perAnimatorParameters[i];
                if (parameters != null)
                {
                    int mask = 1 << i;

                    foreach (int point in parameters)
                    {
                        // For example, if animators 0 and 2 both declare a hash, its mask becomes
                        // 1 | 4 = 5.
                        m_parameters[point] = m_parameters.GetValueOrDefault(point) | mask;
                    }
                }
            }
        }
    }

    public int GetMask(int parameterHash)
    {
        return m_parameters.TryGetValue(parameterHash, out int mask) ? mask : 0;
    }

    private static HashSet<int> GetParameters(Animator animator)
    {
        var runtimeController = animator.runtimeAnimatorController;
        // An animator without a controller declares nothing, so it contributes no bits.
        if (runtimeController == null)
        {
            return null;
        }

        int controllerId = runtimeController.GetInstanceID();
        if (!m_globalCache.TryGetValue(controllerId, out HashSet<int> parameters))
        {
            var baseController = AnimatorExtensions.GetBaseController(runtimeController);
            if (baseController == null)
            {
                parameters = null;
            }
            else if (m_globalCache.TryGetValue(baseController.GetInstanceID(), out HashSet<int> baseParameters))
            {
                // The base controller's cached set is reused, so the runtime controller gets the
                // same set object.
                parameters = baseParameters;
            }
            else
            {
                // When neither ID is cached, the set is built from the animator's own parameters.
                AnimatorControllerParameter[] parameterInfos = animator.parameters;
                if (parameterInfos.Length > 0)
                {
                    parameters = new HashSet<int>(parameterInfos.Length);

                    foreach (AnimatorControllerParameter parameterInfo in parameterInfos)
                    {
                        parameters.Add(parameterInfo.nameHash);
                    }
                }
                else
                {
                    // A controller with no parameters is cached as null, so it is not read again
                    // and contributes no bits.
                    parameters = null;
                }

                m_globalCache[baseController.GetInstanceID()] = parameters;
            }

            // The result is cached under the runtime controller's ID as well; when no base
            // controller exists, that entry is null.
            m_globalCache[controllerId] = parameters;
        }

        return parameters;
    }
}
