namespace DocumentCapture
{
    /// <summary>
    /// enumerates rotation effect angle
    /// </summary>
    public enum RotationEffectAngle
    {
        /// <summary>
        /// Explicit values keep each number fixed even if members are reordered.
        /// </summary>
        None = 0,
        Clockwise = 1,
        CounterClockwise = 2,
        Rot180 = 3
    }
}
