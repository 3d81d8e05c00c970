using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Identity.Domain.Users;

/// <summary>
/// Raised when a code is created; it carries the plain code so the handler for the contact type
/// can send it.
/// </summary>
public class OtpCreated : IDomainEvent
{
    public OtpCreated(ContactType contactType, OtpType otpType, string contact, string password)
    {
        ContactType = contactType;
        OtpType = otpType;
        Contact = contact;
        Password = password;
    }

    public ContactType ContactType { get; }
    public OtpType OtpType { get; }
    public string Contact { get; }
    public string Password { get; }
}
