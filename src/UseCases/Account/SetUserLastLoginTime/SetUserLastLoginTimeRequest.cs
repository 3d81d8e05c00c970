/*
 * Names by id the user whose last login time is set to now.
 */
using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Identity.UseCases.Account.SetUserLastLoginTime;

internal class SetUserLastLoginTimeRequest : BaseCommand
{
    public SetUserLastLoginTimeRequest(
      string userId)
    {
      UserId = userId;
    }

    /// <summary>
    /// Required fails null, empty or whitespace-only ids; with no Display attribute, the message
    /// names the property itself.
    /// </summary>
    [Required(ErrorMessageResourceName = nameof(CoreResource.Required), ErrorMessageResourceType = typeof(CoreResource))]
    public string UserId { get; }
}
