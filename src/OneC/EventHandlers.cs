/*
 * Two parameterless void delegate types for init and done notifications.
 */
namespace Draveren.OneC
{
    public delegate void InitEventHandler();

    public delegate void DoneEventHandler();
}
