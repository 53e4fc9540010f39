/*
 * Holds the texture used as the default logo.
 */
using UnityEngine;

public class LogoConfig : ScriptableObject
{
    public Texture2D DefaultLogo;
}
