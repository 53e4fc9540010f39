/*
 * Keeps a networked, saveable trail whose playable animation follows its age, Time.time minus a
 * spawn time. Setting the age rebases the spawn time and seeks the container. The server spawns
 * the object, clients receive the age, and saves store the age and parent.
 */
using UnityEngine;
using UnityEngine.Networking;
using Rock;

public class TrainTrail : NetworkBehaviour, IPersistentBehaviourLateLoad<DataTrainTrail>, IPersistentSaveCondition
{
	[NotNull]
	[SerializeField] private PlayableContainer m_container;

	/// <summary>
	/// Captured in Awake; the trail is not saved while this is null.
	/// </summary>
	private GameObject m_parent;
	private float m_spawnTime;

	public static OrderedHashSet<TrainTrail>.Reader Instances => TrackingHandler<TrainTrail>.Instances;

	public float   SpawnTime    => m_spawnTime;

	public double AnimationTime
	{
		get => Time.time - m_spawnTime;

		set
		{
			// Example: at Time.time 100, setting 5 gives a spawn time of 95 and seeks the
			// container to 5.
			m_spawnTime         = Time.time - (float)value;
			m_container.Time    = value;
		}
	}

	private void Awake()
	{
		m_spawnTime = Time.time;
		m_parent = base.transform.parent.GetGameObject();
	}

	private void OnEnable()
	{
		TrackingHandler<TrainTrail>.AddInstance( this );
	}

	private void OnDisable()
	{
		TrackingHandler<TrainTrail>.RemoveInstance( this );
	}

	private void Start()
	{
		if ( NetworkServer.active )
		{
			NetworkServer.Spawn( base.gameObject );
		}
	}

	public override bool OnSerialize( NetworkWriter writer, bool initialState )
	{
		// Sent as a half-precision float, so clients get a rounded age.
		writer.WriteHalf( (float)AnimationTime );
		return true;
	}

	public override void OnDeserialize( NetworkReader reader, bool initialState )
	{
		AnimationTime = reader.ReadHalf();
	}

	bool IPersistentSaveCondition.ShouldSave()
	{
		return m_parent != null;
	}

	void IPersistentBehaviourBase<DataTrainTrail>.Save( DataTrainTrail data )
	{
		data.Parent = PersistentContext.Current.SaveReference( m_parent );
		// Stores the age rather than the spawn time, because Time.time counts from the start of
		// each run.
		data.Age = Time.time - m_spawnTime;
	}

	void IPersistentBehaviourLateLoad<DataTrainTrail>.LateLoad( DataTrainTrail data )
	{
		m_parent = PersistentContext.Current.LoadReference( data.Parent, true );

		if (m_parent != null)
		{
			transform.SetParent( m_parent.transform );
		}
		
		// Rebases the loaded age onto the current clock before the container is seeked and played.
		m_spawnTime = Time.time - data.Age;
		AnimationTime = data.Age;

		m_container.Play();
	}
}
