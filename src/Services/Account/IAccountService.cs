/*
 * Account operations for users. Login and both registration paths return an authentication DTO
 * inside a Result, while password and flag changes return a CommandResult. SetUserTwoFactor and
 * SetUserIsBanned set a flag on the given user to the passed value.
 */
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Identity.Dtos.Account;

namespace SeldeLia.DevKit.Identity.Services.Account
{
    public interface IAccountService
    {
        Task<Result<GetAuthenticationDto>> Login(UserLoginDto input);
        Task<Result<GetAuthenticationDto>> LoginOrRegisterWithoutPassword(string email, string name);
        Task<Result<GetAuthenticationDto>> RegisterUser(RegisterUserDto input);
        Task<Result<CommandResult>> ResetUserPassword(ResetUserPasswordDto input);
        Task<Result<CommandResult>> ChangeUserPassword(ChangeUserPasswordDto input);
        Task<Result<CommandResult>> SetUserTwoFactor(string userId, bool value);
        Task<Result<CommandResult>> SetUserIsBanned(string userId, bool value);
    }
}
