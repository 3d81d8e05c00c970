#region Using

using SeldeLia.DevKit.Contracts.Dtos;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Users;

#endregion

namespace SeldeLia.DevKit.Identity.Services.Users
{
    /// <summary>
    /// Contract for user account operations; every member is asynchronous and wraps its outcome in
    /// Result, so callers inspect the wrapper for failures rather than relying on exceptions.
    /// </summary>
    public interface IUserService
    {
        /// <summary>
        /// Register a new user
        /// </summary>
        /// <param name="input">RegisterUserDto input</param>
        /// <returns>CommandResult response</returns>
        Task<Result<CommandResult>> RegisterUser(RegisterUserDto input);

        /// <summary>
        /// Get User By Id
        /// </summary>
        /// <param name="userId">user id</param>
        /// <returns>GetUserDto output</returns>
        Task<Result<GetUserDto>> GetUserById(string userId);

        /// <summary>
        /// Change user email; input carries the user and the new address, returning a CommandResult
        /// wrapped in Result.
        /// </summary>
        Task<Result<CommandResult>> ChangeEmail(ChangeUserEmailDto input);

        /// <summary>
        /// Change user mobile.
        /// </summary>
        /// <param name="input">ChangeUserMobileDto input</param>
        /// <returns>CommandResult response</returns>
        Task<Result<CommandResult>> ChangeMobile(ChangeUserMobileDto input);

        /// <summary>
        /// Change user name.
        /// </summary>
        /// <param name="input">ChangeUserNameDto input</param>
        /// <returns>CommandResult response</returns>
        Task<Result<CommandResult>> ChangeName(ChangeUserNameDto input);

        /// <summary>
        /// Searches the users asynchronous.
        /// </summary>
        /// <param name="input">The input.</param>
        /// <returns>Users.</returns>
        Task<Result<SearchOutputDto<GetUserDto>>> SearchUsers(SearchUsersInputDto input);

        /// <summary>
        /// Count of all users, not filtered by any search criteria; long allows totals beyond int
        /// range.
        /// </summary>
        Task<Result<long>> GetUsersCount();
    }
}
