/*
 * Operator administration: register an operator from the same RegisterUserDto that user
 * registration takes, read one by id, update its roles, and search with paged output.
 */
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Operators;

namespace SeldeLia.DevKit.Identity.Services.Operators
{
    public interface IOperatorService
    {
        Task<Result<CommandResult>> RegisterOperator(RegisterUserDto input);
        Task<Result<GetOperatorDto>> GetOperator(string userId);
        Task<Result<CommandResult>> UpdateRoles(string userId, UpdateOperatorRolesDto input);
        Task<Result<SearchOutputDto<GetOperatorDto>>> SearchOperators(SearchOperatorsInputDto input);
    }
}
