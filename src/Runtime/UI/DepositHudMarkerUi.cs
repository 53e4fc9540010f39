/*
 * Labels a deposit HUD marker with an ore's name and icon. The ore comes from OverrideItem, or
 * else from the IDeposit found above the source's owner. Nothing is set when no ore is found.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DepositHudMarker : HudMarkerElement
{
    public string TextFormat;
    public TextMeshProUGUI Text;
    public Image Icon;
    [Tooltip("Don't look for deposit on parent and use this ore")]
    public ItemDefinition OverrideItem;

    protected override void OnInitialize()
    {
        ItemDefinition ore = OverrideItem != null ? OverrideItem : Source.Owner.GetComponentInParent<IDeposit>()?.Ore;

        if (ore != null)
        {
            if (Text != null)
            {
                // TextFormat receives the ore name as argument {0}.
                Text.text = string.Format(TextFormat, ore.Name);
            }

            if (Icon != null)
            {
                Icon.sprite = ore.Icon;
                Icon.DisableSpriteOptimizations();
            }
        }
    }
}
