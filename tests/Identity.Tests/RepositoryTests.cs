/*
 * Exercises the User aggregate's rules and the repository's storage, uniqueness, versioning and
 * search against an in-memory MongoDB server. xUnit builds a new instance per test, so each test
 * gets its own TestHost and database, which already holds the seeded admin operator. Most tests
 * create users through AddUser, which registers, applies an optional change, stores and then
 * reloads. Their assertions therefore read what came back from the database rather than the object
 * that was built. Domain rules are checked by their DomainException messages, and storage rules by
 * the driver's write error category.
 */
using MongoDB.Driver;
using SeldeLia.DevKit.Core.Helpers;
using SeldeLia.DevKit.Domain.Exceptions;
using SeldeLia.DevKit.Identity;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Helpers;
using SeldeLia.DevKit.Identity.Infrastructure;

namespace Identity.Tests;

/// <summary>
/// User and the real UserRepository against the MongoDB stand-in.
/// </summary>
public class RepositoryTests : IDisposable
{
    private readonly TestHost _host = new();
    private readonly IUserRepository _users;
    private readonly IPasswordService _passwordService;

    public RepositoryTests()
    {
        // Service opens a new scope on every call, so these two are resolved once and reused for
        // the whole test.
        _users = _host.Service<IUserRepository>();
        _passwordService = _host.Service<IPasswordService>();
    }

    public void Dispose() => _host.Dispose();

    /// <summary>
    /// Registers a user or operator with the password Password-1 and returns a copy read back by
    /// id. The 5 ms pause gives users added back to back distinct creation times, which the
    /// date-range search in the last test needs to tell Bob and Dot apart from their neighbours.
    /// </summary>
    private async Task<User> AddUser(string name, string email, Action<User>? change = null, UserType type = UserType.User)
    {
        var user = type == UserType.User
            ? User.RegisterUser(_users, _passwordService, email, "Password-1", name)
            : User.RegisterOperator(_users, _passwordService, email, "Password-1", name);
        // change runs before AddAsync, so roles, mobiles or OTPs it adds are already in the first
        // stored document.
        change?.Invoke(user);
        await _users.AddAsync(user);
        await Task.Delay(5);
        // A_user_is_read_back_whole asserts that this reloaded copy carries no domain events.
        return (await _users.GetByIdAsync(user.Id))!;
    }

    [Fact]
    public async Task The_seeder_adds_the_configured_admin_once()
    {
        // The TestHost constructor already ran UseIdentityModule; running it again checks that the
        // seeder does not add a second admin.
        _host.Provider.UseIdentityModule();

        var context = _host.Service<IdentityDbContext>();
        Assert.Equal(1, await context.Users.CountDocumentsAsync(u => u.Email == TestHost.AdminEmail));
        var admin = (await _users.GetByEmailAsync(TestHost.AdminEmail))!;
        Assert.Equal(UserType.Operator, admin.Type);
        Assert.Equal(TestHost.AdminMobile, admin.Mobile);
        Assert.True(admin.Account.EmailConfirmed && admin.Account.MobileConfirmed);
        Assert.Equal(["admin"], admin.Roles);
        // The assertion is that no exception is thrown: the configured admin password must
        // validate against what was stored.
        admin.ValidatePassword(_passwordService, TestHost.AdminPassword);
    }

    [Fact]
    public async Task A_user_is_read_back_whole()
    {
        var user = await AddUser("Ann", "ann@example.com", u =>
        {
            u.ChangeMobile(_users, "+15551112222");
            u.AddRole("editor");
            u.CreateOtp(_passwordService, "1234", "ann@example.com", OtpType.Confirmation);
        });

        // Reads the collection name from the context itself, so the test fails if users are mapped
        // to another collection.
        Assert.Equal("CB_Users", _host.Service<IdentityDbContext>().Users.CollectionNamespace.CollectionName);
        Assert.Equal("Ann", user.Name);
        Assert.Equal("+15551112222", user.Mobile);
        Assert.Equal(["editor"], user.Roles);
        user.ValidatePassword(_passwordService, "Password-1");
        var otp = Assert.Single(user.Otps);
        Assert.True(otp.IsActive());
        // As with ValidatePassword, the check is that code 1234, given at creation, is accepted
        // without throwing.
        user.ValidateOtp(_passwordService, otp.Id, "1234");
        Assert.Empty(user.GetDomainEvents());
    }

