namespace CinematicUIAnimation
{
    /// <summary>
    /// The easing curves that Easing.Evaluate knows, in the order it switches on them.
    /// </summary>
    public enum EasingType
    {
        Linear,
        InQuad,
        OutQuad,
        InOutQuad,
        InCubic,
        OutCubic,
        InOutCubic,
        InQuart,
        OutQuart,
        InOutQuart,
        InExpo,
        OutExpo,
        InOutExpo,
        InBack,
        OutBack,
        InOutBack,
        InElastic,
        OutElastic
    }
}
