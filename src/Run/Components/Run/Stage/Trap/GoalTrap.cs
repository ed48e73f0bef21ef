/*
 * Trap type that RunStage.FindGoalPosition looks up to locate the goal.
 */
namespace Run.Components.Run.Stage.Trap
{
    public class GoalTrap : TrapBase
    {
    }
}
