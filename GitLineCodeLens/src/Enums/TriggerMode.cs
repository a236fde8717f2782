/*
 * Defines the two trigger modes: mouse hover and Ctrl.
 */
namespace GitLineCodeLens.Enums
{
    internal enum TriggerMode
    {
        MouseHover,

        Ctrl
    }
}
