/*
 * Gauge event that pairs a name with a measured value; ToString gives "gauges:fps:30" for name fps
 * and value 30.
 */
namespace AGAP.Events
{
    class Gauges : Event
    {
        public Gauges(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public override string Key()
        {
            return "gauges";
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", Key(), Name, Value);
        }
    }
}
