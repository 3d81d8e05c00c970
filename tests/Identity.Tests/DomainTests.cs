/*
 * Tests the Account, Password and Otp domain rules directly, using a real PasswordService over
 * EncryptionService and no host or database. Broken rules are thrown as DomainException, and the
 * tests compare its Message text. The last tests use a password service that always returns an
 * empty hash, and show that AddIdentityModule with an empty configuration adds no services.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Identity;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Infrastructure;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Infrastructure.Services;

namespace Identity.Tests;

/// <summary>
/// The account, password and code rules, with no database.
/// </summary>
public class DomainTests
{
    /// <summary>
    /// Each test gets its own instance; the service only hashes and salts, so sharing it within a
    /// test is harmless.
    /// </summary>
    private readonly IPasswordService _passwordService = new PasswordService(new EncryptionService());

    [Fact]
    public void A_password_under_eight_characters_is_refused()
    {
        // Seven characters is refused and eight is accepted, so eight is the inclusive minimum.
        var exception = Assert.Throws<DomainException>(() => Account.CreateWithPassword(_passwordService, "1234567"));
        Assert.Equal("The password must be at least 8 characters long.", exception.Message);
        Assert.NotNull(Account.CreateWithPassword(_passwordService, "12345678"));
    }

    [Fact]
    public void The_fourth_failed_attempt_locks_and_unlock_clears_the_count()
    {
        var account = Account.CreateWithPassword(_passwordService, "Password-1");
        // Each Lockout call counts one failed attempt; three calls still leave the account
        // unlocked.
        for (var i = 0; i < 3; i++)
            account.Lockout();
        Assert.False(account.IsLocked());

        // The fourth call crosses the limit and locks the account.
        account.Lockout();
        Assert.True(account.IsLocked());

        // Unlock both lifts the lock and resets the failed count to 0.
        account.Unlock();
        Assert.False(account.IsLocked());
        Assert.Equal(0, account.FailedLoginAttempts);
    }

    [Fact]
    public void Locked_and_banned_accounts_are_refused_before_the_password_is_checked()
    {
        var locked = Account.CreateWithPassword(_passwordService, "Password-1");
        for (var i = 0; i < 4; i++)
            locked.Lockout();
        // The lock is checked before the password, so even the correct password gets the
        // locked-out error.
        Assert.Equal(IdentityResource.User_Is_Locked_Out,
            Assert.Throws<DomainException>(() => locked.ValidatePassword(_passwordService, "Password-1")).Message);

        var banned = Account.CreateWithPassword(_passwordService, "Password-1");
        banned.SetIsBanned(true);
        // A ban is likewise checked before the password.
        Assert.Equal(IdentityResource.User_Is_Banned,
            Assert.Throws<DomainException>(() => banned.ValidatePassword(_passwordService, "Password-1")).Message);
    }

    [Fact]
    public void A_wrong_password_fails_with_its_own_error()
    {
        var account = Account.CreateWithPassword(_passwordService, "Password-1");
        // The correct password passes without throwing; only the wrong one fails.
        account.ValidatePassword(_passwordService, "Password-1");
        Assert.Equal(IdentityResource.User_Password_Is_Wrong,
            Assert.Throws<DomainException>(() => account.ValidatePassword(_passwordService, "Password-2")).Message);
    }

    [Fact]
    public void A_used_code_and_a_wrong_code_each_fail_with_their_own_error()
    {
        // The code "1234" is hashed; "4321" is refused as invalid and does not use up the code.
        var otp = Otp.Create(_passwordService, "1234", "ann@example.com", OtpType.Confirmation);
        Assert.Equal(IdentityResource.Otp_Is_Invalid,
            Assert.Throws<DomainException>(() => otp.Validate(_passwordService, "4321")).Message);

        // Validate alone does not mark the code used; only SetAsUsed does, and after that even the
        // right code is refused.
        otp.Validate(_passwordService, "1234");
        otp.SetAsUsed();
        Assert.Equal(IdentityResource.Otp_Has_Been_Used,
            Assert.Throws<DomainException>(() => otp.Validate(_passwordService, "1234")).Message);
    }

    [Fact]
    public void A_password_with_a_salt_but_no_hash_is_refused_and_both_empty_is_not()
    {
        // A salt with an empty hash counts as a missing password and gives the required-field
        // error.
        var exception = Assert.Throws<DomainException>(() => Password.Create(new NoHashPasswordService(), "Password-1"));
        Assert.Equal("The Password field is required.", exception.Message);

        // An empty password matches no input, not even the empty string.
        var empty = Password.CreateEmpty();
        Assert.False(empty.IsValid(_passwordService, ""));
    }

    [Fact]
    public void AddIdentityModule_registers_nothing_because_the_licence_check_refuses()
    {
        var services = new ServiceCollection();
        // An empty configuration is passed, and the collection must stay empty afterwards.
        services.AddIdentityModule(new ConfigurationBuilder().Build());
        Assert.Empty(services);
    }

    /// <summary>
    /// Returns a fixed salt and an empty hash for any password, the case Password.Create refuses.
    /// </summary>
    private class NoHashPasswordService : IPasswordService
    {
        public string CreatePasswordSalt(int size) => "salt";
        public string CreatePasswordHash(string password, string salt) => string.Empty;
    }
}
