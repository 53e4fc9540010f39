/*
 * A place that trains travel to, which moves an arriving train between two island levels. While
 * enabled it is registered as an ITrainTarget, its travel position is its flattened XZ world
 * position, and on Awake it finds its scene identifier and localizes its three display names.
 * Level changes happen only on the server.
 */
using UnityEngine;
using UnityEngine.Networking;

public class IslandLevelLink : TrackingBehaviour<IslandLevelLink>, ITrainTarget, ILocalizable
{
	[SerializeField]
	private LocalizedString m_name = LocalizedString.Null;

	[SerializeField]
	private LocalizedString m_topName = LocalizedString.Null;

	[SerializeField]
	private LocalizedString m_bottomName = LocalizedString.Null;

	[NotNull]
	[SerializeField]
	private Sprite m_icon;

	[SerializeField]
	private int m_topLevel;

	[SerializeField]
	private int m_bottomLevel = 1;

	private SceneObjectIdentifier m_id;

	public int TopLevel
	{
		get
		{
			return m_topLevel;
		}
		set
		{
			m_topLevel = value;
		}
	}

	public int BottomLevel
	{
		get
		{
			return m_bottomLevel;
		}
		set
		{
			m_bottomLevel = value;
		}
	}

	public Sprite Icon
	{
		get
		{
			return m_icon;
		}
		set
		{
			m_icon = value;
		}
	}

	GameObject ITrainTarget.Owner => base.gameObject;

	/// <summary>
	/// Falls back to the default GUID when Awake found no SceneObjectIdentifier on the same object.
	/// </summary>
	GUID ITrainTarget.SceneId => m_id != null ? m_id.Id : default(GUID);

	public Vector2 TravelPosition => base.transform.position.GetXZ();

	public string Name => (string)m_name;

	public string TopName => (string)m_topName;

	public string BottomName => (string)m_bottomName;

	public LocalizedString NameLocalization
	{
		get
		{
			return m_name;
		}
		set
		{
			m_name = value;
		}
	}

	private void Awake()
	{
		base.TryGetComponent<SceneObjectIdentifier>(out m_id);
		LocalizationManager.Localize(this);
	}

	protected override void OnEnable()
	{
		base.OnEnable();
		TrackingHandler<ITrainTarget>.AddInstance(this);
	}

	protected override void OnDisable()
	{
		TrackingHandler<ITrainTarget>.RemoveInstance(this);
		base.OnDisable();
	}

	void ITrainTarget.HandleTargetReached(Train train)
	{
		if (!NetworkServer.active)
		{
			return;
		}
		// Example: top 0, bottom 1; a train on level 0 leaves on 1, a train on 1 leaves on 0, and
		// a train on any other level is left unchanged.
		if (train.TravelLevel == m_topLevel)
		{
			train.TravelLevel = m_bottomLevel;
		}
		else if (train.TravelLevel == m_bottomLevel)
		{
			train.TravelLevel = m_topLevel;
		}
	}

	void ILocalizable.Localize(LocalizationProcessor handler)
	{
		handler.Process(ref m_name);
		handler.Process(ref m_topName);
		handler.Process(ref m_bottomName);
	}
}
