using System;
using UnityEngine;

/// <summary>
/// One of sources of Skybox for blending
/// </summary>
[ExecuteInEditMode]
public class SkyboxControllerItem : MonoBehaviour
{
	public Texture Texture;
	[Range(0, 1)]
	public float Weight;
}
