using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Serialization;

/// <summary>
/// Network call that forces some <see cref="WeaponEffect"/> on player
/// </summary>
public struct WeaponEffectRpc : INetworkCall
{
	/// <summary>
	/// The effect
	/// </summary>
	public WeaponEffectDefinition Effect;
	/// <summary>
	/// Position where the projectile has hit
	/// </summary>
	public Vector3 Position;
	/// <summary>
	/// Direction of the impact
	/// </summary>
	public Vector3 Direction;
	/// <summary>
	/// Normal of the surface that was hit
	/// </summary>
	public Vector3 Normal;
	/// <summary>
	/// Index of the hit target
	/// </summary>
	public byte HitIndex;

	[RuntimeInitializeOnLoadMethod]
	private static void Init()
	{
		RpcMessage.Register<WeaponEffectRpc>((short)75);
	}

	/// <summary>
	/// Sends  <see cref="WeaponEffect"/> as an RPC to everyone who can view the object
	/// </summary>
	/// <param name="owner">The owner</param>
	/// <param name="effect">The effect</param>
	/// <param name="position">Position where the projectile has hit</param>
	/// <param name="direction">Direction of the impact</param>
	/// <param name="normal">Normal of the surface that was hit</param>
	/// <param name="hitIndex">Index of the hit target</param>
	/// <param name="playForOwner"></param>
	public static void Send(NetworkIdentity owner, WeaponEffectDefinition effect, Vector3 position, Vector3 direction, Vector3 normal, int hitIndex, bool playForOwner)
	{
		if (!NetworkServer.active || owner == null || owner.observers.Count == 0)
			return;

		var call = new WeaponEffectRpc
		{
			Effect = effect,
			Position = position,
			Direction = direction,
			Normal = normal,
			HitIndex = (byte)hitIndex,
		};

		using var writer = call.SerializeMessage((short)75, stackalloc byte[128]); 

		for (int i = 0; i < owner.observers.Count; ++i)
		{
			var conn = owner.observers[i];

			if (conn.isLocal)
				continue;

			if (!playForOwner && 
				(conn == owner.clientAuthorityOwner || conn == owner.connectionToClient)) //Do not send to owner via rpc
				continue;

			conn.SendBytes(writer.WrittenData, 1);
		}
	}

	/// <inheritdoc />
	public void OnReceive(NetworkConnection sender)
	{
		Effect.OnRpcPlayOneShot(Position, Direction, Normal, HitIndex);
	}

    /// <inheritdoc />
    public void Serialize(NetworkWriter writer)
	{
		writer.SerializeDefinition(Effect);
		writer.WriteVector3(Position);
		writer.WriteVector3(Direction);
		writer.WriteVector3(Normal);
		writer.WritePackedUInt32(HitIndex);
	}
	
	/// <inheritdoc />
	public void Deserialize(NetworkReader reader)
	{
		Effect = (WeaponEffectDefinition)reader.DeserializeDefinition();
		Position = reader.ReadVector3();
		Direction = reader.ReadVector3();
		Normal = reader.ReadVector3();
		HitIndex = (byte)reader.ReadPackedUInt32();
	}
}
