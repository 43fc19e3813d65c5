/*
 * Enums for route type and a user route's progress states, each with an explicit number.
 */
namespace Percorsi.Models
{
    public enum PathTypeEnum
    {
        MTB = 2,
        Corsa = 1
    }

    public enum UserPathStateMachineEnum
    {
        IsNew = 0,
        IsInProgress = 1,
        IsCompleted = 2,
        IsPartiallyCompleted = 3,
        IsSent = 4
    }
}
