/*
 * Represents a one-time password sent to a contact, stored as a salted hash and valid for 2
 * minutes from creation. Validate checks it in this order: used, then expired, then wrong code. It
 * does not mark the code used, so callers call SetAsUsed after a successful check.
 */
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Domain.Entities;
using SeldeLia.DevKit.Domain.ValueObjects;
using System;

namespace SeldeLia.DevKit.Identity.Domain.Users;

public sealed class Otp : Entity
{
    private const int EXPIRES_IN_MINUTES = 2;

    private Otp(IPasswordService passwordService, string password, string contact, OtpType type)
    {
        Contact = contact;
        Password = Password.Create(passwordService, password);
        ExpireDateTime = Timestamp.Create(DateTime.UtcNow.AddMinutes(EXPIRES_IN_MINUTES));
        IsUsed = false;

        // Throws when the contact is null, empty or whitespace; Type is set afterwards, so it
        // plays no part in this check.
        CheckPolicies();
        Type = type;
    }

    public string Contact { get; private set; }
    public Password Password { get; private set; }
    public Timestamp ExpireDateTime { get; private set; }
    public bool IsUsed { get; private set; }
    public OtpType Type { get; private set; }


    public static Otp Create(IPasswordService passwordService, string password, string contact, OtpType type)
    {
        return new Otp(passwordService, password, contact, type);
    }

    public void Validate(IPasswordService passwordService, string password)
    {
        if (IsUsed)
            throw UserExceptions.OtpHasBeenUsed();

        // At the exact expiry instant this check still passes, while IsActive already returns
        // false, since one uses > and the other <.
        if (DateTime.UtcNow > ExpireDateTime.DateTime)
            throw UserExceptions.OtpHasExpired();

        if (!Password.IsValid(passwordService, password))
            throw UserExceptions.InvalidOtp();
    }

    public void SetAsUsed()
    {
        IsUsed = true;
    }

    public bool IsActive()
    {
        return DateTime.UtcNow < ExpireDateTime.DateTime && !IsUsed;
    }

    private void CheckPolicies()
    {
        if (Contact.IsNullOrEmptyOrWhiteSpace())
            throw UserExceptions.OtpContactIsRequired();
    }
}
