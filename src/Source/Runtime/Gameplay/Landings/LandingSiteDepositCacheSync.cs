/*
 * Tracks every enabled instance and sends landing-site yield caches to one client in a single RPC,
 * skipping caches whose version that client already received. Per-client state is kept on the
 * server by connection id. The message holds a count, then each site's scene id followed by its
 * yields as packed integers. Clients look up the site by scene id and write the values directly
 * into that cache's Yields span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

/// <summary>
/// Sync <see cref="LandingSiteDepositCache"/> with clients.
/// </summary>
public class LandingSiteDepositCacheSync : MonoBehaviour
{
	[SerializeField, NotNull]
	private LandingSiteDepositCache m_cache;

    // server only variables
	private ArrayStore<ClientInfo> m_perClient = new ArrayStore<ClientInfo>(4);

	public LandingSiteDepositCache Cache => m_cache;
	public static OrderedHashSet<LandingSiteDepositCacheSync>.Reader Instances => TrackingHandler<LandingSiteDepositCacheSync>.Instances;

	private void Reset()
	{
		TryGetComponent(out m_cache);
	}

	private void OnEnable()
	{
		TrackingHandler<LandingSiteDepositCacheSync>.AddInstance(this);
	}

	private void OnDisable()
	{
		TrackingHandler<LandingSiteDepositCacheSync>.RemoveInstance(this);
	}

	/// <summary>
	/// Modifies the caller's list: entries that are already current for this client are removed, so
	/// afterwards it holds only what was sent.
	/// </summary>
	public static void SendUpdate(List<LandingSiteDepositCacheSync> caches, NetworkConnection client)
	{
		// filter out same changes that were send to this client earlier
		for (int i = caches.Count - 1; i >= 0; i--)
		{
			LandingSiteDepositCacheSync cache = caches[i];
			int version = cache.m_cache.Version;

			ref ClientInfo info = ref cache.m_perClient.GetOrAdd(client.connectionId);

			// note: use reference comparisons, so we avoid calling slow GetHashCode implementation
			if (!ReferenceEquals(info.Connection, client) || info.Version != version)
			{
				info.Connection = client;
				info.Version = version;
			}
			else
			{
			    // data haven't changed, remove and continue
				caches.RemoveAtFast(i);
			}
		}

		// in theory this can send zero data to the client, add an extra condition to skip it  
		if (caches.Count > 0)
		{
			m_rpcUpdateCache.CallRpc(new Message()
			{
				Data = caches,
			}, client);
		}
	}

	private static readonly StaticRpcCall<Message> m_rpcUpdateCache = new StaticRpcCall<Message>((Message data) =>
	{
	});

	private struct ClientInfo
	{
		public int Version;
		public NetworkConnection Connection;
	}

	private struct Message : INetworkSerializable
	{
		public ListReader<LandingSiteDepositCacheSync> Data;

		public void Serialize(NetworkWriter writer)
		{
			SerializeCache(writer, Data);
		}

		public void Deserialize(NetworkReader reader)
		{
			DeserializeCache(reader);
		}
	}

	private static void SerializeCache(NetworkWriter writer, ListReader<LandingSiteDepositCacheSync> sites)
	{
		writer.WritePackedUInt32((uint)sites.Count);
		foreach (LandingSiteDepositCacheSync sync in sites)
		{
			writer.WriteGuid(sync.m_cache.Site.SceneId);
			Span<int> yields = sync.m_cache.Yields;
			for (int i = 0; i < yields.Length; i++)
			{
				int value = yields[i];
				// No per-site yield count is written, so the reader relies on its own cache having
				// the same number of ore groups.
				writer.WritePackedUInt32((uint)value);
			}
		}
	}

	private static void DeserializeCache(NetworkReader reader)
	{
		int count = (int)reader.ReadPackedUInt32();
		for (int i = 0; i < count; i++)
		{
			GUID sceneId = reader.ReadGuid();
            if (!SceneObjectRuntimeIds.Lookup.TryGetValue(sceneId, out SceneObjectIdentifier siteId) || !siteId.TryGetComponent(out LandingSiteDepositCache cache))
            {
                Debug.LogError($"Cannot deserialize cache, unknown sceneId {sceneId} or missing LandingSiteDepositCache component");
                // Reading stops here because an unknown site's yield values cannot be skipped
                // without knowing how many follow.
                return;
            }

            for (int j = 0; j < cache.Yields.Length; j++)
            {
				cache.Yields[j] = (int)reader.ReadPackedUInt32();
			}
		}
	}
}
