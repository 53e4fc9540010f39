using UnityEngine;

namespace WaterSystem {
    /// <summary>
    /// Component class to update water material with the skybox for convenience
    /// </summary>
    [ExecuteAlways] // Keep rendering even in Editor
    public class WaterMaterialSkybox : MonoBehaviour {

        /*  ----- PROPERTIES -----  */

        /*  ----- FIELDS -----  */

        public Material sharedMaterial;

        /*  ----- ATTRIBUTES -----  */

        private static readonly int _Tint = Shader.PropertyToID("_Tint");
        private static readonly int _Exposure = Shader.PropertyToID("_Exposure");
        private static readonly int _Rotation = Shader.PropertyToID("_Rotation");
        private static readonly int _Tex = Shader.PropertyToID("_Tex");
        private static readonly int _Tex2 = Shader.PropertyToID("_Tex2");
        private static readonly int _Blend = Shader.PropertyToID("_Blend");

        /*  ----- UNITY MESSAGE METHODS -----  */

        /// <summary>
        /// Called on timestep update
        /// </summary>
        public void Update()
        {
            if( sharedMaterial != null )
            {
                this.UpdateShader();
            }
        }

        /*  ----- METHODS -----  */

        public void UpdateShader()
        {
            // For convenience, take from the skybox
            var skyboxMat = RenderSettings.skybox;
            var skyColor = skyboxMat.GetColor(_Tint);
            var skyExposure = skyboxMat.GetFloat(_Exposure);
            var skyRotation = skyboxMat.GetFloat(_Rotation);
            var tex = skyboxMat.GetTexture(_Tex);
            var tex2 = skyboxMat.GetTexture(_Tex2);
            var blend = skyboxMat.GetFloat(_Blend);

            // Keep the material clean
            using (var token = new KeepClean(sharedMaterial))
            {
                // Update the water material
                sharedMaterial.SetColor(_Tint, skyColor);
                sharedMaterial.SetFloat(_Exposure, skyExposure);
                sharedMaterial.SetFloat(_Rotation, skyRotation);
                sharedMaterial.SetTexture(_Tex, tex);
                sharedMaterial.SetTexture(_Tex2, tex2);
                sharedMaterial.SetFloat(_Blend, blend);

                // Enable the Skybox keyword
                sharedMaterial.EnableKeyword("WATER_REFLECTIVE_SKYBOX");
                sharedMaterial.DisableKeyword("WATER_REFLECTIVE");
                sharedMaterial.DisableKeyword("WATER_SIMPLE");
            };
        }

    }

} // WaterSystem namespace
