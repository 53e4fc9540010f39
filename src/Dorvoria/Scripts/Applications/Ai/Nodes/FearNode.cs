using System;
using UnityEngine;
using UnityEngine.Networking;

public class FearNode : AiNode
{
    /// <summary>
    /// Time length of how long the node will be in a feared state.
    /// </summary>
    [Parameter]
    public float FearLength = 10f;
    
    /// <summary>
    /// A chance of getting feared <0, 1>
    /// </summary>
    [Parameter, Tooltip("A chance of getting feared <0 - 1>")]
    public float FearChance = 0.25f;

    /// <summary>
    /// Whether this bot can be scared.
    /// </summary>
    [Parameter]
    public bool CanBeScared;
    
    /// <summary>
    /// The type of damage that will fear a bot.
    /// </summary>
    [Parameter]
    public Property FearProperty;

    /// <summary>
    /// Node that will be executed on regular basis.
    /// </summary>
    [SerializeReference]
    public AiNode Child;

    /// <summary>
    /// Node that will be executed while feared.
    /// </summary>
    [SerializeReference]
    public AiNode Scared;

    /// <summary>
    /// Game object that did deal damage.
    /// </summary>
    public AiVariable<GameObject> DamageSource;
    
    /// <summary>
    /// Event subsribers
    /// </summary>
    private EventCachedSubscriber<DamageEvent> m_damaged;
    
    /// <summary>
    /// Node is feared event.
    /// </summary>
    private AiEvent<FearEvent> m_fearEvent;
    
    /// <summary>
    /// Whether this bot is feared.
    /// </summary>
    private bool m_isScared;

    /// <summary>
    /// Time used when a bot will be feared and when should this node end.
    /// </summary>
    private float m_endTime;
    
    /// <summary>
    /// Network identity that will run rpc
    /// </summary>
    private NetworkIdentity m_networkIdentity;

    public override float TickInterval => m_isScared ? 0 : base.TickInterval;

    public override AiResult OnChildFinished(AiNode childNode, bool childResult)
    {
        if (Child == childNode)
        {
            return childResult;
        }
        
        // scared node finished, we should turn back into the regular child
        m_isScared = false;
        m_endTime = 0;

        // start child, since we're done being scared or we are done processing the scared node
        return Child;
    }

    public override AiResult OnStart()
    {
        // initialize fear event
        if (m_fearEvent.Event.Event.IsNull)
        {
            m_fearEvent.Init(this);
            m_networkIdentity = m_fearEvent.Event.GameObject.GetComponent<NetworkIdentity>();
        }

        m_isScared = false;

        if (m_damaged.Handler == null)
        {
            m_damaged.Init(OnDamage);
        }

        m_damaged.Subscribe(this);

        return Child;
    }

    public override void OnStop()
    {
        m_damaged.Unsubscribe();
    }

    public override AiResult Tick()
    {
        // This bot is wild again
        if (Time.time > m_endTime)
        {
            m_isScared = false;
            return Child;
        }

        return Scared;
    }
    
    private void OnDamage(DamageEvent eventArgs)
    {
        // Passing event's Source as output of this node.
        DamageSource.Value = eventArgs.Source;

        var weapon = eventArgs.Tool;
        if (CanBeScared
            && UnityEngine.Random.value <= FearChance
            && weapon != null
            && weapon.Item != null
            && weapon.Item.Stats.Contains(FearProperty))
        {
            var args = new FearEvent(eventArgs.Source, m_isScared);
            m_fearEvent.Raise(args);
            
            if (m_networkIdentity != null)
                FearEventRpc.SendRpc(m_networkIdentity, eventArgs.Source.GetComponent<NetworkIdentity>(), m_isScared);
            
            m_endTime = Time.time + FearLength;
            m_isScared = true;
        }
    }
}
