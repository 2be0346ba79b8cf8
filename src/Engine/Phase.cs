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
        /// <summary>The renderer's name for the countdown.</summary>
        Warmup = Countdown,
    }
}
