// Stand-in for ToJ.Mask (Alpha Masking asset): keeps its texture and on/off state; masks nothing.
using UnityEngine;

namespace ToJ
{
	public class Mask : MonoBehaviour
	{
		public bool IsMaskingEnabled = true;
		public Texture MainTex;
		public void ChangeMaskTexture(Texture texture) { MainTex = texture; }
	}
}
