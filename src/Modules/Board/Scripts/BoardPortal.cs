/*
 * Portal linked to the portal whose counter is its negation. A positive counter shows Input and a
 * negative one shows Output. Each cell change adds the output portal's cell as an ahead link of
 * the input portal's cell and turns the portal to Ahead1's rotation.
 */
using UnityEngine;


namespace Modules.Board.Scripts
{
	public class BoardPortal : BoardObject
	{
		public GameObject Input;
		public GameObject Output;


		public override void Reset(int counter)
		{
			base.Reset(counter);

			Input.SetActive(Counter > 0);
			Output.SetActive(Counter < 0);
		}


		public override void OnCellChange(Cell prev, Cell curr)
		{
			BoardObject twin = GetTwinPortal();
			
			if (twin != null)
			{
				BoardObject input = Counter <=0 ? twin : this;
				BoardObject output = Counter >= 0 ? twin : this;

				input.Cell.AddAhead(output.Cell);
			}

			if (Cell != null)
				transform.localRotation = Cell.Ahead1.Ahead1Rotation;
		}


		private BoardObject GetTwinPortal()
		{
			if (Cell == null)
				return null;

			if (Board == null)
				return null;

			foreach (var o in Board.Objects)
			{
				if (o.Type == BoardObjectType.Portal && o.Counter == -Counter)
					return o;
			}

			return null;
		}

	}
}
