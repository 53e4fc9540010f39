/*
 * Draws a box beside each landing site that has a LandingSiteDeposits component and that
 * CanDrawGui accepts for the main camera. Each box lists one row per ore: its icon, a mean yield,
 * and a constant±random range from LandingSiteDeposits.CalculateYield.
 */
using System.Linq;
using UnityEngine;

public class LandingSiteDepositDebug
    : MonoBehaviour
{
    public Vector3 DrawOffset { get => m_drawOffset; set => m_drawOffset = value; }
    public float DrawDistance { get => m_drawDistance; set => m_drawDistance = value; }

    private Vector3 m_drawOffset = Vector3.zero;
    private float m_drawDistance = 300f;

    private void OnGUI()
    {
        foreach (var site in LandingSite.Instances)
        {
            if (site.TryGetComponentSafe<LandingSiteDeposits>(out var deposits)
                && Camera.main.CanDrawGui(site.transform, DrawOffset, DrawDistance, out var screenPos))
            {
                // Flips the screen y into GUI space and shifts it up by half the screen height.
                // The screen-sized area's flexible spaces then center the box on that point. With
                // height 1080 and y 700, the area starts at -160, so its middle is at 380.
                Vector2 pos = new Vector2(screenPos.x + 10f, Screen.height - screenPos.y - Screen.height * 0.5f);
                Vector2 size = new Vector2(Screen.width, Screen.height);

                GUILayout.BeginArea(new Rect(pos, size));
                GUILayout.FlexibleSpace();
                GUILayout.BeginHorizontal();
                GUILayout.BeginVertical(GUI.skin.box);

                // Grouping by Ore gives one row, and one yield calculation, per ore shared by
                // several deposits.
                var depositsByOre = deposits.Deposits
                    .Select(s => s.GetComponent<DepositLocationSurface>())
                    .GroupBy(s => s.Ore);

                foreach (var entry in depositsByOre)
                {
                    LandingSiteDeposits.CalculateYield(entry, out var mean, out var con, out var rand);

                    GUILayout.BeginHorizontal();
                    GUILayout.Label(new GUIContent(entry.Key.Icon.texture), GUILayout.Height(32f), GUILayout.Width(32f));
                    GUILayout.Label(new GUIContent(mean.ToString()), GUILayout.Width(48f));
                    GUILayout.Label(new GUIContent($"{con}±{rand}"));
                    GUILayout.EndHorizontal();
                }

                GUILayout.EndVertical();
                GUILayout.FlexibleSpace();
                GUILayout.EndHorizontal();
                GUILayout.FlexibleSpace();
                GUILayout.EndArea();
            }
        }
    }
}
