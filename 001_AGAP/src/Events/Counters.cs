/*
 * Counter-increment event keyed "counter_incr"; ToString writes the key and the name with an empty
 * value.
 */
namespace AGAP.Events
{
    class Counters : Event
    {
        public Counters(string name)
        {
            Name = name;
        }

        public override string Key()
        {
            return "counter_incr";
        }

        public override string ToString()
        {
            return string.Format("{0}:{1}:", Key(), Name);
        }
    }
}
