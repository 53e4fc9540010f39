/*
 * Shows a reward popup when RewardDeliveryRpc raises RewardReceived, and subscribes only while the
 * component is enabled. The handler picks the first RewardTextDefinition matching the message's
 * delivery method for the icon and subtitle, fills the item list and restarts the fade effects.
 * RewardReceivedMessage carries the delivery method, the rewarded items and an optional rewarded
 * player. Its Serialize and Deserialize must keep the same field order.
 */
using Rock.Localization;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

public class RewardDeliveryUi : MonoBehaviour, ILocalizable
{
    [NotNull] [SerializeField] private UiFadeEffect m_fader;
    [NotNull] [SerializeField] private Image m_titleIcon;
    [NotNull] [SerializeField] private TMP_Text m_titleUi;
    [NotNull] [SerializeField] private TMP_Text m_subtitleUi;
    [NotNull] [SerializeField] private List<RewardTextDefinition> m_rewardTexts = new List<RewardTextDefinition>();
    [SerializeField, LocalizedStringFormat("quests.rewards.title", "Reward delivery title")]
    private LocalizedString m_titleText;
    [SerializeField, LocalizedStringFormat("quests.rewards.unknownPlayer", "Name for an unknown player in reward delivery")]
    private LocalizedString m_unknownPlayerText;
    [SerializeField] private ItemCollection<InventoryItem> m_rewardItems;

    private void Awake()
    {
        // Resolves the localized title and unknown-player strings through the ILocalizable
        // implementation; Awake runs before OnEnable subscribes.
        LocalizationManager.Localize(this);
    }

    private void OnEnable()
    {
        RewardDeliveryRpc.RewardReceived += OnRewardReceived;
    }

    private void OnDisable()
    {
        RewardDeliveryRpc.RewardReceived -= OnRewardReceived;
    }

    private void OnRewardReceived(RewardReceivedMessage msg)
    {
        m_titleUi.SetTextValue(m_titleText.Text);

        foreach (var rewardText in m_rewardTexts)
        {
            if (rewardText.DeliveryMethod == msg.Method)
            {
                m_titleIcon.sprite = rewardText.Icon;
                // Subtitle choice: no player uses the plain subtitle, and the local player gets
                // SelfSubtitle. Another player with a Player component fills the subtitle format
                // with their name; anything else uses the unknown-player name.
                if (msg.RewardedPlayer == null)
                {
                    m_subtitleUi.SetTextValue(rewardText.Subtitle);
                }
                else if (msg.RewardedPlayer == Player.LocalIdentity)
                {
                    m_subtitleUi.SetTextValue(rewardText.SelfSubtitle);
                }
                else if (msg.RewardedPlayer != null && msg.RewardedPlayer.TryGetComponent(out Player player))
                {
                    m_subtitleUi.SetTextFormat(rewardText.Subtitle, player.Name);
                }
                else
                {
                    m_subtitleUi.SetTextFormat(rewardText.Subtitle, m_unknownPlayerText.Text);
                }

                // If no definition matches the method, the icon and subtitle keep their previous
                // values.
                break;
            }
        }

        m_rewardItems.SetData(msg.Items.GetEnumerator());

        // Item rows that have their own UiFadeEffect are restarted along with the main fader
        // below.
        foreach (var element in m_rewardItems.Storage.Elements)
        {
            if (element.TryGetComponent(out UiFadeEffect fader))
            {
                fader.Restart();
            }
        }

        m_fader.Restart();
    }

    void ILocalizable.Localize(LocalizationProcessor handler)
    {
        handler.Process(ref m_titleText);
        handler.Process(ref m_unknownPlayerText);
    }
}

public struct RewardReceivedMessage : INetworkSerializable, IClearable
{
    public ArrayList<InventoryItem> Items;
    public NetworkIdentity RewardedPlayer;
    public RewardDeliveryMethod Method;

    /// <summary>
    /// Only this constructor and Deserialize create Items; a default-constructed message has a null
    /// list, which SetData and Clear would dereference.
    /// </summary>
    public RewardReceivedMessage(int capacity)
    {
        Method = RewardDeliveryMethod.PlayerInventory;
        Items = new ArrayList<InventoryItem>(capacity);
        RewardedPlayer = null;
    }

    public void SetData<TEnumerable>(RewardDeliveryMethod method, TEnumerable items, [CanBeNull] NetworkIdentity rewardedPlayer)
        where TEnumerable : IEnumerable<InventoryItem>
    {
        Method = method;

        Items.Clear();
        using (var enumerator = items.GetEnumerator())
        {
            while (enumerator.MoveNext())
            {
                var item = enumerator.Current;
                Items.Add(item);
            }
        }

        RewardedPlayer = rewardedPlayer;
    }

    /// <summary>
    /// Method is left as it is; only the items and the player are reset.
    /// </summary>
    void IClearable.Clear()
    {
        Items.Clear();
        RewardedPlayer = null;
    }

    void INetworkSerializable.Serialize(NetworkWriter writer)
    {
        // Written as one byte, so RewardDeliveryMethod values must fit in 0–255.
        writer.WriteByte((byte)Method);

        writer.WritePackedUInt32((uint)Items.Count);
        for (int i = 0; i < Items.Count; i++)
        {
            writer.SerializeDefinition(Items[i].Item);
            writer.WritePackedUInt32((uint)Items[i].Amount);
        }

        writer.WriteNetworkIdentity(RewardedPlayer);
    }

    void INetworkSerializable.Deserialize(NetworkReader reader)
    {
        Method = (RewardDeliveryMethod)reader.ReadByte();

        uint itemCount = reader.ReadPackedUInt32();
        // Every item takes at least one byte, so the remaining data bounds the capacity.
        int remainingBytes = Mathf.Max(0, reader.Length - (int)reader.Position);
        // For example, a claimed count of 1,000,000 with 40 bytes left reserves 40 slots.
        int capacity = itemCount > (uint)remainingBytes ? remainingBytes : (int)itemCount;
        Items = new ArrayList<InventoryItem>(capacity);
        for (uint i = 0; i < itemCount; i++)
        {
            var item = new InventoryItem();
            // The amount is still read for unresolved definitions so the stream stays aligned.
            // Such items are dropped, so Items.Count can be smaller than itemCount.
            item.Item = reader.DeserializeDefinition() as ItemDefinition;
            item.Amount = (int)reader.ReadPackedUInt32();

            if (item.Item != null)
            {
                Items.Add(item);
            }
        }

        RewardedPlayer = reader.ReadNetworkIdentity();
    }
}
