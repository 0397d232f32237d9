/// <summary>
/// A show that ended without a reward, after a failure or an early close.
/// </summary>
public class NoRewardAdResult : AdResult
{
    public NoRewardAdResult(AdPlacement placement) : base(placement)
    {
    }
}

public class NoVideoAdResult : AdResult
{
    public NoVideoAdResult(AdPlacement placement) : base(placement)
    {
    }
}

/// <summary>
/// Returned when a show is already running.
/// </summary>
public class VideoInProgressAdResult : AdResult
{
    public VideoInProgressAdResult(AdPlacement placement) : base(placement)
    {
    }
}

/// <summary>
/// A rewarded show; Item holds the SDK's reward name and amount.
/// </summary>
public class RewardAdResult : AdResult
{
    public readonly Quantity Item;

    public RewardAdResult(Quantity item, AdPlacement placement) : base(placement)
    {
        Item = item;
    }
}
