using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;
using SeldeLia.DevKit.Identity.Resources;

namespace SeldeLia.DevKit.Identity.UseCases.Operators.UpdateOperatorRoles;

/// <summary>
/// Request to update operator's roles.
/// </summary>
internal class UpdateOperatorRolesRequest : BaseCommand
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateOperatorRolesRequest"/> class.
    /// </summary>
    /// <param name="userId">The user's unique identifier.</param>
    /// <param name="roles">The list of role system names to assign.</param>
    public UpdateOperatorRolesRequest(string userId, List<string> roles)
    {
        // The list is stored by reference, so changes made to it by the caller after construction
        // are seen by the handler.
        UserId = userId;
        // Required only rejects a null list; an empty list passes and removes every role.
        Roles = roles;
    }

    /// <summary>
    /// Gets the user's unique identifier.
    /// </summary>
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string UserId { get; }

    /// <summary>
    /// Gets the list of role system names to assign.
    /// </summary>
    [Display(
        ResourceType = typeof(IdentityResource),
        Name = nameof(IdentityResource.User_Roles))]
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public List<string> Roles { get; }
}
