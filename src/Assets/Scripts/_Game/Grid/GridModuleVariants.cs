namespace Dorvoria
{
using UnityEngine.UIElements;
using UI = global::UI;

using UnityEditor;
using UnityEngine;

[ExecuteAlways]
public class GridModuleVariants : MonoBehaviour {
    [SerializeField, NotNull]
    private GridModule m_module;

    [SerializeField, NotNull]
    private GameObject[] m_meshes = EmptyArray<GameObject>.Value;

    [Validate("Module should have at least two meshes, otherwise GridModuleVariants component is not necessary")]
    private bool HasAtLeastTwoMeshes
    {
        get { return m_meshes != null && m_meshes.Length > 1; }
    }

    private void Reset()
    {
        m_module = GetComponent<GridModule>();
    }

    private void OnEnable()
    {
        UpdateMeshes();
    }

    private void UpdateMeshes()
    {
        int lengthInVariants = m_module.OrientedSize.z;
        if (lengthInVariants != 0 && m_meshes.Length != 0)
        {
            // Make offset negative starting point, so indexing is intuitive, independent of how many cubes module has,
            // when length is 2, cubes 0 and 1 are rendered, when length is 1 only cube 0 is rendered, 
            // when negative length is then move module by exactly that amount to negative direction
            int offsetZ = m_module.Position.z;
            if (lengthInVariants < 0)
            {
                lengthInVariants = -lengthInVariants;
                offsetZ -= lengthInVariants;
            }
            int variantIndex = (offsetZ / lengthInVariants) % m_meshes.Length;
            for (int i = 0; i < m_meshes.Length; ++i)
            {
                m_meshes[i].SetActive(variantIndex == i);
            }
        }
    }

}

}
