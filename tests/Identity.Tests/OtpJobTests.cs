/*
 * Sends and verifies one-time codes through IOtpService for a single user, Ann, who has an e-mail
 * and a mobile number. The Send helper registers Ann on its first call, sets her as CurrentUser,
 * adds her mobile and keeps her id in _userId; later calls reuse it. The plain codes are read back
 * with LastCode from the recorded e-mail or SMS, then passed to VerifyOtp. Outcomes are checked
 * both on the returned result and on the stored User.
 */
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Otps;
using SeldeLia.DevKit.Identity.Dtos.Users;
using SeldeLia.DevKit.Identity.Resources;
using SeldeLia.DevKit.Identity.Services.Account;
using SeldeLia.DevKit.Identity.Services.Otps;
using SeldeLia.DevKit.Identity.Services.Users;

namespace Identity.Tests;

/// <summary>
/// Sending and verifying one-time codes through IOtpService.
/// </summary>
public class OtpJobTests : IDisposable
{
    private const string EMAIL = "ann@example.com";
    private const string MOBILE = "+15551112222";

    private readonly TestHost _host = new();
    /// <summary>
    /// Empty until the first Send registers the user.
    /// </summary>
    private string _userId = string.Empty;

    public void Dispose() => _host.Dispose();

    private IOtpService Otps => _host.Service<IOtpService>();

    private async Task<User> Stored() => (await _host.Service<IUserRepository>().GetByIdAsync(_userId))!;

    private async Task<string> Send(string contact, OtpType type = OtpType.Confirmation)
    {
        // Only the first call registers the user, so repeated sends go to the same user.
        if (_userId == string.Empty)
        {
            // CurrentUser must be set before ChangeMobile, which acts on the current user.
            _host.CurrentUser.UserId = _userId = await _host.RegisterUser("Ann", EMAIL);
            await _host.Service<IUserService>().ChangeMobile(new ChangeUserMobileDto { Mobile = MOBILE });
        }

        var input = SendOtpDto.Create(_userId, contact);
        // A TwoFactor type goes to SendTwoFactorOtp; every other type goes to SendConfirmationOtp.
        var result = type == OtpType.TwoFactor ? await Otps.SendTwoFactorOtp(input) : await Otps.SendConfirmationOtp(input);
        Assert.True(result.IsSuccess, string.Join(" ", result.Errors));
        // Returns the id of the stored code, which VerifyOtp and GetOtpById take.
        return result.Value!.EntityId;
    }

    [Fact]
    public async Task A_confirmation_code_for_the_email_goes_by_email_and_confirms_it()
    {
        var otpId = await Send(EMAIL);
        var email = _host.Emails.Sent[^1];
        Assert.Equal((EMAIL, "Confirm your e-mail"), (email.To, email.Subject));

        // Verifying a confirmation code also logs the user in, so LastLoginTime is set below.
        var result = await Otps.VerifyOtp(otpId, new VerifyOtpDto { Password = _host.LastCode(EMAIL) });

        Assert.Equal(LoginStatus.Success, result.Value!.LoginStatus);
        // Only the contact the code was sent to is confirmed; the mobile stays unconfirmed.
        Assert.True(result.Value.User.Account.EmailConfirmed);
        var user = await Stored();
        Assert.True(user.Account.EmailConfirmed);
        Assert.False(user.Account.MobileConfirmed);
        Assert.True(user.GetOtpById(otpId)!.IsUsed);
        Assert.NotNull(user.Account.LastLoginTime);
    }

    [Fact]
    public async Task A_confirmation_code_for_the_mobile_goes_by_sms_and_confirms_it()
    {
        // A contact starting with '+' gets its code by SMS, and no confirmation e-mail is sent.
        var otpId = await Send(MOBILE);
        var code = _host.LastCode(MOBILE);
        Assert.Equal($"Shop & Co mobile code: {code}", _host.Sms.Sent[^1].Message);
        Assert.DoesNotContain(_host.Emails.Sent, e => e.Subject == "Confirm your e-mail");

        Assert.True((await Otps.VerifyOtp(otpId, new VerifyOtpDto { Password = code })).IsSuccess);

        var user = await Stored();
        Assert.True(user.Account.MobileConfirmed);
        Assert.False(user.Account.EmailConfirmed);
    }

