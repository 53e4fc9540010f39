using UnityEngine;
using UnityEngine.Networking;

/// <summary> RPC, used by BasicWeaponEffects, sent to an observers of hit object </summary>
public class BasicWeaponEffectRpc : RpcMessage<BasicWeaponEffectRpc> {
  public BasicWeaponEffect Effect;

  public Vector3 Position;

  public Vector3 Direction;

  public Vector3 Normal;

  public byte HitIndex;

  /// <summary> Override message type </summary>
  public override short MsgType => 75;

  /// <summary> Register message type </summary>
  [RuntimeInitializeOnLoadMethod]
  private static void Init() {
    RpcMessage<BasicWeaponEffectRpc>.Register(75);
  }

  /// <summary> Send data to all observers of provided owner, including owner himself </summary>
  public static void Send(NetworkIdentity owner, BasicWeaponEffect effect, Vector3 position, Vector3 direction, Vector3 normal, int hitIndex, bool playForOwner) {
    if (NetworkServer.active && owner != null && owner.observers.Count > 0) {
      Instance.Effect = effect;
      Instance.Position = position;
      Instance.Direction = direction;
      Instance.Normal = normal;
      Instance.HitIndex = (byte)hitIndex;

      var writer = Instance.PrepareWriter();

      for (var i = 0; i < owner.observers.Count; i++) {
        var connection = owner.observers[i];

        if (!connection.isLocal && (playForOwner || (connection != owner.clientAuthorityOwner && connection != owner.connectionToClient))) {
          connection.SendWriter(writer, Channels.DefaultUnreliable);
        }
      }
    }
  }

  /// <summary> Invoke by UNet when data is received </summary>
  public override void OnReceive() {
    Instance.Effect.OnRpcPlay(Instance.Position, Instance.Direction, Instance.Normal, Instance.HitIndex);
  }

  /// <summary> Serialize data for writing ( Used when server sends this message ) </summary>
  public override void Serialize(NetworkWriter writer) {
    writer.SerializeDefinition(Effect);
    writer.Write(Position);
    writer.Write(Direction);
    writer.Write(Normal);
    writer.WritePackedUInt32(HitIndex);
  }

  /// <summary> Deserialize data ( Used when client receives this message ) </summary>
  public override void Deserialize(NetworkReader reader) {
    Effect = (BasicWeaponEffect)reader.DeserializeDefinition();
    Position = reader.ReadVector3();
    Direction = reader.ReadVector3();
    Normal = reader.ReadVector3();
    HitIndex = (byte)reader.ReadPackedUInt32();
  }
}
