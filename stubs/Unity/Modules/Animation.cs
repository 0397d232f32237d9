// Stand-in for UnityEngine.Animation (legacy): nothing plays here, so it is never playing.
namespace UnityEngine
{
	public class Animation : Behaviour
	{
		public bool isPlaying { get { return false; } }
	}
}
