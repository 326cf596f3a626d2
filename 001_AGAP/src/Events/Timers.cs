/*
 * Timing event that holds a name and a duration value; ToString gives "timing:load:250" for name
 * load and value 250.
 */
namespace AGAP.Events
{
    class Timers : Event
    {
        public Timers(string name, double value)
        {
            Name = name;
            Value = value;
        }

        public override string Key()
        {
            return "timing";
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}:{2}", Key(), Name, Value);
        }
    }
}
