/*
 * Update reads input only while the tool is locally active, and Fire is checked before AltFire, so
 * a frame that triggers both takes only the Fire branch.
 */
using UnityEngine;

public class BotTool : Tool
{
    private void Update()
    {
        if(!IsLocallyActive)
            return;

        UpdateLocal();
    }


    private void UpdateLocal()
    {
        if (Input.Fire.triggered)
        {
            return;
        }
        else if (Input.AltFire.triggered)
        {
        }
    }

    private void CmdSpawnBot()
    {
    }

    private void CmdCommandBot()
    {
    }
}
