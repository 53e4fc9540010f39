/*
 * Replaces a module with its destroyed variant when a death event arrives, one frame later. The
 * variant is created disabled at the same position, rotation and parent, receives the module
 * through OnSpawn and is then enabled. The original is only deactivated if it is a default module
 * and is destroyed otherwise.
 */
using System.Collections;
using UnityEngine;

[DefaultExecutionOrder(100)]
public class GridModuleDeath : MonoBehaviour
{
    [NotNull, SerializeField]
    private GridModule m_module;
    [NotNull, SerializeField, Tooltip("Destroyed variant of module")]
    private DestroyedModule m_destroyedVariant;
    [NotNull, SerializeField]
    private GameObjectEvents m_events;

    private EventSubscriber<DeathEvent> m_death;

    public DestroyedModule DestroyedVariant { get { return m_destroyedVariant; } }

    private void Reset()
    {
        TryGetComponent(out m_module);
    }


    private void Awake()
    {
        // The subscription is set up once here, then turned on and off with the component.
        m_death.Init(m_events, OnDeath);
    }


    private void OnEnable()
    {
        m_death.Subscribe();
    }

    private void OnDisable()
    {
        m_death.Unsubscribe();
    }

    private void OnDeath(DeathEvent obj)
    {
        // If the object is deactivated before the next frame, Unity stops the coroutine and no
        // replacement happens.
        StartCoroutine(Death());
    }

    private IEnumerator Death()
    {
        yield return null; // Wait one frame

        ReplaceModule();
    }

    private void ReplaceModule()
    {
        // The variant is created disabled so OnSpawn can read the module before the variant's own
        // OnEnable runs.
        DestroyedModule destroyedVariant = m_destroyedVariant.InstantiateDisabled(transform.position, transform.rotation, transform.parent);
        destroyedVariant.OnSpawn(m_module);
        destroyedVariant.gameObject.SetActive(true);
        // Default modules are kept inactive because GridDefaultModules holds them in its fixed
        // array and can re-enable them.
        if (m_module.IsDefaultModule)
            gameObject.SetActive(false);
        else
            Destroy(gameObject);
    }

}
