/*
 * Abstract base for named metric events that carry a numeric value and a type key.
 */
namespace AGAP.Events
{
	abstract class Event
	{
		protected Event()
		{}
		public string Name { get; protected set ; }
		public double Value { get; protected set ; }
		public abstract string Key() ;
	}
}