    [Fact]
    public async Task The_unique_email_index_refuses_a_second_user_with_the_same_email()
    {
        // Both users are built before either is stored, so RegisterUser's existing-email check
        // passes for both and only the database's unique index can refuse the second.
        var first = User.RegisterUser(_users, _passwordService, "same@example.com", "Password-1", "First");
        var second = User.RegisterUser(_users, _passwordService, "same@example.com", "Password-1", "Second");
        await _users.AddAsync(first);

        var exception = await Assert.ThrowsAsync<MongoWriteException>(() => _users.AddAsync(second));
        Assert.Equal(ServerErrorCategory.DuplicateKey, exception.WriteError.Category);
    }

    [Fact]
    public async Task Registration_refuses_a_missing_or_malformed_email_and_a_missing_name()
    {
        // Each case hits a different check: a whitespace-only email, an email with no @, an empty
        // name on the passwordless path, and an email already stored.
        Assert.Equal("The Email field is required.",
            Assert.Throws<DomainException>(() => User.RegisterUser(_users, _passwordService, " ", "Password-1", "Ann")).Message);
        Assert.Equal("The Email is not valid.",
            Assert.Throws<DomainException>(() => User.RegisterUser(_users, _passwordService, "ann.example.com", "Password-1", "Ann")).Message);
        Assert.Equal("The Name field is required.",
            Assert.Throws<DomainException>(() => User.RegisterUserWithoutPassword(_users, "ann@example.com", "")).Message);
        // The duplicate-email check reads the repository, so Ann must be stored before the last
        // assertion.
        await AddUser("Ann", "ann@example.com");
        Assert.Equal("The Email already exists.",
            Assert.Throws<DomainException>(() => User.RegisterUser(_users, _passwordService, "ann@example.com", "Password-1", "Other")).Message);
    }

    [Fact]
    public async Task ChangeMobile_refuses_a_mobile_another_user_has_but_not_the_users_own()
    {
        await AddUser("Ann", "ann@example.com", u => u.ChangeMobile(_users, "+15551112222"));
        var bob = await AddUser("Bob", "bob@example.com", u => u.ChangeMobile(_users, "+15553334444"));

        Assert.Equal("The Mobile already exists.",
            Assert.Throws<DomainException>(() => bob.ChangeMobile(_users, "+15551112222")).Message);
        Assert.Equal("The Mobile is not valid.",
            Assert.Throws<DomainException>(() => bob.ChangeMobile(_users, "12-34")).Message);
        // Confirming Bob's mobile and then setting the same number again shows two rules. The
        // uniqueness check ignores the user's own number, and ChangeMobile clears the confirmation
        // even when the value is unchanged.
        bob.ConfirmMobile();
        bob.ChangeMobile(_users, "+15553334444");
        Assert.False(bob.Account.MobileConfirmed);
    }

    [Fact]
    public async Task A_changed_email_is_no_longer_confirmed()
    {
        var user = await AddUser("Ann", "ann@example.com", u => u.ConfirmEmail());
        Assert.True(user.Account.EmailConfirmed);

        // Setting the current address must not throw, because the owner's own email is no
        // conflict; after the second call the new address is stored and EmailConfirmed is false.
        user.ChangeEmail(_users, "ann@example.com");
        user.ChangeEmail(_users, "ann.new@example.com");
        Assert.Equal("ann.new@example.com", user.Email);
        Assert.False(user.Account.EmailConfirmed);
    }

