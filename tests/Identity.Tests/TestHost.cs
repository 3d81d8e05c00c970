/*
 * Builds the dependency-injection container for the Identity tests from an in-memory configuration
 * dictionary instead of files. Framework services go in first, then an optional test override,
 * then the module's registrations, two of which are private Startup methods reached by reflection.
 * Service hands out services from new scopes that the host tracks and disposes together with the
 * provider. Other members read settings, sent messages and the current user, register users, and
 * take the last code out of a sent message.
 */
using System.Reflection;
using FluentValidation;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MongoStandIn;
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Application.Srvices;
using SeldeLia.DevKit.Contracts.Dtos.Settings;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Infrastructure.Services;
using SeldeLia.DevKit.Identity;
using SeldeLia.DevKit.Identity.Domain.Users;
using SeldeLia.DevKit.Identity.Dtos.Account;
using SeldeLia.DevKit.Identity.Infrastructure;
using SeldeLia.DevKit.Identity.Services.Users;

namespace Identity.Tests;

/// <summary>
/// A host for the tests. It registers the stand-ins, then, beginning behind the licence check,
/// exactly what AddIdentityModule registers after it, in its order, builds the provider and calls
/// UseIdentityModule. Each host has a database of its own on one MongoDB stand-in.
/// </summary>
public sealed class TestHost : IDisposable
{
    public const string AdminEmail = "admin@example.com";
    public const string AdminMobile = "+15550000000";
    public const string AdminPassword = "Admin-Password-1";

    /// <summary>
    /// Static, so every host in the process shares this one server; hosts are kept apart only by
    /// the database name below.
    /// </summary>
    private static readonly InMemoryMongoServer _server = new(0);
    private readonly List<IServiceScope> _scopes = [];

    /// <param name="replaceStandIns">Registers a test's own services over the stand-ins.</param>
    public TestHost(Action<IServiceCollection>? replaceStandIns = null)
    {
        // DatabaseName gets a new GUID in N format (32 hex digits, no dashes) for each host. Roles
        // bind as an indexed list: 0 is admin with two permissions, 1 is editor and 2 is viewer.
        // The AdminUser values match the constants above that the tests assert on.
        Configuration = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string?>
        {
            ["MongoDb:ConnectionString"] = _server.ConnectionString,
            ["MongoDb:DatabaseName"] = "Identity" + Guid.NewGuid().ToString("N"),
            ["Application:Default:Name"] = "Shop & Co",
            ["Identity:AdminUser:Email"] = AdminEmail,
            ["Identity:AdminUser:Mobile"] = AdminMobile,
            ["Identity:AdminUser:Password"] = AdminPassword,
            ["Administration:AdminRole"] = "admin",
            ["Authorization:Roles:0:SystemName"] = "admin",
            ["Authorization:Roles:0:Permissions:0"] = "users.manage",
            ["Authorization:Roles:0:Permissions:1"] = "roles.manage",
            ["Authorization:Roles:1:SystemName"] = "editor",
            ["Authorization:Roles:1:Permissions:0"] = "posts.edit",
            ["Authorization:Roles:2:SystemName"] = "viewer",
            ["Authorization:Roles:2:Permissions:0"] = "posts.read",
            ["Settings:Identity:SendWelcomeEmailOnRegister"] = "true",
            ["Settings:Identity:EnableRegister"] = "true",
            ["Settings:Email:WelcomeSubject"] = "Welcome to {APPLICATION_NAME}",
            ["Settings:Email:WelcomeTemplate"] = "Hello {USER_NAME} ({USER_EMAIL})",
            ["Settings:Email:ResetPasswordSubject"] = "Your new password",
            ["Settings:Email:ResetPasswordTemplate"] = "New password: {PASSWORD}",
            ["Settings:Email:EmailConfirmationSubject"] = "Confirm your e-mail",
            ["Settings:Email:EmailConfirmationTemplate"] = "Confirmation code: {PASSWORD}",
            ["Settings:Email:TwoFactorSubject"] = "Sign-in code",
            ["Settings:Email:TwoFactorTemplate"] = "Sign-in code: {PASSWORD}",
            ["Settings:Sms:ResetPasswordTemplate"] = "{APPLICATION_NAME} password: {PASSWORD}",
            ["Settings:Sms:MobileConfirmationTemplate"] = "{APPLICATION_NAME} mobile code: {PASSWORD}",
            ["Settings:Sms:TwoFactorTemplate"] = "{APPLICATION_NAME} sign-in code: {PASSWORD}",
        }).Build();

