/*
 * Keeps a user's account state as a value object: hashed password, confirmation and two-factor
 * flags, a ban flag, and a failed-login counter that becomes a timed lockout. ValidatePassword
 * rejects locked or banned accounts before it compares the password. A failed comparison is not
 * counted here, so callers call Lockout themselves, and Unlock clears both the counter and the
 * lock.
 */
using SeldeLia.DevKit.Domain.ValueObjects;
using System;

namespace SeldeLia.DevKit.Identity.Domain.Users;

public record Account : BaseValueObject
{
    private const int MAX_FAILED_ATTEMPTS = 4;
    private const int LOCKOUT_DURATION_MINUTES = 15;
    private const int PASSWORD_MIN_LENGTH = 8;

    /// <summary>
    /// Used for accounts created without a password; the empty Password passes its own policy check
    /// because its salt and hash are both empty.
    /// </summary>
    private Account()
    {
        Password = Password.CreateEmpty();
    }

    private Account(IPasswordService passwordService, string password)
    {
        Password = Password.Create(passwordService, password);
    }

    public Password Password { get; private set; }
    public bool MobileConfirmed { get; private set; }
    public bool EmailConfirmed { get; private set; }
    public bool TwoFactorEnabled { get; private set; }
    public TwoFactorState TwoFactorState { get; private set; }
    public Timestamp LockoutEndTime { get; private set; }
    public Timestamp LastLoginTime { get; private set; }
    public int FailedLoginAttempts { get; private set; }
    public bool IsBanned { get; private set; }

    /// <summary>
    /// Rejects passwords shorter than 8 characters before hashing: a 7-character password throws,
    /// and an 8-character one is accepted.
    /// </summary>
    public static Account CreateWithPassword(IPasswordService passwordService, string password)
    {
        if (password.Length < PASSWORD_MIN_LENGTH)
            throw UserExceptions.PasswordLengthIsLessThanRequired(PASSWORD_MIN_LENGTH);

        return new Account(passwordService, password);
    }

    public static Account CreateWithoutPassword()
    {
        return new Account();
    }

    /// <summary>
    /// Counts one failed attempt unless a lock is active. Starting from 0, the fourth call sets the
    /// lock to end 15 minutes ahead. The counter is not reset when that time passes, so the next
    /// call makes it 5, still at least 4, and locks again at once until Unlock runs.
    /// </summary>
    public void Lockout()
    {
        if (IsLocked())
            return;

        FailedLoginAttempts++;
        if (FailedLoginAttempts >= MAX_FAILED_ATTEMPTS)
        {
            LockoutEndTime = Timestamp.Create(DateTime.UtcNow.AddMinutes(LOCKOUT_DURATION_MINUTES));
        }
    }

    public void Unlock()
    {
        FailedLoginAttempts = 0;
        LockoutEndTime = null;
    }

    public bool IsLocked()
    {
        if (LockoutEndTime is null)
            return false;

        return LockoutEndTime.DateTime > DateTime.UtcNow;
    }

    public void SetIsBanned(bool value)
    {
        IsBanned = value;
    }

    public void SetEmailConfirmed(bool value)
    {
        EmailConfirmed = value;
    }

    public void SetMobileConfirmed(bool value)
    {
        MobileConfirmed = value;
    }

    public void SetTwoFactorState(TwoFactorState twoFactorState)
    {
        TwoFactorState = twoFactorState;
    }

    public void SetTwoFactorEnabled(bool value)
    {
        TwoFactorEnabled = value;
    }

    public void SetLastLoginTimeToNow()
    {
        LastLoginTime = Timestamp.CreateUtcNow();
    }

    /// <summary>
    /// Neither this method nor ChangePassword checks length; only CreateWithPassword enforces the
    /// 8-character minimum. Each call asks the service for a new salt and hash.
    /// </summary>
    public void ResetPassword(IPasswordService passwordService, string password)
    {
        Password = Password.Create(passwordService, password);
    }

    public void ChangePassword(IPasswordService passwordService, string password)
    {
        Password = Password.Create(passwordService, password);
    }

    public void ValidatePassword(IPasswordService passwordService, string password)
    {
        ValidateAccount();

        if (!Password.IsValid(passwordService, password))
            throw UserExceptions.InvalidPassword();
    }

    public void ValidateAccount()
    {
        if (IsLocked())
            throw UserExceptions.UserIsLockedOut();

        if (IsBanned)
            throw UserExceptions.UserIsBanned();
    }

    protected override void CheckPolicies() { }
}
