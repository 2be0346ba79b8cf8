namespace Crimson.Aim.Engine
{
    /// <summary>Where a round stands.</summary>
    internal enum Phase
    {
        Countdown,
        Playing,
        Paused,
        RoundEnd,
        Finished,
    }
}
