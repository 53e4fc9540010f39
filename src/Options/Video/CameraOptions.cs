/*
 * Applies the player's video options to the camera on the same GameObject whenever the component
 * is enabled, and again on demand through ApplyOptions. The antialiasing choice is mapped onto the
 * URP additional camera data. Motion vectors are cleared from the depth texture mode unless a
 * temporal mode is chosen, and the field of view is copied from the options. Both components are
 * looked up once and cached, and a missing one is skipped.
 */
using UnityEngine;
using UnityEngine.Rendering.Universal;

public class CameraOptions : MonoBehaviour
{
    private Camera m_camera;
    private UniversalAdditionalCameraData m_cameraData;

    private void OnEnable()
    {
        if (m_camera == null)
        {
            m_camera = GetComponent<Camera>();
        }

        if (m_cameraData == null)
        {
            m_cameraData = GetComponent<UniversalAdditionalCameraData>();
        }

        ApplyOptions();
    }

    public void ApplyOptions()
    {
        if (m_cameraData != null)
        {
            ApplyAntialiasing(m_cameraData);
        }
        
        if (m_camera != null)
        {
            // The TAA cases leave the flag unchanged; any other option, including values not
            // listed, clears only the MotionVectors bit and keeps the other depth texture flags.
            switch (Options.Instance.Antialiasing)
            {
                case AntialiasOption.TaaLow:
                case AntialiasOption.TaaMedium:
                case AntialiasOption.TaaHigh:
                case AntialiasOption.TaaUltra:
                    break;
                default:
                    m_camera.depthTextureMode &= ~DepthTextureMode.MotionVectors;
                    break;
            }
            
            m_camera.fieldOfView = Options.Instance.Fov;
        }
    }

    /// <summary>
    /// FXAA and SMAA set a quality together with the mode, None only turns antialiasing off, and
    /// the TAA cases pass a preset to SetTemporalAntialiasing instead. An option missing from the
    /// switch leaves the current mode unchanged.
    /// </summary>
    private static void ApplyAntialiasing(UniversalAdditionalCameraData data)
    {
        switch (Options.Instance.Antialiasing)
        {
            case AntialiasOption.None:
                data.antialiasing = AntialiasingMode.None;
                break;
            
            case AntialiasOption.Fxaa:
                data.antialiasingQuality = AntialiasingQuality.Medium;
                data.antialiasing = AntialiasingMode.FastApproximateAntialiasing;
                break;
            
            case AntialiasOption.SmaaLow:
                data.antialiasingQuality = AntialiasingQuality.Low;
                data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                break;
            
            case AntialiasOption.SmaaMedium:
                data.antialiasingQuality = AntialiasingQuality.Medium;
                data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                break;
            
            case AntialiasOption.SmaaHigh:
                data.antialiasingQuality = AntialiasingQuality.High;
                data.antialiasing = AntialiasingMode.SubpixelMorphologicalAntiAliasing;
                break;
            
            case AntialiasOption.TaaLow:
                data.SetTemporalAntialiasing(TemporalAntialiasing.LowPreset);
                break;
            
            case AntialiasOption.TaaMedium:
                data.SetTemporalAntialiasing(TemporalAntialiasing.MediumPreset);
                break;
            
            case AntialiasOption.TaaHigh:
                data.SetTemporalAntialiasing(TemporalAntialiasing.HighPreset);
                break;
            
            case AntialiasOption.TaaUltra:
                data.SetTemporalAntialiasing(TemporalAntialiasing.UltraPreset);
                break;
        }

        // Runs after every option, so accumulated temporal history is not reused after the
        // settings change.
        data.resetHistory = true;
    }
}
