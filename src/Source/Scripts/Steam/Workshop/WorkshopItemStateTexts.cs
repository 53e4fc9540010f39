/*
 * Localized text table keyed by the Steamworks EItemState enum, with all behavior inherited.
 */
using Steamworks;
using UnityEngine;

public class WorkshopItemStateTexts : LocalizedEnumTexts<EItemState>
{
}
