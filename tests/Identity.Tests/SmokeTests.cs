/*
 * Runs one registration and login through IAccountService on a fresh host and checks that the
 * stored user then has a last login time. The name containing markup must not make registration
 * fail, and each failing step puts its errors into the assertion message.
 */
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Services.Account;

namespace Identity.Tests;

public class SmokeTests
{
    [Fact]
    public async Task Register_and_login()
    {
        using var host = new TestHost();
        var account = host.Service<IAccountService>();
        var registered = await account.RegisterUser(new RegisterUserDto { Name = "Ann <b>", Email = "ann@example.com", Password = "Password-1" });
        Assert.True(registered.IsSuccess, string.Join(",", registered.Errors));
        var login = await host.Service<IAccountService>().Login(new UserLoginDto { Email = "ann@example.com", Password = "Password-1" });
        Assert.True(login.IsSuccess, string.Join(",", login.Errors));
        var user = await host.Service<IUserRepository>().GetByEmailAsync("ann@example.com");
        Assert.NotNull(user.Account.LastLoginTime);
    }
}
