/*
 * Holds the animator of the box shown around an upgrading object and reports that object's
 * progress, or zero when no Upgradable is set. Pack plays the despawn trigger and destroys the box
 * after m_despawnTimer seconds.
 */
using UnityEngine;

public class UpgradeBox : MonoBehaviour
{
    [SerializeField]
    [Tooltip("How many seconds to count after the upgradable was destroyed before destroying this too.")]
    private float m_despawnTimer = 5f;
    [NotNull]
    [SerializeField]
    private Animator m_animator;
    [SerializeField]
    [Tooltip("Animation trigger activated when the box should spawn already deployed.")]
    private string m_spawnDeployedTrigger;

    [SerializeField]
    [Tooltip("Animation trigger activated when the despawn animation should be played.")]
    private string m_despawnTrigger;

    private Upgradable m_upgradable;

    public Upgradable Upgradable {
        get => m_upgradable;
        set => m_upgradable = value;
    }

    /// <summary>
    /// Unity's null check also yields 0 once the linked Upgradable has been destroyed.
    /// </summary>
    public float UpgradeProgress => m_upgradable == null ? 0 : m_upgradable.UpgradeProgress;
    
    public void SpawnDeployed()
    {
        m_animator.SetTrigger(m_spawnDeployedTrigger);
    }

    public void Pack()
    {
        m_animator.SetTrigger(m_despawnTrigger);
        this.OnUpdate(m_despawnTimer, (box) => Destroy(box.gameObject));
    }
}
