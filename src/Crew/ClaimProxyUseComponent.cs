using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

/// <summary>
/// A <see cref="ProxyUseComponent"/> that asks drillship captains to confirm a claim
/// </summary>
public class ClaimProxyUseComponent : ProxyUseComponent, IUseComponent
{
    [SerializeField]
    [NotNull]
    private PopupWindow m_confirmDialogPrefab;

    /// <inheritdoc/>
    public new void Use(GameObject user)
    {
        // Check if needs confirmation
        if (NetworkServer.active && Player.Local.AsCrew().PrimaryDrillship && GetState(user) == UseState.Usable)
        {
            m_confirmDialogPrefab.Show(
                confirmAction: () =>
                {
                    if (user != null)
                    {
                        Confirm(user);
                    }
                });
        }
        else
        {
            base.Use(user);
        }
    }

    private void Confirm(GameObject user)
    {
        base.Use(user);
    }
}
