// Stand-in for Unity's Standard Assets image effect UnityStandardAssets.ImageEffects.ColorCorrectionCurves:
// a camera component holding the colour-correction settings that SceneColorManager applies. Nothing is
// rendered, so applying the parameters changes nothing further.
namespace UnityStandardAssets.ImageEffects
{
    public class ColorCorrectionCurves : UnityEngine.MonoBehaviour
    {
        public float saturation = 1f;
        public UnityEngine.AnimationCurve redChannel;
        public UnityEngine.AnimationCurve greenChannel;
        public UnityEngine.AnimationCurve blueChannel;

        /// <summary>Takes up new curve and saturation values (the real effect bakes them into a lookup texture).</summary>
        public void UpdateParameters()
        {
        }
    }
}
