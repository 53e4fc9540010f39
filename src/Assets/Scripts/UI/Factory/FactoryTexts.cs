/*
 * A creatable asset that holds the factory UI's localizable strings with English defaults, adding
 * them to those inherited from ProducerTexts. Localize passes the base fields to the handler first
 * and then each of these by reference.
 */
using UnityEngine;

[CreateAssetMenu(menuName = "Game/Factory texts")]
public class FactoryTexts : ProducerTexts {
	
	public LocalizedString ActiveModule              = "Active module";
	public LocalizedString NoActiveModule            = "No active module available";
	
	public LocalizedString RequiredUpgrades          = "Required upgrades";
	public LocalizedString RequiredUpgradesMissing   = "Required upgrades not available";
	public LocalizedString CannotUpgradeDuringProduction = "Cannot upgrade during production";
	
	/// <summary>
	/// These values start with a space, and Missing does too; the space is part of the stored text
	/// and is localized with it.
	/// </summary>
	public LocalizedString Active                    = " (active)";
	public LocalizedString Inactive                  = " (inactive)";
	public LocalizedString Installed                 = " (installed)";
	public LocalizedString Missing                   = " missing";
	
	public LocalizedString OnlineCargoItems          = "Drillship storage items";
	public LocalizedString OnlineCargoMissing        = "Drillship storage not available";
	public LocalizedString OnlineCargoItemsMissing   = "Drillship storage items not available";
	
	/// <summary>
	/// Every field must be listed here. A field left out is never passed to the handler and keeps
	/// its default text.
	/// </summary>
	protected override void Localize(LocalizationProcessor handler) {
		base.Localize(handler);
		handler.Process(ref ActiveModule);
		handler.Process(ref NoActiveModule);
		handler.Process(ref RequiredUpgrades);
		handler.Process(ref RequiredUpgradesMissing);
		handler.Process(ref CannotUpgradeDuringProduction);
		handler.Process(ref Active);
		handler.Process(ref Inactive);
		handler.Process(ref Installed);
		handler.Process(ref Missing);
		handler.Process(ref OnlineCargoItems);
		handler.Process(ref OnlineCargoMissing);
		handler.Process(ref OnlineCargoItemsMissing);
	}
}
