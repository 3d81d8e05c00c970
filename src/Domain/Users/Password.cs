/*
 * Stores a password as a salt and a hash produced by IPasswordService. IsValid hashes a candidate
 * again with the stored salt and compares the two hash strings.
 */
using SeldeLia.DevKit.Core.Extensions;
using SeldeLia.DevKit.Domain.ValueObjects;

namespace SeldeLia.DevKit.Identity.Domain.Users;

public record Password : BaseValueObject
{
    /// <summary>
    /// Passed to CreatePasswordSalt as the salt size; its unit depends on the service.
    /// </summary>
    private const int PASSWORD_SALT_SIZE = 5;

    private Password(string salt, string hash)
    {
        Salt = salt;
        Hash = hash;

        CheckPolicies();
    }

    public string Salt { get; private set; }
    public string Hash { get; private set; }


    public static Password Create(IPasswordService passwordService, string password)
    {
        var passwordSalt = passwordService.CreatePasswordSalt(PASSWORD_SALT_SIZE);
        var passwordHash = passwordService.CreatePasswordHash(password, passwordSalt);

        return new Password(passwordSalt, passwordHash);
    }

    public static Password CreateEmpty()
    {
        return new Password(string.Empty, string.Empty);
    }

    public bool IsValid(IPasswordService passwordService, string password)
    {
        var passwordHash = passwordService.CreatePasswordHash(password, Salt);
        return Hash == passwordHash;
    }

    /// <summary>
    /// Allows salt and hash to be empty together, the state CreateEmpty builds. If only one is
    /// blank, with whitespace counting as blank, it throws PasswordIsRequired.
    /// </summary>
    protected override void CheckPolicies()
    {
        if (Salt.IsNullOrEmptyOrWhiteSpace() && Hash.IsNullOrEmptyOrWhiteSpace())
            return;

        if (Salt.IsNullOrEmptyOrWhiteSpace())
            throw UserExceptions.PasswordIsRequired();
        if (Hash.IsNullOrEmptyOrWhiteSpace())
            throw UserExceptions.PasswordIsRequired();
    }
}
