/*
 * IsNew is 0, so an unassigned state field defaults to IsNew.
 */
namespace Percorsi.Models.Common
{
    public enum UserPathStateMachineEnum
    {
        IsNew = 0,
        IsInProgress = 1,
        IsCompleted = 2,
        IsPartiallyCompleted = 3,
        IsSent = 4,
        IsSendable = 5
    }
}
