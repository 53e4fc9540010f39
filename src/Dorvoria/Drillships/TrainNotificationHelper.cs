using UnityEngine;
using UnityEngine.Networking;

public static class TrainNotificationHelper
{
	public enum Response : byte
	{
		CommingToPlayer,
		LandingSiteOccupied,
		SendUnderground,
		SiteUnreachable,
		Surfacing,
		CannotSurfaceAutomatically,
		AlreadyNearby,
		Destroyed
	}
	public static string GetNotificationId(Response response)
	{
		switch(response)
		{
		case Response.CommingToPlayer:
			return "DrillshipComing";
		case Response.LandingSiteOccupied:
			return "DrillshipCannotCome";
		case Response.SendUnderground:
			return "DrillshipSentUnderground";
		case Response.SiteUnreachable:
			return "DrillshipUnreachable";
		case Response.Surfacing:
			return "DrillshipComingSurface";
		case Response.CannotSurfaceAutomatically:
			return "DrillshipCannotSurface";
		case Response.AlreadyNearby:
			return "DrillshipAlreadyNearby";
		case Response.Destroyed:
			return "DrillBroken";
		}
		return null;
	}
	public static bool TryGetNotification(Response response, out HudNotification notification)
	{
		string id = GetNotificationId(response);
		notification = null;
		if(id != null)
		{
			return RuntimeAssetCache<GameResources>.Instance.HudNotifications.TryGetValue(id, out notification);
		}
		return false;
	}
	public static void AddNotification(Response response, GUID landingSite)
	{
		if(TryGetNotification(response, out HudNotification notification))
		{
			string trainLandingSite = SceneObjectRuntimeIds.Get(landingSite).TryGetComponentSafe(out LandingSite site) ? site.Name : string.Empty;
			HudNotifications.Add(notification, trainLandingSite);
		}
	}
	public static void AddSystemChatMessage(bool surface, GUID landingSite, GameObject author, string deviceName)
	{
		string name = SceneObjectRuntimeIds.Get(landingSite).TryGetComponentSafe(out LandingSite site) ? site.Name : string.Empty;
		AddSystemChatMessage(surface, name, author, deviceName);
	}
	public static void AddSystemChatMessage(bool surface, string landingSite, GameObject author, string deviceName)
	{
		string id = (surface ? "DrillshipSurfacingChat" : "DrillshipSentUndergroundChat");
		if(NetworkManager.IsMultiplayer && RuntimeAssetCache<GameResources>.Instance.HudNotifications.TryGetValue(id, out HudNotification notification) && author.TryGetComponentSafe(out Player player))
		{
			ChatSync.SystemMessage(string.Format((string)notification.Text, landingSite ?? string.Empty, player.Name, deviceName));
		}
	}
}
