/*
 * Fence on one edge of a cell, where Counter chooses the edge: 0 bottom, 1 left, 2 top, 3 right.
 * The fence also registers itself in the cell across that edge, so touches reach it from both
 * cells. Its touch handling removes it only for missile, explosion and hammer touches.
 */
namespace Modules.Board.Scripts
{
    public class BoardFence : BoardObject
    {
        [UnityEngine.SerializeField]
        private UnityEngine.Sprite[] sprites;

        private Cell neighbor;

        public override void OnCellChange(Cell prev, Cell curr)
        {
            // Leaves the previous neighbour first, so a moved fence does not stay registered in
            // its old cell.
            if (this.neighbor)
            {
                this.neighbor.Remove(this);
                this.neighbor = null;
            }

            if (this.Cell != null)
            {
                switch (this.Counter)
                {
                    case 0:
                        this.neighbor = this.Cell.Bottom;
                        break;
                    case 1:
                        this.neighbor = this.Cell.Left;
                        break;
                    case 2:
                        this.neighbor = this.Cell.Top;
                        break;
                    case 3:
                        this.neighbor = this.Cell.Right;
                        break;
                }

                this.neighbor.Add(this);
            }
        }

        public override void Reset(int counter)
        {
            base.Reset(counter);

            var layer = 0;
            // Sorting order by edge: bottom draws at 2, left and right at 1, top at 0. The sprite
            // array is indexed by counter, so it needs four entries.
            if (counter == 1 || counter == 3) layer = 1;
            if (counter == 0) layer = 2;

            this.GetComponent<BoardSorter>().Order = layer;
            this.GetComponent<UnityEngine.SpriteRenderer>().sprite = this.sprites[counter];
        }

        public override bool Touchable(TouchArgs args)
        {
            return args.type != TouchType.SplashChipDie
                   && args.type != TouchType.SplashChipMatch
                   && args.type != TouchType.Match;
        }

        public override void Touch(TouchArgs args)
        {
            try
            {
                if (this.State == BoardObjectState.Die)
                {
                    return;
                }

                if (args.source == null)
                {
                    return;
                }

                if (args.type == TouchType.Missile)
                {
                    // Odd counters are left or right edges and are cut by a missile from the same
                    // row; even counters are top or bottom edges and are cut by one from the same
                    // column.
                    if (this.Cell.Y == args.source.Y && this.Counter % 2 == 1) this.Remove(true);
                    else if (this.Cell.X == args.source.X && this.Counter % 2 == 0) this.Remove(true);
                }
                else if (args.type == TouchType.Explode || args.type == TouchType.Hammer)
                {
                    // Edge as seen from the touched cell: when the touch comes through the
                    // neighbour, the side flips. Example: a counter-0 fence's neighbour is its
                    // cell's Bottom; a touch there gives c = 2, so the fence is removed only if
                    // the source's Y exceeds that cell's Y.
                    var c = args.self == this.neighbor ? (this.Counter + 2) % 4 : this.Counter;
                    var dx = args.source.X - args.self.X;
                    var dy = args.source.Y - args.self.Y;

                    bool remove = (c == 0 && dy < 0)
                                  || (c == 2 && dy > 0)
                                  || (c == 1 && dx < 0)
                                  || (c == 3 && dx > 0);

                    // Hammer also accepts a zero offset, so a hammer on the touched cell itself
                    // removes the fence on any edge.
                    if (args.type == TouchType.Hammer)
                    {
                        remove = (c == 0 && dy <= 0)
                                 || (c == 2 && dy >= 0)
                                 || (c == 1 && dx <= 0)
                                 || (c == 3 && dx >= 0);
                    }

                    if (remove)
                    {
                        this.Remove(true);
                    }
                }
            }
            finally
            {
            }
        }
    }
}
