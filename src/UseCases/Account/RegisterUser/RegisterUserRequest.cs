/*
 * Holds the input for creating an account: name, email, password and the account type that decides
 * how the handler builds the user.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Resources;

namespace SeldeLia.DevKit.Identity.UseCases.Account.RegisterUser;

internal class RegisterUserRequest : BaseCommand
{
    public RegisterUserRequest(
      string email,
      string password,
      UserType userType,
      string name)
    {
      Email = email;
      Password = password;
      UserType = userType;
      Name = name;
    }

    /// <summary>
    /// Each Display key is looked up in IdentityResource for the field's label. Required fails
    /// null, empty or whitespace-only values with CoreResource's message.
    /// </summary>
    [Display(Name = nameof(IdentityResource.Name), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string Name { get; }

    /// <summary>
    /// Email must pass both Required and ValidateEmail; a ValidateEmail failure uses CoreResource's
    /// Invalid message.
    /// </summary>
    [Display(Name = nameof(IdentityResource.User_Email), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [ValidateEmail(ErrorMessageResourceName = nameof(CoreResource.Invalid), ErrorMessageResourceType = typeof(CoreResource))]
    public string Email { get; }

    [Display(Name = nameof(IdentityResource.User_Password), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [DoNotLog]
    public string Password { get; }

    /// <summary>
    /// UserType has no attributes, and any value other than UserType.User makes the handler
    /// register an operator.
    /// </summary>
    public UserType UserType { get; }
}
