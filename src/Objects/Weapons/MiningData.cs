using System;
using UnityEngine;
using UnityEngine.Networking;

/// <summary> Data of mining event - who mined which item, by how much and where </summary>
[Serializable]
public struct MiningData : INetworkSerializable {
  /// <summary> GameObject, which mined something</summary>
  public GameObject MinedBy;

  /// <summary>Definition of Item, that was mined</summary>
  public ItemDefinition Item;

  /// <summary> Amount of item, that was mined </summary>
  public int MineAmount;

  /// <summary> Position of hit in world space coordinates </summary>
  public Vector3 HitPoint;

  /// <summary> Indicates whether mined item could be fit into target storage </summary>
  public bool InventoryFull;

  /// <summary> Mine item from given deposit into larger mining operation and update stats</summary>
  public static bool ServerMine(IDeposit deposit, int miningAmount, float efficiency, Vector3 hitPosition, GameObject user, InventoryBase targetInventory, out MiningData data) {
    if (deposit != null && deposit.Yield > 0) {
      var item = deposit.Ore;
      // Need to get at least 1 to have value above 0, else nothing can be mined
      var desiredAmount = Mathf.Min(Mathf.Max(1, Mathf.RoundToInt(miningAmount * deposit.MiningSpeed)), deposit.Yield);
      var mineAmount = deposit.Mine(desiredAmount, efficiency, targetInventory);

      // Update stats
      if (mineAmount > 0) {
        RuntimeAssetCache<CommonStats>.Instance.OreMined.Increment(user, mineAmount);

        if (item != null && item.Stats.TryGet("MinedStat", out var value) && value.Storage.ObjectValue.TryCast(out PlayerStatDefinition otherStat)) {
          otherStat.Increment(user, mineAmount);
        }
      }

      data.MinedBy = user;
      data.Item = item;
      data.MineAmount = mineAmount;
      data.InventoryFull = mineAmount < desiredAmount;
      data.HitPoint = hitPosition;

      return true;
    }

    data = default;

    return false;
  }

  public void PlayClientEffect() {
    // Notify and display indicator
    if (MineAmount > 0) {
      DepositLocation.RaiseDepositMined(MinedBy, Item, MineAmount);
    }

    if (Item != null && MineAmount > 0 && !DevSettings.Instance.DisableMiningMarker) {
      ItemIndicator.Spawn(HitPoint, Item.Icon);
    }

    if (InventoryFull) {
      // Look for existing hud notification
      if (Player.Local == MinedBy) {
        HudNotifications.Add("InventoryFull");
      } else {
        // Slightly worse behaviour in this case, but needed for debugging. We don't want to play notification sounds for all players on the server
        if (RuntimeAssetCache<GameResources>.Instance.HudNotifications.TryGetValue("InventoryFull", out var message) && message.Clip != null) {
          AudioSource.PlayClipAtPoint(message.Clip, HitPoint, message.ClipVolume);
        }
      }
    }
  }

  public void Serialize(NetworkWriter writer) {
    writer.Write(MinedBy);
    writer.SerializeDefinition(Item);
    writer.WritePackedUInt32((uint)MineAmount);
    writer.Write(HitPoint);
    writer.Write(InventoryFull);
  }

  public void Deserialize(NetworkReader reader) {
    MinedBy = reader.ReadGameObject();
    Item = (ItemDefinition)reader.DeserializeDefinition();
    MineAmount = (int)reader.ReadPackedUInt32();
    HitPoint = reader.ReadVector3();
    InventoryFull = reader.ReadBoolean();
  }
}
