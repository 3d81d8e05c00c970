/*
 * Drives the user use cases through IUserService and the cross-module IUserAccessorService on a
 * fresh TestHost per test. Setup goes through the host: RegisterUser creates users, and the order
 * and subscription accessor lists are filled directly to feed the counts and subscription flags of
 * returned users. CurrentUser.UserId chooses whose profile the Change calls edit. Service results
 * are compared by their exact Errors messages. For unknown users, the accessor throws
 * DomainException or returns null or an empty string, depending on the method.
 */
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Users;
using SeldeLia.DevKit.Identity.Helpers;
using SeldeLia.DevKit.Identity.Services.Account;
using SeldeLia.DevKit.Identity.Services.Users;
using SeldeLia.DevKit.Infrastructure.Services;

namespace Identity.Tests;

/// <summary>
/// The user jobs through IUserService, and the user accessor other modules call.
/// </summary>
public class UserJobTests : IDisposable
{
    private readonly TestHost _host = new();

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// A property, so each use resolves IUserService from a new scope.
    /// </summary>
    private IUserService Users => _host.Service<IUserService>();

    [Fact]
    public async Task GetUserById_returns_the_user_with_its_account_orders_and_subscription()
    {
        var id = await _host.RegisterUser("Ann", "ann@example.com");
        // Ann has three orders, two flagged true, and one order belongs to 'other'. OrdersCount of
        // 2 shows that only Ann's true-flagged orders are counted.
        _host.Service<OrderAccessorService>().Orders.AddRange([new(id, true), new(id, true), new(id, false), new("other", true)]);
        // A subscription dated a day ahead makes HasAnyActiveSubscription true; the next test uses
        // one dated a day back and gets false.
        _host.Service<SubscriptionAccessorService>().Subscriptions.Add(new(id, DateTime.UtcNow.AddDays(1)));
        // Logging in sets LastLoginTime, which is then checked to fall within a minute of now.
        await _host.Service<IAccountService>().Login(new UserLoginDto { Email = "ann@example.com", Password = "Password-1" });

        var user = (await Users.GetUserById(id)).Value!;

        Assert.Equal(("Ann", "ann@example.com", null, UserType.User), (user.Name, user.Email, user.Mobile, user.Type));
        Assert.False(user.Account.IsLockedOut || user.Account.IsBanned || user.Account.EmailConfirmed || user.Account.MobileConfirmed);
        Assert.True(DateTime.Now - user.Account.LastLoginTime.DateTime < TimeSpan.FromMinutes(1));
        Assert.Equal(2, user.OrdersCount);
        Assert.True(user.HasAnyActiveSubscription);
    }

    [Fact]
    public async Task GetUserById_of_a_user_without_orders_subscriptions_or_login()
    {
        var id = await _host.RegisterUser("Ann", "ann@example.com");
        _host.Service<SubscriptionAccessorService>().Subscriptions.Add(new(id, DateTime.UtcNow.AddDays(-1)));

        var user = (await Users.GetUserById(id)).Value!;

        Assert.Null(user.Account.LastLoginTime);
        Assert.Equal(0, user.OrdersCount);
        Assert.False(user.HasAnyActiveSubscription);
        // An unknown id gives a failed result carrying this message, not an exception.
        Assert.Equal(["The User 'missing' was not found."], (await Users.GetUserById("missing")).Errors);
    }

    [Fact]
    public async Task The_signed_in_user_changes_its_email_mobile_and_name()
    {
        // The Change calls act on the user whose id is in CurrentUser; the DTOs carry no id.
        _host.CurrentUser.UserId = await _host.RegisterUser("Ann", "ann@example.com");

        Assert.True((await Users.ChangeEmail(new ChangeUserEmailDto { Email = "ann.new@example.com" })).IsSuccess);
        Assert.True((await Users.ChangeMobile(new ChangeUserMobileDto { Mobile = "+15551112222" })).IsSuccess);
        Assert.True((await Users.ChangeName(new ChangeUserNameDto { Name = "Anna" })).IsSuccess);

        var user = (await Users.GetUserById(_host.CurrentUser.UserId)).Value!;
        Assert.Equal(("Anna", "ann.new@example.com", "+15551112222"), (user.Name, user.Email, user.Mobile));
    }

    [Fact]
    public async Task A_changed_email_or_mobile_is_no_longer_confirmed()
    {
        // Both contacts are confirmed through the repository with the version just loaded, so the
        // service changes below start from a confirmed account.
        var id = _host.CurrentUser.UserId = await _host.RegisterUser("Ann", "ann@example.com");
        await Users.ChangeMobile(new ChangeUserMobileDto { Mobile = "+15551112222" });
        var repository = _host.Service<IUserRepository>();
        var user = (await repository.GetByIdAsync(id))!;
        user.ConfirmEmail();
        user.ConfirmMobile();
        await repository.ConcurrencySafeUpdateAsync(user, user.Version);

        await Users.ChangeEmail(new ChangeUserEmailDto { Email = "ann.new@example.com" });
        await Users.ChangeMobile(new ChangeUserMobileDto { Mobile = "+15553334444" });

        var account = (await Users.GetUserById(id)).Value!.Account;
        Assert.False(account.EmailConfirmed);
        Assert.False(account.MobileConfirmed);
    }

