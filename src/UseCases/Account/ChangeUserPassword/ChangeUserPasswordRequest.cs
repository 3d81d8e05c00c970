/*
 * Carries the current and the replacement password for a password change, both set once in the
 * constructor and read-only afterwards.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Attributes;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;

namespace SeldeLia.DevKit.Identity.UseCases.Account.ChangeUserPassword;

internal class ChangeUserPasswordRequest : BaseCommand
{
    public ChangeUserPasswordRequest(
      string oldPassword,
      string newPassword)
    {
      OldPassword = oldPassword;
      NewPassword = newPassword;
    }

    /// <summary>
    /// Display looks up the field label under the given key in IdentityResource. Required, when the
    /// command is validated, rejects null, empty or whitespace-only input with CoreResource's
    /// Required message. Both password properties are also marked DoNotLog.
    /// </summary>
    [Display(Name = nameof(IdentityResource.User_OldPassword), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [DoNotLog]
    public string OldPassword { get; }

    [Display(Name = nameof(IdentityResource.User_NewPassword), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    [DoNotLog]
    public string NewPassword { get; }
}
