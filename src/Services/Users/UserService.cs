/*
 * Maps user account and profile operations onto dispatcher requests, one request per method, and
 * passes back the dispatcher's Result without inspecting it. Commands register users and change a
 * user's email, mobile or name. Queries fetch one user, search with paging, date bounds and a
 * filter, or count users. No state is kept beyond the inherited dispatcher, so the calls are
 * independent of each other.
 */
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Users;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.UseCases.Account.RegisterUser;
using SeldeLia.DevKit.Identity.UseCases.Users.ChangeUserEmail;
using SeldeLia.DevKit.Identity.UseCases.Users.ChangeUserMobile;
using SeldeLia.DevKit.Identity.UseCases.Users.ChangeUserName;
using SeldeLia.DevKit.Identity.UseCases.Users.GetUserById;
using SeldeLia.DevKit.Identity.UseCases.Users.GetUsersCount;
using SeldeLia.DevKit.Identity.UseCases.Users.SearchUsers;

namespace SeldeLia.DevKit.Identity.Services.Users
{
    internal class UserService : ApplicationService, IUserService
    {
        public UserService(IRequestDispatcher requestDispatcher)
        : base(requestDispatcher) { }

        #region Commands

        #region Account

        /// <summary>
        /// Sends the same request type as operator registration but with UserType.User, so the user
        /// type is the only difference between the two registration paths.
        /// </summary>
        public async Task<Result<CommandResult>> RegisterUser(RegisterUserDto input)
        {
            return await _requestDispatcher.SendCommand(
                new RegisterUserRequest(
                    input.Email,
                    input.Password , 
                    UserType.User, 
                    input.Name)
                );
        }

        /// <summary>
        /// The request carries only the new email, with no user id, so the email is the only thing
        /// this method supplies to the change.
        /// </summary>
        public async Task<Result<CommandResult>> ChangeEmail(ChangeUserEmailDto input)
        {
            return await _requestDispatcher.SendCommand(
                new ChangeUserEmailRequest(input.Email)
                );
        }
        
        /// <summary>
        /// Like ChangeEmail, the request carries just the new mobile value and no user id.
        /// </summary>
        public async Task<Result<CommandResult>> ChangeMobile(ChangeUserMobileDto input)
        {
            return await _requestDispatcher.SendCommand(
                new ChangeUserMobileRequest(input.Mobile)
                );
        }

        /// <summary>
        /// Sends only the new name; as with the other change commands, no user id is included in
        /// the request.
        /// </summary>
        public async Task<Result<CommandResult>> ChangeName(ChangeUserNameDto input)
        {
	        return await _requestDispatcher.SendCommand(
		        new ChangeUserNameRequest(input.Name)
	        );
        }

        #endregion

        #endregion Commands

        #region Queries

        #region User

        /// <summary>
        /// The user id is passed straight into the query, and any failure comes back as the
        /// Result's errors rather than being handled here.
        /// </summary>
        public async Task<Result<GetUserDto>> GetUserById(string userId)
        {
            return await _requestDispatcher.SendQuery(
	            new GetUserByIdRequest(userId)
            );
        }
        
        /// <summary>
        /// Unlike the operator search, there is no role name. An extra Filter value is passed last,
        /// after the two date bounds, so argument order matters here too.
        /// </summary>
        public async Task<Result<SearchOutputDto<GetUserDto>>> SearchUsers(SearchUsersInputDto input)
        {
            return await _requestDispatcher.SendQuery(
                new SearchUsersRequest(
                    input.Term,
                    input.PageNumber,
                    input.RecordsPerPage,
                    input.SortOrder,
                    input.FromDateTime,
                    input.ToDateTime,
                    input.Filter)
                );
        }

        /// <summary>
        /// Takes no arguments and always builds QueryOptions with true, so every count request uses
        /// the same options.
        /// </summary>
        public async Task<Result<long>> GetUsersCount()
        {
	        return await _requestDispatcher.SendQuery(
		        new GetUsersCountRequest(new QueryOptions(true))
	        );
        }

        #endregion

        #endregion Queries
    }
}
