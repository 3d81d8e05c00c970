/*
 * Carries the single contact value, an email address or a mobile number, that identifies the
 * account whose password is reset.
 */
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;
using System.ComponentModel.DataAnnotations;

namespace SeldeLia.DevKit.Identity.UseCases.Account.ResetUserPassword;

internal class ResetUserPasswordRequest : BaseCommand
{
    public ResetUserPasswordRequest(
        string contact)
    {
        Contact = contact;
    }
        
        
    /// <summary>
    /// Required rejects a null, empty or whitespace-only contact, and the label comes from the
    /// Otp_Contact resource.
    /// </summary>
    [Display(Name = nameof(IdentityResource.Otp_Contact), ResourceType = typeof(IdentityResource))]
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string Contact { get; }
}