    [Fact]
    public async Task CreateOtp_sends_only_to_the_users_own_contacts_and_once_per_type()
    {
        var user = await AddUser("Ann", "ann@example.com", u => u.ChangeMobile(_users, "+15551112222"));

        // One OTP per type, each raising an OtpCreated event whose ContactType follows the contact
        // passed: the email gives Email and the mobile gives Mobile.
        user.CreateOtp(_passwordService, "1111", "ann@example.com", OtpType.Confirmation);
        user.CreateOtp(_passwordService, "2222", "+15551112222", OtpType.TwoFactor);
        Assert.Equal([ContactType.Email, ContactType.Mobile], user.GetDomainEvents().OfType<OtpCreated>().Select(e => e.ContactType));

        // Three refusals follow: a contact that is not the user's, a second Confirmation OTP even
        // though it goes to the mobile, and an empty code. None of them adds an OTP, so the count
        // stays at 2.
        Assert.Equal("The contact bob@example.com does not belong to this user.",
            Assert.Throws<DomainException>(() => user.CreateOtp(_passwordService, "3333", "bob@example.com", OtpType.ResetPassword)).Message);
        Assert.Throws<DomainException>(() => user.CreateOtp(_passwordService, "4444", "+15551112222", OtpType.Confirmation));
        Assert.Throws<DomainException>(() => user.CreateOtp(_passwordService, "", "ann@example.com", OtpType.ResetPassword));
        Assert.Equal(2, user.Otps.Count);
    }

    [Fact]
    public async Task UpdateRoleName_renames_only_that_role()
    {
        var user = await AddUser("Op", "op@example.com", u => { u.AddRole("editor"); u.AddRole("viewer"); }, UserType.Operator);

        user.UpdateRoleName("editor", "writer");

        // The order is kept: writer takes editor's first place and viewer is untouched.
        Assert.Equal(["writer", "viewer"], user.Roles);
    }

    [Fact]
    public async Task A_stale_version_is_refused()
    {
        // Two copies loaded from the same stored version act as two concurrent requests.
        var stored = await AddUser("Ann", "ann@example.com");
        var first = (await _users.GetByIdAsync(stored.Id))!;
        var second = (await _users.GetByIdAsync(stored.Id))!;

        first.Ban();
        // The version each copy loaded is passed as the expected one. This update succeeds and the
        // stored version becomes 1, while second still holds the older value. Its update is
        // therefore refused with InvalidOperationException, and the reload shows the ban but not
        // the name Stale.
        await _users.ConcurrencySafeUpdateAsync(first, first.Version);
        second.ChangeName(_users, "Stale");

        await Assert.ThrowsAsync<InvalidOperationException>(() => _users.ConcurrencySafeUpdateAsync(second, second.Version));
        var reloaded = (await _users.GetByIdAsync(stored.Id))!;
        Assert.Equal(1, reloaded.Version);
        Assert.True(reloaded.Account.IsBanned);
        Assert.Equal("Ann", reloaded.Name);
    }

    [Fact]
    public async Task GetByOtpIdAsync_finds_the_owner_and_CountByRoleAsync_counts_the_holders()
    {
        var ann = await AddUser("Ann", "ann@example.com", u =>
        {
            u.CreateOtp(_passwordService, "1234", "ann@example.com", OtpType.TwoFactor);
            u.AddRole("editor");
        });
        await AddUser("Op", "op@example.com", u => u.AddRole("editor"), UserType.Operator);

        // ann.Otps[0] exists because AddUser reloaded Ann after the OTP was created in change.
        Assert.Equal(ann.Id, (await _users.GetByOtpIdAsync(ann.Otps[0].Id))!.Id);
        Assert.Null(await _users.GetByOtpIdAsync("missing"));
        // editor is held by Ann, a user, and Op, an operator, so CountByRoleAsync counts across
        // types; admin is held only by the seeded admin. GetUsersCount returns 1, so it counts
        // only Ann and leaves out Op and the admin.
        Assert.Equal(2, await _users.CountByRoleAsync("editor"));
        Assert.Equal(1, await _users.CountByRoleAsync("admin"));
        Assert.Equal(1, await _users.GetUsersCount());
    }

