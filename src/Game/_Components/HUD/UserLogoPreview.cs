/*
 * An empty component that requires a SpriteRenderer and also runs in edit mode.
 */
using UnityEngine;

[ExecuteAlways]
[RequireComponent(typeof(SpriteRenderer))]
public class UserLogoPreview : MonoBehaviour
{

}
