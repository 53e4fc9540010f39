using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Sets the text contents when activated.
/// </summary>
[ExecuteInEditMode]
public class Title : MonoBehaviour
{
    public Text Text;
    public string Contents;

    private void OnEnable()
    {
        Text.text = Contents;
    }
}
