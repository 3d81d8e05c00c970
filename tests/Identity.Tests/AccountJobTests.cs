/*
 * Drives the account service end to end through a fresh TestHost: registration, password login and
 * lockout, passwordless login, password reset and change, two-factor and banning. Each test calls
 * IAccountService, and sometimes IUserService or IUserAccessorService. It then reads the stored
 * User back through IUserRepository and checks the e-mails and SMS messages the host recorded.
 * Settings on _host.Settings are changed partway through some tests, so whether a setting is
 * changed before or after a call decides the outcome. Actions on another user, such as banning,
 * need CurrentUser set to the admin first.
 */
using System.Net;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Users;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Identity.Services.Account;
using SeldeLia.DevKit.Identity.Services.Users;

namespace Identity.Tests;

/// <summary>
/// The account jobs, from IAccountService to the MongoDB stand-in and out to the mail and SMS
/// stand-ins.
/// </summary>
public class AccountJobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test gets its own host and its own
    /// stored users, settings and sent messages.
    /// </summary>
    private readonly TestHost _host = new();

    /// <summary>
    /// xUnit calls this after each test, releasing the host built for it.
    /// </summary>
    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Resolved from the host on every use, so no service instance is kept in this class.
    /// </summary>
    private IAccountService Account => _host.Service<IAccountService>();

    /// <summary>
    /// Failures such as a wrong password or a locked account come back as Errors on the Result
    /// rather than as exceptions, which is what the assertions below compare.
    /// </summary>
    private Task<SeldeLia.DevKit.Core.Helpers.Result<GetAuthenticationDto>> Login(string email, string password) =>
        Account.Login(new UserLoginDto { Email = email, Password = password });

    /// <summary>
    /// The null-forgiving operator means the helper is only meant for e-mails that were registered;
    /// a missing user comes back as null.
    /// </summary>
    private async Task<User> Stored(string email) => (await _host.Service<IUserRepository>().GetByEmailAsync(email))!;

    [Fact]
    public async Task Register_stores_a_plain_user_and_sends_a_welcome_email()
    {
        // The name contains '<', so the test can check that the welcome body HTML-encodes it.
        var result = await Account.RegisterUser(new RegisterUserDto { Name = "Ann <3", Email = "ann@example.com", Password = "Password-1" });

        Assert.True(result.IsSuccess);
        Assert.Equal(LoginStatus.Success, result.Value!.LoginStatus);
        Assert.Equal("ann@example.com", result.Value.User.Email);
        Assert.Equal(UserType.User, (await Stored("ann@example.com")).Type);
        var welcome = Assert.Single(_host.Emails.Sent);
        // The expected body encodes the name with WebUtility.HtmlEncode, so "Ann <3" must appear
        // encoded and the message must be flagged as HTML.
        Assert.Equal(("ann@example.com", "Welcome to Shop & Co", $"Hello {WebUtility.HtmlEncode("Ann <3")} (ann@example.com)", true),
            (welcome.To, welcome.Subject, welcome.Body, welcome.IsBodyHtml));
    }

    [Fact]
    public async Task Both_registrations_report_a_welcome_email_the_mail_server_refuses()
    {
        // A separate host whose IEmailService throws on every send; the using statement disposes
        // it together with the test, alongside the unused _host.
        using var host = new TestHost(s => s.AddSingleton<IEmailService, RefusingEmailService>());
        var account = host.Service<IAccountService>();

        // A mail failure is not turned into a Result error: the exception escapes from both the
        // password registration and the passwordless one.
        await Assert.ThrowsAsync<InvalidOperationException>(() =>
            account.RegisterUser(new RegisterUserDto { Name = "Ann", Email = "ann@example.com", Password = "Password-1" }));
        await Assert.ThrowsAsync<InvalidOperationException>(() => account.LoginOrRegisterWithoutPassword("bob@example.com", "Bob"));
    }

    private class RefusingEmailService : IEmailService
    {
        public async Task Send(string to, string subject, string body, bool isBodyHtml)
        {
            // Suspends once before throwing, so the failure arrives through the awaited task after
            // a real asynchronous step.
            await Task.Yield();
            throw new InvalidOperationException("The mail server refused the message.");
        }
    }

    [Fact]
    public async Task Register_sends_no_welcome_email_when_it_is_turned_off()
    {
        // Changed before either registration, so both paths run with welcome mails off.
        _host.Settings.Identity.SendWelcomeEmailOnRegister = false;

        await _host.RegisterUser("Ann", "ann@example.com");
        // The accessor path registers with its own arguments; its EntityId must match the stored
        // user's Id.
        var accessorResult = await _host.Service<IUserAccessorService>().RegisterUser("Bob", "bob@example.com", "Password-1");

        Assert.True(accessorResult.IsSuccess);
        Assert.Equal(accessorResult.Value!.EntityId, (await Stored("bob@example.com")).Id);
        Assert.Empty(_host.Emails.Sent);
    }

    [Fact]
    public async Task Register_under_forced_confirmation_sends_a_confirmation_code()
    {
        // Confirmation is forced and welcome mails are turned off, so the confirmation mail is the
        // only message and Assert.Single can pick it out.
        _host.Settings.Identity.ForceEmailConfirmationOnRegister = true;
        _host.Settings.Identity.SendWelcomeEmailOnRegister = false;

        var result = await Account.RegisterUser(new RegisterUserDto { Name = "Ann", Email = "ann@example.com", Password = "Password-1" });

        Assert.Equal(LoginStatus.EmailConfirmationIsRequired, result.Value!.LoginStatus);
        // The code is tied to the registered e-mail and typed as a confirmation code.
        Assert.Equal(("ann@example.com", OtpType.Confirmation), (result.Value.Otp.Contact, result.Value.Otp.Type));
        var email = Assert.Single(_host.Emails.Sent);
        Assert.Equal("Confirm your e-mail", email.Subject);
        // The body carries the plain code, always exactly four digits.
        Assert.Matches(@"^Confirmation code: \d{4}$", email.Body);
    }

    [Fact]
    public async Task Register_refuses_a_taken_email_a_short_password_and_a_missing_field()
    {
        // The host helper registers with the password "Password-1", which later logins in this
        // class rely on.
        await _host.RegisterUser("Ann", "ann@example.com");

        var taken = await Account.RegisterUser(new RegisterUserDto { Name = "Other", Email = "ann@example.com", Password = "Password-1" });
        // Seven characters is one short of the eight-character minimum, so this fails even through
        // IUserService.
        var shortPassword = await _host.Service<IUserService>().RegisterUser(new RegisterUserDto { Name = "Bob", Email = "bob@example.com", Password = "1234567" });
        // Name is missing and "bob@example" has no dot in its domain, so both errors are reported
        // together, Name first.
        var missing = await Account.RegisterUser(new RegisterUserDto { Email = "bob@example", Password = "Password-1" });

        Assert.Equal(["The Email already exists."], taken.Errors);
        Assert.Equal(["The password must be at least 8 characters long."], shortPassword.Errors);
        Assert.Equal(["The Name field is required.", "The Email is not valid."], missing.Errors);
        // None of the refused registrations stored bob.
        Assert.Null(await _host.Service<IUserRepository>().GetByEmailAsync("bob@example.com"));
    }

    [Fact]
    public async Task Login_with_the_right_password_succeeds_and_sets_the_last_login_time()
    {
        await _host.RegisterUser("Ann", "ann@example.com");
        // Registration leaves LastLoginTime unset, so the non-null value checked below can only
        // come from Login.
        Assert.Null((await Stored("ann@example.com")).Account.LastLoginTime);

        var result = await Login("ann@example.com", "Password-1");

        Assert.Equal(LoginStatus.Success, result.Value!.LoginStatus);
        Assert.NotNull((await Stored("ann@example.com")).Account.LastLoginTime);
    }

    [Fact]
    public async Task The_fourth_wrong_password_locks_the_account()
    {
        await _host.RegisterUser("Ann", "ann@example.com");

        // Each of the first three wrong passwords reports a wrong password and leaves the account
        // unlocked.
        for (var i = 0; i < 3; i++)
            Assert.Equal([IdentityResource.User_Password_Is_Wrong], (await Login("ann@example.com", "Wrong-password")).Errors);
        Assert.False((await Stored("ann@example.com")).Account.IsLocked());
        // The fourth wrong attempt locks the account; its own result is not checked here.
        await Login("ann@example.com", "Wrong-password");

        // Once locked, even the right password is refused, with the lockout error instead of a
        // password error.
        Assert.Equal([IdentityResource.User_Is_Locked_Out], (await Login("ann@example.com", "Password-1")).Errors);
        // The same lock is visible through IUserService as IsLockedOut on the returned account.
        Assert.True((await _host.Service<IUserService>().GetUserById((await Stored("ann@example.com")).Id)).Value!.Account.IsLockedOut);
    }

    [Fact]
    public async Task A_successful_login_clears_the_failed_attempts()
    {
        await _host.RegisterUser("Ann", "ann@example.com");
        await Login("ann@example.com", "Wrong-password");
        await Login("ann@example.com", "Password-1");

        // One failed attempt raised the count to 1, and the successful login reset it to 0.
        Assert.Equal(0, (await Stored("ann@example.com")).Account.FailedLoginAttempts);
    }

    [Fact]
    public async Task Login_with_an_unknown_email_fails_as_not_found()
    {
        Assert.Equal(["The User 'nobody@example.com' was not found."], (await Login("nobody@example.com", "Password-1")).Errors);
    }

    [Fact]
    public async Task Login_with_an_unconfirmed_email_under_forced_confirmation_sends_a_code()
    {
        await _host.RegisterUser("Ann", "ann@example.com");
        // Turned on only after registration, so registration sent no code; the login is what sends
        // it.
        _host.Settings.Identity.ForceEmailConfirmationOnRegister = true;

        var result = await Login("ann@example.com", "Password-1");

        Assert.Equal(LoginStatus.EmailConfirmationIsRequired, result.Value!.LoginStatus);
        // The login stored exactly one code on the user, the same one it returned.
        Assert.Equal(result.Value.Otp.Id, Assert.Single((await Stored("ann@example.com")).Otps).Id);
        // [^1] takes the newest mail, which comes after the welcome mail.
        Assert.Equal("Confirm your e-mail", _host.Emails.Sent[^1].Subject);
    }

    [Fact]
    public async Task Login_with_two_factor_enabled_asks_for_the_second_factor()
    {
        var id = await _host.RegisterUser("Ann", "ann@example.com");
        // This turns two-factor on for the user only; the global EnableTwoFactor setting is still
        // off.
        Assert.True((await Account.SetUserTwoFactor(id, true)).IsSuccess);

        // With the global setting off, the user's flag alone does not change the login result.
        Assert.Equal(LoginStatus.Success, (await Login("ann@example.com", "Password-1")).Value!.LoginStatus);
        _host.Settings.Identity.EnableTwoFactor = true;
        var result = await Login("ann@example.com", "Password-1");

        Assert.Equal(LoginStatus.TwoFactorAuthenticationIsRequired, result.Value!.LoginStatus);
        // Login only moves the account to CodeSendingPending; sending the code is a separate step.
        Assert.Equal(TwoFactorState.CodeSendingPending, (await Stored("ann@example.com")).Account.TwoFactorState);

        // Turning the user's flag off gives a plain success again, even with the global setting
        // still on.
        await Account.SetUserTwoFactor(id, false);
        Assert.Equal(LoginStatus.Success, (await Login("ann@example.com", "Password-1")).Value!.LoginStatus);
    }

    [Fact]
    public async Task LoginOrRegisterWithoutPassword_registers_a_new_email_and_logs_it_in()
    {
        // An unknown e-mail is registered on the spot and logged in within the same call.
        var result = await Account.LoginOrRegisterWithoutPassword("ann@example.com", "Ann");

        Assert.Equal(LoginStatus.Success, result.Value!.LoginStatus);
        var user = await Stored("ann@example.com");
        Assert.True(user.Account.EmailConfirmed);
        // No password hash is stored, so the password login below must fail.
        Assert.Equal(string.Empty, user.Account.Password.Hash);
        Assert.NotNull(user.Account.LastLoginTime);
        Assert.False((await Login("ann@example.com", "Password-1")).IsSuccess);

        // A second call finds the same user instead of registering a new one, so the count stays
        // at 1.
        Assert.Equal(LoginStatus.Success, (await Account.LoginOrRegisterWithoutPassword("ann@example.com", "Ann")).Value!.LoginStatus);
        Assert.Equal(1, await _host.Service<IUserRepository>().GetUsersCount());
    }

    [Fact]
    public async Task LoginOrRegisterWithoutPassword_refuses_a_banned_user_and_registers_none_when_turned_off()
    {
        var id = await _host.RegisterUser("Ann", "ann@example.com");
        // The admin performs the ban, because banning one's own id is refused.
        _host.CurrentUser.UserId = await _host.AdminId();
        await Account.SetUserIsBanned(id, true);

        Assert.Equal([IdentityResource.User_Is_Banned], (await Account.LoginOrRegisterWithoutPassword("ann@example.com", "Ann")).Errors);

        // With registration off, an unknown e-mail gives a not-found error instead of a new
        // account.
        _host.Settings.Identity.EnableRegister = false;
        Assert.Equal(["The User 'bob@example.com' was not found."], (await Account.LoginOrRegisterWithoutPassword("bob@example.com", "Bob")).Errors);
    }

    /// <summary>
    /// Runs once with the e-mail and once with the mobile number, which the test gives the same
    /// user.
    /// </summary>
    [Theory]
    [InlineData("ann@example.com")]
    [InlineData("+15551112222")]
    public async Task ResetUserPassword_sends_a_new_password_to_the_contact(string contact)
    {
        _host.CurrentUser.UserId = await _host.RegisterUser("Ann", "ann@example.com");
        // ChangeMobile acts on CurrentUser, which was set on the line before.
        await _host.Service<IUserService>().ChangeMobile(new ChangeUserMobileDto { Mobile = "+15551112222" });

        var result = await Account.ResetUserPassword(new ResetUserPasswordDto { Contact = contact });

        Assert.Equal($"A new password has been sent to {contact}.", result.Value!.Message);
        // LastCode reads the newest secret sent to the contact; a new password is eight letters or
        // digits.
        var password = _host.LastCode(contact);
        Assert.Matches("^[A-Za-z0-9]{8}$", password);
        // A leading '+' marks a mobile number, which gets the password by SMS; other contacts get
        // an e-mail.
        if (contact.StartsWith('+'))
            Assert.Equal($"Shop & Co password: {password}", _host.Sms.Sent[^1].Message);
        else
            Assert.Equal("Your new password", _host.Emails.Sent[^1].Subject);
        // The reset replaces the old password, so only the sent one works.
        Assert.False((await Login("ann@example.com", "Password-1")).IsSuccess);
        Assert.True((await Login("ann@example.com", password)).IsSuccess);
    }

    [Fact]
    public async Task ResetUserPassword_for_an_unknown_contact_fails_as_not_found()
    {
        var result = await Account.ResetUserPassword(new ResetUserPasswordDto { Contact = "nobody@example.com" });

        Assert.Equal(["The User 'nobody@example.com' was not found."], result.Errors);
    }

    [Fact]
    public async Task ChangeUserPassword_checks_the_old_password_of_the_signed_in_user()
    {
        // ChangeUserPassword takes no user id and acts on CurrentUser.
        _host.CurrentUser.UserId = await _host.RegisterUser("Ann", "ann@example.com");

        // The wrong old password is refused and changes nothing, so the following call still uses
        // "Password-1" as the old password.
        var wrong = await Account.ChangeUserPassword(new ChangeUserPasswordDto { OldPassword = "Wrong-password", NewPassword = "Password-2" });
        var right = await Account.ChangeUserPassword(new ChangeUserPasswordDto { OldPassword = "Password-1", NewPassword = "Password-2" });

        Assert.Equal([IdentityResource.User_Password_Is_Wrong], wrong.Errors);
        Assert.True(right.IsSuccess);
        Assert.False((await Login("ann@example.com", "Password-1")).IsSuccess);
        Assert.True((await Login("ann@example.com", "Password-2")).IsSuccess);
    }

    [Fact]
    public async Task A_banned_user_cannot_log_in_and_an_unbanned_one_can()
    {
        var id = await _host.RegisterUser("Ann", "ann@example.com");
        _host.CurrentUser.UserId = await _host.AdminId();

        // The admin is CurrentUser and the target is another user, so the ban succeeds.
        Assert.True((await Account.SetUserIsBanned(id, true)).IsSuccess);
        Assert.Equal([IdentityResource.User_Is_Banned], (await Login("ann@example.com", "Password-1")).Errors);

        // Lifting the ban lets the same password log in again.
        await Account.SetUserIsBanned(id, false);
        Assert.True((await Login("ann@example.com", "Password-1")).IsSuccess);
    }

    [Fact]
    public async Task Banning_oneself_fails()
    {
        var id = await _host.RegisterUser("Ann", "ann@example.com");
        // CurrentUser is the ban target itself.
        _host.CurrentUser.UserId = id;

        Assert.Equal([IdentityResource.Self_Ban_Is_Not_Allowed], (await Account.SetUserIsBanned(id, true)).Errors);
        // The refused self-ban leaves the stored flag false.
        Assert.False((await Stored("ann@example.com")).Account.IsBanned);
    }
}