        var services = new ServiceCollection();
        services.AddFrameworkStandIns(Configuration);
        // Runs after the framework registrations, so a test's later registration of a service type
        // is the one resolved when a single instance is requested.
        replaceStandIns?.Invoke(services);

        // AddIdentitySettings and AddMongoDbContext are private static methods of Startup, called
        // through CallPrivate.
        CallPrivate("AddIdentitySettings", services, Configuration);
        services.RegisterHandlers(typeof(Startup));
        CallPrivate("AddMongoDbContext", services);
        services.AddDomainServices();
        services.AddApplicationServices();
        services.AddMappingProfileFromAssemblyContaining<MappingProfile>();
        services.RegisterBaseModule(typeof(Startup).Assembly);
        services.AddValidatorsFromAssembly(typeof(Startup).Assembly, ServiceLifetime.Scoped);

        Provider = services.BuildServiceProvider();
        // Seeding happens here, so every host starts with the admin operator already stored.
        Provider.UseIdentityModule();
    }

    public IConfiguration Configuration { get; }
    public ServiceProvider Provider { get; }

    /// <summary>
    /// These resolve from the root provider rather than through Service. Emails and Sms hold the
    /// Sent lists that LastCode reads.
    /// </summary>
    public GetSettingsDto Settings => Provider.GetRequiredService<ISettingAccessorService>().Settings;
    public EmailService Emails => Provider.GetRequiredService<EmailService>();
    public SmsService Sms => Provider.GetRequiredService<SmsService>();
    public CurrentUser CurrentUser => Provider.GetRequiredService<CurrentUser>();

    /// <summary>
    /// Resolves the service in a scope of its own, as a request of a web host would.
    /// </summary>
    public T Service<T>() where T : notnull
    {
        // The scope is kept rather than disposed, so the returned service and its dependencies
        // stay usable after this method returns; Dispose releases every kept scope.
        var scope = Provider.CreateScope();
        _scopes.Add(scope);
        return scope.ServiceProvider.GetRequiredService<T>();
    }

    /// <summary>
    /// Registers a plain user through IUserService and returns the new user's id.
    /// </summary>
    public async Task<string> RegisterUser(string name, string email, string password = "Password-1")
    {
        // Fails the calling test on an unsuccessful result, with the errors joined into the
        // assertion message.
        var result = await Service<IUserService>().RegisterUser(new RegisterUserDto { Name = name, Email = email, Password = password });
        Assert.True(result.IsSuccess, string.Join(" ", result.Errors));
        return result.Value!.EntityId;
    }

    /// <summary>
    /// The ! relies on the seeder having stored the admin with the configured email.
    /// </summary>
    public async Task<string> AdminId() => (await Service<IUserRepository>().GetByEmailAsync(AdminEmail))!.Id;

    /// <summary>
    /// The code at the end of the last message sent to the contact.
    /// </summary>
    public string LastCode(string contact) =>
        (Emails.Sent.LastOrDefault(e => e.To == contact)?.Body ?? Sms.Sent.Last(s => s.Mobile == contact).Message).Split(' ')[^1];

    public void Dispose()
    {
        // Scopes are released first, then the provider that created them.
        _scopes.ForEach(s => s.Dispose());
        Provider.Dispose();
    }

    /// <summary>
    /// Finds a non-public static method of Startup by name and invokes it with no instance; if the
    /// name is not found, the ! lets this fail with a NullReferenceException.
    /// </summary>
    private static void CallPrivate(string name, params object[] arguments) =>
        typeof(Startup).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static)!.Invoke(null, arguments);
}
