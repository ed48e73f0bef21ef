/*
 * Trap type with no added behaviour; it inherits the player enter and exit events.
 */
namespace Run.Components.Run.Stage.Trap
{
    public class RideTrap : TrapBase
    {
    }
}
