using System.ComponentModel.DataAnnotations;
using SeldeLia.DevKit.Application.Commands;
using SeldeLia.DevKit.Core.Resources;

namespace SeldeLia.DevKit.Identity.UseCases.Operators.UpdateOperatorsRoleName;

/// <summary>
/// Request to update operator's role name in all users.
/// </summary>
internal class UpdateOperatorsRoleNameRequest : BaseCommand
{
    /// <summary>
    /// Initializes a new instance of the <see cref="UpdateOperatorsRoleNameRequest"/> class.
    /// </summary>
    /// <param name="oldRoleName">The old role name.</param>
    /// <param name="newRoleName">The new role name.</param>
    public UpdateOperatorsRoleNameRequest(string oldRoleName, string newRoleName)
    {
        // Both names are stored as given; Required is what rejects missing values.
        OldRoleName = oldRoleName;
        NewRoleName = newRoleName;
    }

    /// <summary>
    /// Gets the old role name.
    /// </summary>
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string OldRoleName { get; }

    /// <summary>
    /// Gets the new role name.
    /// </summary>
    [Required(
        ErrorMessageResourceType = typeof(CoreResource),
        ErrorMessageResourceName = nameof(CoreResource.Required))]
    public string NewRoleName { get; }
}
