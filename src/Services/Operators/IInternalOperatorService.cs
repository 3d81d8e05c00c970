/*
 * Operator update called by UpdateUsersRoleName with an old and a new role name.
 */
using SeldeLia.DevKit.Core.Helpers;

namespace SeldeLia.DevKit.Identity.Services.Operators
{
    public interface IInternalOperatorService
    {
        Task<Result<CommandResult>> UpdateOperatorsRoleName(string oldRoleName, string newRoleName);
    }
}
