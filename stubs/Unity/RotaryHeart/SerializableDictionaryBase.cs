// Stand-in for RotaryHeart.Lib.SerializableDictionary: nothing of it is used; the namespace holds
// its dictionary base, a plain Dictionary.
using System.Collections.Generic;

namespace RotaryHeart.Lib.SerializableDictionary
{
	public class SerializableDictionaryBase<TKey, TValue> : Dictionary<TKey, TValue>
	{
	}
}
