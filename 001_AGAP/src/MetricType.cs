namespace AGAP
{
    /// <summary>
    /// Custom metric type (gauge, counter, timer).
    /// </summary>
    public enum MetricType { Gauge, Counter, Timer }
}
