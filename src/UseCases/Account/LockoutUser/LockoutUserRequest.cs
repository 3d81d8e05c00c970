/*
 * Names by email the account to lock out; the parameterless constructor leaves Email null.
 */
using SeldeLia.DevKit.Application.Commands;

namespace SeldeLia.DevKit.Identity.UseCases.Account.LockoutUser;

internal class LockoutUserRequest : BaseCommand
{
  public LockoutUserRequest() { }

  public LockoutUserRequest(string email)
  {
    Email = email;
  }

  public string Email { get; }
}
