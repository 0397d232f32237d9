/*
 * Target marker that accepts every touch but is removed only by a Rocket touch.
 */
using UnityEngine;

namespace Modules.Board.Scripts
{
	public class BoardRocketAim : BoardObject
	{
		public override bool Touchable(TouchArgs args)
		{
			return true;
		}

		public override void Touch(TouchArgs args)
		{
			try
			{
				if (args.type == TouchType.Rocket)
					Remove(true);

			}
			finally
			{

			}
		}


	}
}
