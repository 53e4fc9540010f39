/*
 * Sends reward-received notices from the server and raises RewardReceived when a notice arrives.
 * One static message is reused for every send.
 */
using System;
using UnityEngine.Networking;

public static class RewardDeliveryRpc
{
	private static StaticRpcCall<RewardReceivedMessage> m_rpcRewardReceived = new StaticRpcCall<RewardReceivedMessage>(OnRpcRewardReceived);

	private static RewardReceivedMessage m_tmpMessage = new RewardReceivedMessage(8);

	public static event Action<RewardReceivedMessage> RewardReceived;

	public static void SendRpc(RewardDeliveryMethod method, InventoryReader items, NetworkIdentity rewardedPlayer = null, NetworkConnection target = null)
	{
		if (!NetworkServer.active)
		{
			return;
		}
		// The shared message is filled inside this using scope rather than allocated per call.
		using (ClearableExtensions.Temporary(ref m_tmpMessage))
		{
			m_tmpMessage.SetData(method, items, rewardedPlayer);
			// With no connection given, the call goes out with a null identity instead of a
			// connection.
			if (target != null)
			{
				m_rpcRewardReceived.CallRpc(m_tmpMessage, target);
			}
			else
			{
				m_rpcRewardReceived.CallRpc(m_tmpMessage, (NetworkIdentity)null);
			}
		}
	}

	public static void SendRpc(RewardDeliveryMethod method, InventoryReader items, NetworkIdentity rewardedPlayer, NetworkIdentity rpcTargetPlayer)
	{
		// The Unity object comparison also treats destroyed identities as null, which takes the
		// no-connection path.
		if ((UnityEngine.Object)rpcTargetPlayer == (UnityEngine.Object)null)
		{
			SendRpc(method, items, rewardedPlayer, (NetworkConnection)null);
		}
		else if (rpcTargetPlayer.connectionToClient != null)
		{
			SendRpc(method, items, rewardedPlayer, rpcTargetPlayer.connectionToClient);
		}
	}

	private static void OnRpcRewardReceived(RewardReceivedMessage data)
	{
		RewardDeliveryRpc.RewardReceived?.Invoke(data);
	}
}
