/*
 * Seeds the administrator account from IdentitySettings. SeedAuthorizationData opens a DI scope,
 * resolves the configuration, the database context and the settings, and passes them to
 * SeedAdminUser. That method returns early when a user with the admin email already exists, so
 * repeated runs add no duplicate. Otherwise it registers the admin through the User domain
 * methods, confirms the email and mobile, assigns the admin role and saves the user through the
 * repository.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using MongoDB.Driver;
using SeldeLia.DevKit.Identity.Domain.Users;

namespace SeldeLia.DevKit.Identity.Infrastructure;

internal static class IdentityDbSeeder
{
    public static void SeedAuthorizationData(
        this IServiceProvider serviceProvider)
    {
        using IServiceScope scope = serviceProvider.CreateScope();
        var configuration = scope.ServiceProvider.GetService<IConfiguration>()!;
        var dbContext = scope.ServiceProvider.GetService<IdentityDbContext>()!;
        var identitySettings = scope.ServiceProvider.GetService<IdentitySettings>()!;
        scope.SeedAdminUser(dbContext, identitySettings, configuration);
    }

    private static void SeedAdminUser(
        this IServiceScope serviceScope,
        IdentityDbContext dbContext,
        IdentitySettings identitySettings,
        IConfiguration configuration)
    {
        var identityAdminExists = dbContext.Users
            .Find(u => u.Email == identitySettings.AdminUser.Email).Any();

        if (identityAdminExists) return;
        
        // GetService returns null for an unregistered service, and the ! only silences the
        // warning, so a missing registration fails later, when the service is first used.
        var userRepository = serviceScope.ServiceProvider.GetService<IUserRepository>()!;
        var passwordService = serviceScope.ServiceProvider.GetService<IPasswordService>()!;

        User identityAdmin = User.RegisterOperator(
            userRepository,
            passwordService,
            identitySettings.AdminUser.Email!,
            identitySettings.AdminUser.Password!,
            identitySettings.AdminUser.Email!);

        identityAdmin.ChangeMobile(userRepository, identitySettings.AdminUser.Mobile!);
        identityAdmin.ConfirmEmail();
        identityAdmin.ConfirmMobile();
        // The role name falls back to "admin" when Administration:AdminRole is missing from
        // configuration.
        var adminRoleName = configuration["Administration:AdminRole"] ?? "admin";
        identityAdmin.AddRole(adminRoleName);

        userRepository.Add(identityAdmin);
    }
}