    [Fact]
    public async Task SearchAsync_and_CountAsync_apply_the_type_role_term_dates_and_filters()
    {
        // Each user has one distinguishing trait. Alice is banned and has a mobile, Bob has
        // two-factor, Dot has a confirmed email that differs from Bob's only at the dot, CAROL has
        // a confirmed mobile, and Editor is an operator with the editor role.
        await AddUser("Alice", "alice@example.com", u => { u.Ban(); u.ChangeMobile(_users, "+15550001111"); });
        var bob = await AddUser("Bob", "bob.smith@example.com", u => u.EnableTwoFactor());
        var dot = await AddUser("Dot", "bobxsmith@example.com", u => u.ConfirmEmail());
        var carol = await AddUser("CAROL", "carol@example.com", u => { u.ChangeMobile(_users, "+15550002222"); u.ConfirmMobile(); });
        await AddUser("Editor", "editor@example.com", u => u.AddRole("editor"), UserType.Operator);

        // Returns the names found. When page 1 is not full it holds the whole match set, so
        // CountAsync must equal its length.
        async Task<string[]> Search(UserFilter? filter = null, string role = "", string term = "", DateTime? from = null, DateTime? to = null, SortOrder sort = SortOrder.Ascending, int page = 1, int perPage = 10, UserType type = UserType.User)
        {
            var found = (await _users.SearchAsync(type, filter, role, term, page, perPage, sort, from, to)).Select(u => u.Name).ToArray();
            if (page == 1 && found.Length < perPage)
                Assert.Equal(found.Length, await _users.CountAsync(type, filter, role, term, from, to));
            return found;
        }

        // Ascending order follows the order the users were added. The seeded admin and Editor are
        // absent because the type is User.
        Assert.Equal(["Alice", "Bob", "Dot", "CAROL"], await Search());
        Assert.Equal(["CAROL", "Dot", "Bob", "Alice"], await Search(sort: SortOrder.Descending));
        // Page 2 of size 2 skips Alice and Bob. The helper checks no count for page 2, so the next
        // line checks the total of 4 directly.
        Assert.Equal(["Dot", "CAROL"], await Search(page: 2, perPage: 2));
        Assert.Equal(4, await _users.CountAsync(UserType.User, null, "", "", null, null));
        Assert.Equal(["Editor"], await Search(role: "editor", type: UserType.Operator));
        // The role filter on operators finds the seeded admin, identified by its configured email.
        Assert.Equal([TestHost.AdminEmail], (await _users.SearchAsync(UserType.Operator, null, "admin", "", 1, 10, SortOrder.Ascending, null, null)).Select(u => u.Email));

        // Matching ignores case, so 'b.SMITH' finds bob.smith, and the dot matches only a dot,
        // since bobxsmith is not found; 'smith' finds both. Terms also reach part of a mobile
        // number (Alice) and the id (Dot).
        Assert.Equal(["Bob"], await Search(term: "b.SMITH"));
        Assert.Equal(["Bob", "Dot"], await Search(term: "smith"));
        Assert.Equal(["CAROL"], await Search(term: "carol"));
        Assert.Equal(["Alice"], await Search(term: "0001111"));
        Assert.Equal(["Dot"], await Search(term: dot.Id));

        // Both bounds are inclusive: from Bob's creation time to Dot's returns exactly Bob and
        // Dot.
        Assert.Equal(["Bob", "Dot"], await Search(from: bob.CreationTime.DateTime, to: dot.CreationTime.DateTime));
        // Passed as local time, the bound must still return only CAROL, the last user added.
        Assert.Equal(["CAROL"], await Search(from: carol.CreationTime.DateTime.ToLocalTime()));

        // Each filter picks only the user set up for it. Banned combined with the term bob finds
        // nobody, since Alice is the only banned user, so filter and term apply together.
        Assert.Equal(["Alice"], await Search(UserFilter.Banned));
        Assert.Equal(["Bob"], await Search(UserFilter.EnabledTwoFactor));
        Assert.Equal(["Dot"], await Search(UserFilter.ConfirmedEmail));
        Assert.Equal(["CAROL"], await Search(UserFilter.ConfirmedMobile));
        Assert.Empty(await Search(UserFilter.Banned, term: "bob"));
    }
}
