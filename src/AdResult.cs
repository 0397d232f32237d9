/// <summary>
/// Base outcome of a rewarded video request, tagged with its placement.
/// </summary>
public abstract class AdResult
{
    public readonly AdPlacement Placement;

    protected AdResult(AdPlacement placement)
    {
        Placement = placement;
    }
}
