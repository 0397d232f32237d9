// Stand-in for BTAI (the behaviour-tree library): the Root node's Tick and isTerminated.
namespace BTAI
{
	public class Root
	{
		public bool isTerminated;
		public virtual void Tick() { }
	}
}