    [Fact]
    public async Task A_two_factor_code_clears_the_two_factor_state()
    {
        // Sending a two-factor code moves the account to CodeVerificationPending.
        var otpId = await Send(EMAIL, OtpType.TwoFactor);
        Assert.Equal("Sign-in code", _host.Emails.Sent[^1].Subject);
        Assert.Equal(TwoFactorState.CodeVerificationPending, (await Stored()).Account.TwoFactorState);

        var result = await Otps.VerifyOtp(otpId, new VerifyOtpDto { Password = _host.LastCode(EMAIL) });

        // Verifying returns the state to None and, unlike a confirmation code, leaves the e-mail
        // unconfirmed.
        Assert.Equal(TwoFactorState.None, result.Value!.User.Account.TwoFactorState);
        Assert.Equal(TwoFactorState.None, (await Stored()).Account.TwoFactorState);
        Assert.False((await Stored()).Account.EmailConfirmed);
    }

    [Fact]
    public async Task A_code_goes_only_to_the_users_own_contacts()
    {
        // Leaves one active, unused code on the user.
        await Send(EMAIL);

        // The contact belongs to no part of this user's account, so nothing is sent.
        var result = await Otps.SendTwoFactorOtp(SendOtpDto.Create(_userId, "bob@example.com"));
        // Refused because a code is still active, even though it was sent to a different contact.
        var again = await Otps.SendConfirmationOtp(SendOtpDto.Create(_userId, MOBILE));

        Assert.Equal(["The contact bob@example.com does not belong to this user."], result.Errors);
        Assert.Equal([IdentityResource.User_Already_Has_An_Active_Otp], again.Errors);
    }

    [Fact]
    public async Task A_used_code_fails_as_used()
    {
        var otpId = await Send(EMAIL);
        var code = _host.LastCode(EMAIL);
        await Otps.VerifyOtp(otpId, new VerifyOtpDto { Password = code });

        Assert.Equal([IdentityResource.Otp_Has_Been_Used], (await Otps.VerifyOtp(otpId, new VerifyOtpDto { Password = code })).Errors);
    }

    [Fact]
    public async Task A_wrong_code_fails_and_counts_toward_the_lockout()
    {
        var otpId = await Send(EMAIL);
        // Picks a code certain to differ from the real one: "1111" if the real code is "0000",
        // otherwise "0000".
        var wrong = _host.LastCode(EMAIL) == "0000" ? "1111" : "0000";

        // Each wrong code counts as a failed attempt, and all four, the locking one included,
        // still report an invalid code.
        for (var i = 0; i < 4; i++)
            Assert.Equal([IdentityResource.Otp_Is_Invalid], (await Otps.VerifyOtp(otpId, new VerifyOtpDto { Password = wrong })).Errors);

        // Four wrong codes lock the account, the same limit as wrong passwords, and the lock then
        // blocks password login too.
        Assert.True((await Stored()).Account.IsLocked());
        Assert.Equal([IdentityResource.User_Is_Locked_Out],
            (await _host.Service<IAccountService>().Login(new UserLoginDto { Email = EMAIL, Password = "Password-1" })).Errors);
    }

    [Fact]
    public async Task GetOtpById_returns_the_codes_owner_contact_and_type()
    {
        var otpId = await Send(MOBILE, OtpType.TwoFactor);

        var otp = (await Otps.GetOtpById(otpId)).Value!;

        // The code carries its owner's id, the contact it went to and its type.
        Assert.Equal((otpId, _userId, MOBILE, OtpType.TwoFactor), (otp.Id, otp.UserId, otp.Contact, otp.Type));
        // An unknown id gives a not-found error naming that id.
        Assert.Equal(["The One-time code 'missing' was not found."], (await Otps.GetOtpById("missing")).Errors);
    }
}
