using SeldeLia.DevKit.Domain.Events;

namespace SeldeLia.DevKit.Identity.Domain.Users;

/// <summary>
/// Raised when a user is registered without a password.
/// </summary>
public class UserRegisteredWithoutPassword : IDomainEvent
{
    public UserRegisteredWithoutPassword(string email, string name)
    {
        Email = email;
        Name = name;
    }

    public string Email { get; }
    public string Name { get; }
}
