/*
 * Distinguishes ordinary users from operators, as in the repository's search and count methods.
 */
namespace SeldeLia.DevKit.Identity.Domain.Users
{
    public enum UserType
    {
        User,
        Operator,
    }
}
