using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Domain.Entities;

namespace SeldeLia.DevKit.Identity.Domain.Users;

/// <summary>
/// A user or operator with its account, roles and one-time codes, stored as one document.
/// </summary>
public sealed class User : AggregateRoot
{
    private User(UserType type, string name, Account account)
    {
        Type = type;
        Name = name;
        Account = account;
        Roles = new List<string>();
        Otps = new List<Otp>();
    }

    public string Name { get; private set; }
    public string Email { get; private set; } = null!;
    public string? Mobile { get; private set; }
    public UserType Type { get; private set; }
    public Account Account { get; private set; }
    public List<string> Roles { get; private set; }
    public List<Otp> Otps { get; private set; }

    public static User RegisterUser(IUserRepository userRepository, IPasswordService passwordService, string email, string password, string name)
    {
        return Register(userRepository, UserType.User, email, name, () => Account.CreateWithPassword(passwordService, password));
    }

    public static User RegisterOperator(IUserRepository userRepository, IPasswordService passwordService, string email, string password, string name)
    {
        return Register(userRepository, UserType.Operator, email, name, () => Account.CreateWithPassword(passwordService, password));
    }

    /// <summary>
    /// The account has no password; UserRegisteredWithoutPassword is raised.
    /// </summary>
    public static User RegisterUserWithoutPassword(IUserRepository userRepository, string email, string name)
    {
        var user = Register(userRepository, UserType.User, email, name, Account.CreateWithoutPassword);
        user.AddDomainEvent(new UserRegisteredWithoutPassword(user.Email, user.Name));
        return user;
    }

    private static User Register(IUserRepository userRepository, UserType type, string email, string name, Func<Account> createAccount)
    {
        if (name.IsNullOrEmptyOrWhiteSpace())
            throw UserExceptions.NameIsRequired();

        var user = new User(type, name, createAccount());
        user.ChangeEmail(userRepository, email);
        return user;
    }

    /// <summary>
    /// A changed e-mail is no longer confirmed.
    /// </summary>
    public void ChangeEmail(IUserRepository userRepository, string email)
    {
        if (email.IsNullOrEmptyOrWhiteSpace())
            throw UserExceptions.EmailIsRequired();
        if (!new ValidateEmailAttribute().IsValid(email))
            throw UserExceptions.EmailIsNotValid();
        if (!userRepository.EmailIsUnique(Id, email))
            throw UserExceptions.EmailMustBeUnique();

        Email = email;
        Account.SetEmailConfirmed(false);
    }

    /// <summary>
    /// A changed mobile is no longer confirmed.
    /// </summary>
    public void ChangeMobile(IUserRepository userRepository, string mobile)
    {
        if (mobile.IsNullOrEmptyOrWhiteSpace() || !new ValidateMobileAttribute().IsValid(mobile))
            throw UserExceptions.MobileIsNotValid();
        if (!userRepository.MobileIsUnique(Id, mobile))
            throw UserExceptions.MobileMustBeUnique();

        Mobile = mobile;
        Account.SetMobileConfirmed(false);
    }

    public void ChangeName(IUserRepository userRepository, string name)
    {
        if (name.IsNullOrEmptyOrWhiteSpace())
            throw UserExceptions.NameIsRequired();

        Name = name;
    }

    public void ConfirmEmail() => Account.SetEmailConfirmed(true);

    public void ConfirmMobile() => Account.SetMobileConfirmed(true);

    public void AddRole(string role)
    {
        if (!Roles.Contains(role))
            Roles.Add(role);
    }

    public void UpdateRoles(List<string> roles) => Roles = roles.ToList();

    public void UpdateRoleName(string oldRoleName, string newRoleName) =>
        Roles = Roles.Select(r => r == oldRoleName ? newRoleName : r).Distinct().ToList();

    public void ValidatePassword(IPasswordService passwordService, string password) => Account.ValidatePassword(passwordService, password);

    public void ChangePassword(IPasswordService passwordService, string password) => Account.ChangePassword(passwordService, password);

    public void ResetPassword(IPasswordService passwordService, string password) => Account.ResetPassword(passwordService, password);

    public void Lockout() => Account.Lockout();

    public void Unlock() => Account.Unlock();

    public void Ban() => Account.SetIsBanned(true);

    public void Unban() => Account.SetIsBanned(false);

    public void EnableTwoFactor() => Account.SetTwoFactorEnabled(true);

    public void DisableTwoFactor() => Account.SetTwoFactorEnabled(false);

    public void SetTwoFactorState(TwoFactorState twoFactorState) => Account.SetTwoFactorState(twoFactorState);

    public void SetLastLoginTimeToNow() => Account.SetLastLoginTimeToNow();

    /// <summary>
    /// A code goes only to the user's own e-mail or mobile, and a user holds at most one active
    /// code of each type. OtpCreated carries the plain code to the handlers that send it.
    /// </summary>
    public Otp CreateOtp(IPasswordService passwordService, string password, string contact, OtpType type)
    {
        if (password.IsNullOrEmptyOrWhiteSpace())
            throw UserExceptions.OtpPasswordIsRequired();

        var otp = Otp.Create(passwordService, password, contact, type);

        ContactType contactType;
        if (contact == Email)
            contactType = ContactType.Email;
        else if (contact == Mobile)
            contactType = ContactType.Mobile;
        else
            throw UserExceptions.OtpContactIsWrong(contact);

        if (Otps.Any(o => o.Type == type && o.IsActive()))
            throw UserExceptions.UserCanNotHaveMoreThanOneActiveOtpPerType();

        Otps.Add(otp);
        AddDomainEvent(new OtpCreated(contactType, type, contact, password));
        return otp;
    }

    public Otp? GetOtpById(string otpId) => Otps.FirstOrDefault(o => o.Id == otpId);

    /// <summary>
    /// A locked or banned account is refused before the code is checked.
    /// </summary>
    public void ValidateOtp(IPasswordService passwordService, string otpId, string password)
    {
        Account.ValidateAccount();
        (GetOtpById(otpId) ?? throw UserExceptions.ActiveOtpNotFound()).Validate(passwordService, password);
    }

    public void SetOtpAsUsed(string otpId) => (GetOtpById(otpId) ?? throw UserExceptions.ActiveOtpNotFound()).SetAsUsed();
}
