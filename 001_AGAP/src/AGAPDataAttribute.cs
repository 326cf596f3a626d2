using System;

namespace AGAP
{
    // Sets output data name (nameOverride) and, optionally, overrides (fullOverride) the default
    // output name object's fully qualified member name (namespace.class.member)
    // by member's qualified name (namespace.class.member);  Named events always call same-named
    // custom members - asterisk ("*") member events are called during every named event output.
    [AttributeUsageAttribute( AttributeTargets.Method | AttributeTargets.Field )]
    public class AGAPDataAttribute : Attribute
    {
        /// <summary>
        /// Events lists the event names this member answers to; "*" makes it answer to every event.
        /// A null nameOverride keeps the member's full declaring type name plus member name as the
        /// output key.
        /// </summary>
        public AGAPDataAttribute( string[] defaultEvents, string nameOverride, bool fullOverride ) { events = defaultEvents; this.nameOverride = nameOverride; this.fullOverride = fullOverride; }
        /// <summary>
        /// Without fullOverride, the key becomes the declaring type followed by "." and
        /// nameOverride, so only the last part is renamed.
        /// </summary>
        public AGAPDataAttribute( string nameOverride, bool fullOverride = false, string evt = "*" ) : this( new string[] { evt }, nameOverride, fullOverride ) { }
        public AGAPDataAttribute() : this( new string[] { "*" }, null, false ) { }
        public string [] events;
        public string nameOverride;
        public bool fullOverride;
    }
}
