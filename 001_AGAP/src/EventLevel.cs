namespace AGAP
{
    /// <summary>
    ///  Describes the level at which this data point is stored.
    /// </summary>
    public enum EventLevel { Level, Session }
}
