/*
 * Widget references for one notice entry; Image may be left unset, but Title and Text may not.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class HudNoticeUi : MonoBehaviour
{
    public Image Image;

    [NotNull]
    public TextMeshProUGUI Title;

    [NotNull]
    public TextMeshProUGUI Text;
}
