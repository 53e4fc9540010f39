/*
 * Every frame, rebuilds one child from the template for each current notification of the chosen
 * category, and sets that child's first text component to the message.
 */
using UnityEngine;
using TMPro;
using Rock.Unity;
using UnityEngine.Serialization;

public class HudNotificationDisplay : MonoBehaviour
{
[NotNull]
	[SerializeField]
	[FormerlySerializedAs("Container")]
	private GameObject m_container;

	[NotNull]
	[SerializeField]
	[FormerlySerializedAs("Template")]
	private GameObject m_template;

	[SerializeField]
	[Tooltip("Which category of notifications should be displayed")]
	private HudNotification.DisplayCategory m_category = HudNotification.DisplayCategory.Normal;

	[Button]
	private void Test()
	{
		HudNotifications.AddTestingNotification(m_category);
	}

	private void Update()
	{
		// The using block disposes the edit after the loop, even if an exception ends the loop
		// early.
		using (var edit = TemplateCollection.Restart(m_container.transform, m_template.transform, HideFlags.DontSave))
		{
			foreach (HudNotifications.Data data in HudNotifications.Notifications)
			{
				if (data.Category == m_category)
				{
					edit.AddChild().GetComponentInChildren<TextMeshProUGUI>().SetTextValue(data.Message.CreateSubformat());
				}
			}
		}
	}
}
