/*
 * Detail set asset that wraps a DetailDefinition, shows the first configuration problem it finds
 * as an error help box in the inspector, and copies the definition into a cached DetailPrototype
 * on request. Reset sets the definition back to DetailDefinition.Default.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Terrain/Detail set")]
public class DetailSet : TerrainObjectSet
{
    public DetailDefinition Definition;

    [HelpBox(18, MessageType = HelpBoxMessageType.Error)]
    public string ErrorMessage
    {
        get
        {
            // Checks run in order and only the first failure is reported: a missing mesh or
            // texture first, then a render mode that does not fit the chosen source. A prototype
            // mesh with GrassBillboard, for example, passes the first two checks and fails the
            // third.
            if (Definition.UsePrototypeMesh && Definition.Prototype == null)
            {
                return "Please assign 'Prototype'";
            }
            else if (!Definition.UsePrototypeMesh && Definition.PrototypeTexture == null)
            {
                return "Please assign 'Prototype Texture";
            }
            else if (Definition.UsePrototypeMesh
                    && Definition.RenderMode != DetailRenderMode.Grass
                    && Definition.RenderMode != DetailRenderMode.VertexLit)
            {
                return "Use RenderMode 'Grass' or 'VertexLit' with prototype mesh";
            }
            else if (!Definition.UsePrototypeMesh
                    && Definition.RenderMode != DetailRenderMode.Grass
                    && Definition.RenderMode != DetailRenderMode.GrassBillboard)
            {
                return "Use RenderMode 'Grass' or 'GrassBillboard' with prototype texture";
            }

            // Null when every check passes.
            return null;
        }
    }

    public DetailPrototype Prototype
    {
        get
        {
            // The same cached prototype is passed to ToPrototype and returned on every read, so
            // all callers share one object.
            Definition.ToPrototype(m_prototype);
            return m_prototype;
        }
    }

    /// <summary>
    /// Unity calls Reset in the editor to restore defaults; here it replaces the whole definition
    /// with DetailDefinition.Default.
    /// </summary>
    public void Reset()
    {
        Definition = DetailDefinition.Default;
    }

    private DetailPrototype m_prototype = new DetailPrototype();
}
