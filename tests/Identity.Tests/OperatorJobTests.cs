/*
 * Drives IOperatorService through a fresh TestHost, using the roles and permissions known to the
 * host's authorization service. The helper registers an operator and, only when roles are given,
 * assigns them in a second call. Permissions are reported per operator from the roles it holds.
 * The last test publishes RoleNameChanged through MediatR's IPublisher directly, then checks that
 * the role name was rewritten on the stored users.
 */
using MediatR;
using SeldeLia.DevKit.Contracts.IntegrationEvents;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Dtos.Operators;
using SeldeLia.DevKit.Identity.Services.Operators;

namespace Identity.Tests;

/// <summary>
/// The operator jobs through IOperatorService, with the roles of the authorization stand-in, and
/// the role rename published as the authorization module would.
/// </summary>
public class OperatorJobTests : IDisposable
{
    /// <summary>
    /// xUnit builds a new class instance for every test, so each test starts with only the host's
    /// admin operator.
    /// </summary>
    private readonly TestHost _host = new();

    public void Dispose() => _host.Dispose();

    private IOperatorService Operators => _host.Service<IOperatorService>();

    /// <summary>
    /// Registers with the fixed password "Password-1" and returns the new operator's id.
    /// </summary>
    private async Task<string> RegisterOperator(string name, string email, params string[] roles)
    {
        var result = await Operators.RegisterOperator(new RegisterUserDto { Name = name, Email = email, Password = "Password-1" });
        // Puts the service's errors into the failure message if registration is refused.
        Assert.True(result.IsSuccess, string.Join(" ", result.Errors));
        if (roles.Length > 0)
            Assert.True((await Operators.UpdateRoles(result.Value!.EntityId, new UpdateOperatorRolesDto { Roles = [.. roles] })).IsSuccess);
        await Task.Delay(5);
        return result.Value!.EntityId;
    }

    [Fact]
    public async Task RegisterOperator_stores_an_operator_without_a_welcome_email()
    {
        // Registration with default settings sends a welcome mail for a plain user, but none for
        // an operator.
        var id = await RegisterOperator("Olga", "olga@example.com");

        Assert.Equal(UserType.Operator, (await _host.Service<IUserRepository>().GetByIdAsync(id))!.Type);
        Assert.Empty(_host.Emails.Sent);
    }

    [Fact]
    public async Task GetOperator_gives_the_roles_and_their_permissions()
    {
        var id = await RegisterOperator("Olga", "olga@example.com", "editor", "viewer");

        var olga = (await Operators.GetOperator(id)).Value!;
        var admin = (await Operators.GetOperator(await _host.AdminId())).Value!;

        // Roles keep the given order, and permissions follow it: editor gives posts.edit and
        // viewer gives posts.read.
        Assert.Equal(["editor", "viewer"], olga.Roles);
        Assert.Equal(["posts.edit", "posts.read"], olga.Permissions);
        // The admin holds all three roles, so its permissions are the admin role's two followed by
        // those of editor and viewer.
        Assert.Equal(["admin", "editor", "viewer"], admin.Roles);
        Assert.Equal(["users.manage", "roles.manage", "posts.edit", "posts.read"], admin.Permissions);
    }

    [Fact]
    public async Task GetOperator_of_a_plain_user_fails_as_operator_not_found()
    {
        var id = await _host.RegisterUser("Ann", "ann@example.com");

        // A plain user's id is reported as a missing operator, with the id in the message.
        Assert.Equal([$"The Operator '{id}' was not found."], (await Operators.GetOperator(id)).Errors);
    }

    [Fact]
    public async Task UpdateRoles_replaces_the_roles_and_refuses_an_unknown_one()
    {
        var id = await RegisterOperator("Olga", "olga@example.com", "editor");

        // The new list replaces the old one, so "editor" is gone and only "viewer" remains.
        Assert.True((await Operators.UpdateRoles(id, new UpdateOperatorRolesDto { Roles = ["viewer"] })).IsSuccess);
        // One unknown role refuses the whole update, so the stored roles stay ["viewer"].
        var unknown = await Operators.UpdateRoles(id, new UpdateOperatorRolesDto { Roles = ["editor", "ghost"] });

        Assert.Equal(["The Role 'ghost' was not found."], unknown.Errors);
        Assert.Equal(["viewer"], (await Operators.GetOperator(id)).Value!.Roles);
    }

    [Fact]
    public async Task SearchOperators_by_role_and_term_with_the_permissions_of_each()
    {
        await RegisterOperator("Olga", "olga@example.com", "editor");
        await RegisterOperator("Oscar", "oscar@example.com", "editor", "viewer");
        await RegisterOperator("Vera", "vera@example.com", "viewer");
        await _host.RegisterUser("Ann", "ann@example.com");

        // Two operators hold editor; Vera and the plain user Ann do not.
        var editors = (await Operators.SearchOperators(new SearchOperatorsInputDto { RoleName = "editor" })).Value!;
        // "OSCAR" still finds Oscar, and the role filter narrows the search to viewers.
        var term = (await Operators.SearchOperators(new SearchOperatorsInputDto { Term = "OSCAR", RoleName = "viewer" })).Value!;
        // Four operators (the admin plus three) and no plain users are counted, but a page of two
        // items is returned.
        var all = (await Operators.SearchOperators(new SearchOperatorsInputDto { RecordsPerPage = 2 })).Value!;

        Assert.Equal(2, editors.TotalRecords);
        Assert.Equal(["Olga", "Oscar"], editors.Items.Select(o => o.Name));
        Assert.Equal(["posts.edit"], editors.Items.First().Permissions);
        Assert.Equal(["posts.edit", "posts.read"], term.Items.Single().Permissions);
        Assert.Equal(4, all.TotalRecords);
        Assert.Equal(["users.manage", "roles.manage", "posts.edit", "posts.read"], all.Items.First(o => o.Email == TestHost.AdminEmail).Permissions);
        Assert.Equal(2, all.Items.Count());
    }

    [Fact]
    public async Task A_renamed_role_is_renamed_on_every_user_holding_it()
    {
        var olga = await RegisterOperator("Olga", "olga@example.com", "editor", "viewer");
        var oscar = await RegisterOperator("Oscar", "oscar@example.com", "editor");
        var vera = await RegisterOperator("Vera", "vera@example.com", "viewer");

        // Published the way the authorization module would publish it; "editor" becomes "writer"
        // in place, so Olga's roles keep their order.
        await _host.Service<IPublisher>().Publish(new RoleNameChanged("editor", "writer"));
        // A role nobody holds changes no user.
        await _host.Service<IPublisher>().Publish(new RoleNameChanged("nobody-has-it", "writer"));

        var users = _host.Service<IUserRepository>();
        Assert.Equal(["writer", "viewer"], (await users.GetByIdAsync(olga))!.Roles);
        Assert.Equal(["writer"], (await users.GetByIdAsync(oscar))!.Roles);
        Assert.Equal(["viewer"], (await users.GetByIdAsync(vera))!.Roles);
        // No stored user still holds the old name.
        Assert.Equal(0, await users.CountByRoleAsync("editor"));
    }
}
