/*
 * Declares a parameterless void delegate type named NewSessionEvent.
 */
namespace AGAP
{
    public delegate void NewSessionEvent();
}
