// Stand-in for Unity Standard Assets' BlurOptimized image effect: it keeps the settings that the
// game gives it (size, iterations, downsampling, type, shader, enabled); nothing is drawn.
using UnityEngine;

namespace UnityStandardAssets.ImageEffects
{
	public class BlurOptimized : MonoBehaviour
	{
		public enum BlurType
		{
			StandardGauss = 0,
			SgxGauss = 1,
		}

		public int downsample = 1;
		public float blurSize = 3.0f;
		public int blurIterations = 2;
		public BlurType blurType = BlurType.StandardGauss;
		public Shader blurShader;
	}
}
