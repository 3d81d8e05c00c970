/*
 * Creates password salts of a given size and salted password hashes.
 */
namespace SeldeLia.DevKit.Identity.Domain.Users
{
    public interface IPasswordService
    {
        string CreatePasswordSalt(int size);
        string CreatePasswordHash(string password, string salt);
    }
}
