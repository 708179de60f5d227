/*
 * Lifecycle states of a speaker, each with a fixed numeric value.
 */
namespace Speaker.Enums
{
    public enum State
    {
        Waiting = 0,
        Paused = 1,
        Speaking = 2,
        Error = 3,
        Ready = 4,
    }
}
