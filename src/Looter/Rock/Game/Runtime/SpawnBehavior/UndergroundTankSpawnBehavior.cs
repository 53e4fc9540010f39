/*
 * Plays spawn and despawn animations with pooled effects on an agent, and keeps a despawn that is
 * still running across saves. Despawn stores the request time and the clip length, plays the clip
 * and its effect, and passes OnDespawnFinished to OnUpdate together with the clip length.
 * OnDespawnFinished deactivates the agent and destroys it if that was requested. A save happens
 * only while a despawn is pending. Load restores the request time and flag and re-reads the clip
 * length, which PostLoad then needs to pass on the remaining time.
 */
using JetBrains.Annotations;
using UnityEngine;

/// <summary> Spawn behavior manages <see cref="SimpleAnimation"/> clip playback. </summary>
public class UndergroundTankSpawnBehavior : MonoBehaviour, IPersistentBehaviour<UndergroundTankSpawnBehavior.Data>,
    IPersistentBehaviourPostLoad, IPersistentSaveCondition {
  #region Serialized
  [SerializeField, NotNull] Agent m_agent;
  [SerializeField, NotNull] SimpleAnimation m_spawn;
  [SerializeField, NotNull] SimpleAnimation m_despawn;
  [SerializeField, NotNull] PooledEffect m_spawnBehaviorEffect;
  [SerializeField, NotNull] Transform m_spawnEffectTransform;
  [SerializeField, NotNull] PooledEffect m_despawnBehaviorEffect;
  [SerializeField, NotNull] Transform m_despawnEffectTransform;
  #endregion

  /// <summary>
  /// MinValue marks that no despawn is pending; ShouldSave and PostLoad both test against it.
  /// </summary>
  GameTime m_despawnRequestTime = GameTime.MinValue;
  private float m_despawnTime;
  private bool m_destroy;

  /// <summary>
  /// For example, a 2 s clip requested 0.5 s ago gives 0.25, so PostLoad passes 2 × 0.75 = 1.5 s.
  /// </summary>
  private float DespawnProgress => (GameTime.Now.Value - m_despawnRequestTime.Value) / m_despawnTime;

  private void OnDespawnFinished() {
    m_agent.gameObject.SetActive(false);
    // Clearing the marker stops later saves from storing this finished despawn.
    m_despawnRequestTime = GameTime.MinValue;
    if (m_destroy)
      Destroy(m_agent.gameObject);
  }

  public void Spawn() {
    m_agent.gameObject.SetActive(true);
    m_spawnBehaviorEffect.Instantiate(m_spawnEffectTransform.position, m_spawnEffectTransform.rotation);
    m_spawn.Play();
  }

  public void Despawn(bool destroy) {
    m_destroy = destroy;
    m_despawnRequestTime = GameTime.Now;
    m_despawnTime = m_despawn.ClipLength;
    m_despawn.Play();
    m_despawnBehaviorEffect.Instantiate(m_despawnEffectTransform.position, m_despawnEffectTransform.rotation);
    this.OnUpdate(m_despawnTime, s => s.OnDespawnFinished());
  }

  [Button(ButtonFlags.PlaymodeOnly, nameof(Despawn))]
  protected void Editor_Despawn() {
    Despawn(true);
  }

  bool IPersistentSaveCondition.ShouldSave() {
    return m_despawnRequestTime.Value > GameTime.MinValue.Value;
  }

  void IPersistentBehaviour<Data>.Load(Data data) {
    m_despawnRequestTime = data.DespawnRequestTime;
    m_destroy = data.Destroy;
    // The clip length is not saved, so it is read again here for PostLoad's remaining-time
    // calculation.
    m_despawnTime = m_despawn.ClipLength;
  }

  void IPersistentBehaviourBase<Data>.Save(Data data) {
    data.DespawnRequestTime = m_despawnRequestTime;
    data.Destroy = m_destroy;
  }

  void IPersistentBehaviourPostLoad.PostLoad() {
    if (m_despawnRequestTime.Value > GameTime.MinValue.Value) {
      // Run despawn and destroy routine
      this.OnUpdate(m_despawnTime * (1f - DespawnProgress), s => s.OnDespawnFinished());
    }
  }

  public class Data : DataComponent {
    public GameTime DespawnRequestTime;
    public bool Destroy;
  }
}
