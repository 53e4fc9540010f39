/// <summary>Replaces an <see cref="Upgradable"/> object by its upgrade; registered in <see cref="UpgraderRegistry"/>.</summary>
public interface IUpgrader
{
    /// <summary>Upgrades the object when this upgrader handles it; false leaves it to the next upgrader.</summary>
    bool TryUpgrade(Upgradable upgradable);
}
