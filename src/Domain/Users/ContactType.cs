/*
 * Names the contact type, email or mobile, that OTP messages go to.
 */
namespace SeldeLia.DevKit.Identity.Domain.Users
{
    public enum ContactType
    {
        Email,
        Mobile,
    }
}