    [Fact]
    public async Task Changes_fail_for_a_taken_email_and_for_invalid_values()
    {
        await _host.RegisterUser("Bob", "bob@example.com");
        _host.CurrentUser.UserId = await _host.RegisterUser("Ann", "ann@example.com");

        // Each failing change returns one error and writes nothing; the final read shows the name
        // is still Ann.
        Assert.Equal(["The Email already exists."], (await Users.ChangeEmail(new ChangeUserEmailDto { Email = "bob@example.com" })).Errors);
        Assert.Equal(["The Email is not valid."], (await Users.ChangeEmail(new ChangeUserEmailDto { Email = "ann@" })).Errors);
        Assert.Equal(["The Mobile is not valid."], (await Users.ChangeMobile(new ChangeUserMobileDto { Mobile = "call me" })).Errors);
        Assert.Equal(["The Name field is required."], (await Users.ChangeName(new ChangeUserNameDto { Name = "" })).Errors);
        Assert.Equal("Ann", (await Users.GetUserById(_host.CurrentUser.UserId)).Value!.Name);
    }

    [Fact]
    public async Task SearchUsers_and_GetUsersCount_leave_operators_out()
    {
        // The pauses give the three users distinct creation times. Descending order is then Carol,
        // Bob, Ann, so page 2 of size 1 is Bob.
        var ann = await _host.RegisterUser("Ann", "ann@example.com");
        await Task.Delay(5);
        var bob = await _host.RegisterUser("Bob", "bob@example.com");
        await Task.Delay(5);
        await _host.RegisterUser("Carol", "carol@example.com");
        _host.Service<OrderAccessorService>().Orders.Add(new(bob, true));
        _host.Service<SubscriptionAccessorService>().Subscriptions.Add(new(bob, DateTime.UtcNow.AddDays(1)));
        // The ban is made with the seeded admin as the current user.
        _host.CurrentUser.UserId = await _host.AdminId();
        await _host.Service<IAccountService>().SetUserIsBanned(ann, true);

        var all = (await Users.SearchUsers(new SearchUsersInputDto { SortOrder = SortOrder.Descending, PageNumber = 2, RecordsPerPage = 1 })).Value!;
        var banned = (await Users.SearchUsers(new SearchUsersInputDto { Filter = UserFilter.Banned })).Value!;
        var term = (await Users.SearchUsers(new SearchUsersInputDto { Term = "BOB" })).Value!;
        // A from bound a minute in the future matches nobody.
        var dated = (await Users.SearchUsers(new SearchUsersInputDto { FromDateTime = DateTime.UtcNow.AddMinutes(1) })).Value!;

        // TotalRecords is 3, not 4, so the admin operator is left out, as it is by GetUsersCount
        // below.
        Assert.Equal(3, all.TotalRecords);
        var second = Assert.Single(all.Items);
        // Bob's single order and his active subscription also appear in search results.
        Assert.Equal(("Bob", 1L, true), (second.Name, second.OrdersCount, second.HasAnyActiveSubscription));
        Assert.Equal(["Ann"], banned.Items.Select(u => u.Name));
        Assert.Equal((1L, "Bob"), (term.TotalRecords, term.Items.Single().Name));
        Assert.Equal(0, dated.TotalRecords);
        Assert.Equal(3, (await Users.GetUsersCount()).Value);
    }

    [Fact]
    public async Task The_user_accessor_answers_other_modules()
    {
        var accessor = _host.Service<IUserAccessorService>();
        var id = await _host.RegisterUser("Ann", "ann@example.com");

        // GetUserById returns null for an unknown id, GetEmailByUserId and GetUserIdByEmail throw
        // DomainException, and the IfExists variants return an empty string instead.
        Assert.Equal(("Ann", "ann@example.com"), ((await accessor.GetUserById(id))!.Name, (await accessor.GetUserById(id))!.Email));
        Assert.Null(await accessor.GetUserById("missing"));
        Assert.Equal("ann@example.com", await accessor.GetEmailByUserId(id));
        Assert.Equal("The User 'missing' was not found.", (await Assert.ThrowsAsync<DomainException>(() => accessor.GetEmailByUserId("missing"))).Message);
        Assert.Equal("", await accessor.GetEmailByUserIdIfExists("missing"));
        Assert.Equal("ann@example.com", await accessor.GetEmailByUserIdIfExists(id));
        Assert.Equal(id, await accessor.GetUserIdByEmail("ann@example.com"));
        await Assert.ThrowsAsync<DomainException>(() => accessor.GetUserIdByEmail("nobody@example.com"));
        Assert.Equal("", await accessor.GetUserIdByEmailIfExists("nobody@example.com"));
        Assert.Equal(id, await accessor.GetUserIdByEmailIfExists("ann@example.com"));
        // admin counts the seeded operator; editor gives 0 because nobody in this test holds that
        // role.
        Assert.Equal(1, await accessor.OperatorsCountByRole("admin"));
        Assert.Equal(0, await accessor.OperatorsCountByRole("editor"));
    }
}
