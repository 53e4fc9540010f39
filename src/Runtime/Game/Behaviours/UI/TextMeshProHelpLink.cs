/*
 * Opens the help page named by a clicked link's ID instead of a URL.
 */
using TMPro;

public class TextMeshProHelpLink : TextMeshProHyperlinks
{
	public override void OpenLink(TMP_LinkInfo linkInfo) => Help.OpenPage(linkInfo.GetLinkID());
}
