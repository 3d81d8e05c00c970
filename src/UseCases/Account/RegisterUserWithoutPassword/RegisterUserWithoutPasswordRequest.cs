/*
 * Holds the name and email for creating an account with no password; both are set in the
 * constructor and never change.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;

namespace SeldeLia.DevKit.Identity.UseCases.Account.RegisterUserWithoutPassword;

internal class RegisterUserWithoutPasswordRequest : BaseCommand
{
  public RegisterUserWithoutPasswordRequest(
    string email,
    string name)
  {
    Email = email;
    Name = name;
  }

  /// <summary>
  /// Display keys resolve labels from IdentityResource, and Required rejects null, empty or
  /// whitespace-only values. Email must also pass ValidateEmail, which fails with CoreResource's
  /// Invalid message.
  /// </summary>
  [Display(Name = nameof(IdentityResource.Name), ResourceType = typeof(IdentityResource))]
  [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
  public string Name { get; }

  [Display(Name = nameof(IdentityResource.User_Email), ResourceType = typeof(IdentityResource))]
  [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
  [ValidateEmail(ErrorMessageResourceName = nameof(CoreResource.Invalid), ErrorMessageResourceType = typeof(CoreResource))]
  public string Email { get; }
}
