/*
 * Exposes operator account commands and queries by turning each call's arguments into a request
 * object and handing it to the request dispatcher inherited from ApplicationService. The
 * dispatcher's Result is returned unchanged, without being inspected. No state is kept between
 * calls, so the methods can be called in any order. Validation and persistence happen wherever
 * each request is handled.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.UseCases.Account.RegisterUser;
using SeldeLia.DevKit.Identity.Dtos.Operators;
using SeldeLia.DevKit.Identity.UseCases.Operators.GetOperator;
using SeldeLia.DevKit.Identity.UseCases.Operators.SearchOperators;
using SeldeLia.DevKit.Identity.UseCases.Operators.UpdateOperatorRoles;
using SeldeLia.DevKit.Identity.UseCases.Operators.UpdateOperatorsRoleName;
using SeldeLia.DevKit.Contracts.Dtos;

namespace SeldeLia.DevKit.Identity.Services.Operators
{
    /// <summary>
    /// One instance implements both IInternalOperatorService and IOperatorService, so either
    /// interface reaches the same method bodies.
    /// </summary>
    internal class OperatorService : ApplicationService, IInternalOperatorService, IOperatorService
    {
        public OperatorService(IRequestDispatcher requestDispatcher)
        : base(requestDispatcher) { }

        #region Commands

        /// <summary>
        /// Registration reuses the general RegisterUserRequest with the same email, password and
        /// name fields as UserService.RegisterUser; fixing the type to UserType.Operator is the
        /// only difference between the two calls.
        /// </summary>
        public async Task<Result<CommandResult>> RegisterOperator(RegisterUserDto input)
        {
            return await _requestDispatcher.SendCommand(
                new RegisterUserRequest(
                    input.Email,
                    input.Password,
                    UserType.Operator,
                    input.Name)
            );
        }

        /// <summary>
        /// The target operator comes from the userId argument, not the DTO; only the Roles
        /// collection is taken from input, and it is passed along as given.
        /// </summary>
        public async Task<Result<CommandResult>> UpdateRoles(string userId, UpdateOperatorRolesDto input)
        {
            return await _requestDispatcher.SendCommand(
                new UpdateOperatorRolesRequest(userId, input.Roles)
                );
        }

        /// <summary>
        /// Both names arrive as plain strings and go out in one request, so the rename is a single
        /// dispatched command carrying the old and new name.
        /// </summary>
        public async Task<Result<CommandResult>> UpdateOperatorsRoleName(string oldRoleName, string newRoleName)
        {
            return await _requestDispatcher.SendCommand(
                new UpdateOperatorsRoleNameRequest(oldRoleName, newRoleName)
                );
        }

        #endregion Commands

        #region Queries

        public async Task<Result<GetOperatorDto>> GetOperator(string userId)
        {
            return await _requestDispatcher.SendQuery(new GetOperatorRequest(userId));
        }

        /// <summary>
        /// Fields are copied by position into SearchOperatorsRequest, with RoleName first. If that
        /// constructor's parameter order changes, this call must change with it, or values shift
        /// between arguments of the same type, such as the two date bounds.
        /// </summary>
        public async Task<Result<SearchOutputDto<GetOperatorDto>>> SearchOperators(SearchOperatorsInputDto input)
        {
            return await _requestDispatcher.SendQuery(
                new SearchOperatorsRequest(
                    input.RoleName,
                    input.Term,
                    input.PageNumber,
                    input.RecordsPerPage,
                    input.SortOrder,
                    input.FromDateTime,
                    input.ToDateTime)
                );
        }

        #endregion Queries
    }
}
