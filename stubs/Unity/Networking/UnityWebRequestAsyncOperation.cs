// Stand-in for UnityEngine.Networking.UnityWebRequestAsyncOperation: the AsyncOperation of a sent
// UnityWebRequest; done (and its completed event raised) when the request finishes.
namespace UnityEngine.Networking
{
	public class UnityWebRequestAsyncOperation : AsyncOperation
	{
		public UnityWebRequest webRequest { get; private set; }
		internal UnityWebRequestAsyncOperation(UnityWebRequest request) { webRequest = request; }
		internal void Complete() { SetDone(); }
	}
}
