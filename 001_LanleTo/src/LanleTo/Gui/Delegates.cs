/*
 * Declares a parameterless, void-returning delegate type that handlers can be attached to.
 */
namespace LanleTo.Gui
{
    public delegate void OnNewServiceCreated();
}
