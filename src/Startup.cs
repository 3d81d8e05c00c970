/*
 * Wires the identity module into dependency injection and passes the built provider to its data
 * seeder. AddIdentityModule first asks the license validator whether the module may load, and
 * returns without registering anything when it refuses. Otherwise it binds the Identity
 * configuration section, then registers request handlers, the database context, repositories and
 * services (all scoped), mapping profiles, module information and the validators in this assembly.
 * UseIdentityModule takes the built service provider and hands it to the authorization data
 * seeder.
 */
using FluentValidation;
using SeldeLia.DevKit.Application.Extensions;
using SeldeLia.DevKit.Identity.Infrastructure;
using SeldeLia.DevKit.Identity.Services.Otps;
using SeldeLia.DevKit.Identity.Services.Users;
using SeldeLia.DevKit.Identity.Services.Operators;
using SeldeLia.DevKit.Identity.Services.Account;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using System;
using SeldeLia.DevKit.Contracts.Services;
using SeldeLia.DevKit.Infrastructure.Mapping;
using SeldeLia.DevKit.Infrastructure.Services.LicenseValidator;

namespace SeldeLia.DevKit.Identity
{
    public static class Startup
    {
        public static void AddIdentityModule(this IServiceCollection services, IConfiguration configuration)
        {
            // When validation fails, the method exits before any of the registrations below are
            // made.
            if (LicenseValidatorService.ValidateLicense(services, 0, "Identity") == false)
            {
                return;
            }

            // Settings are bound first, so a missing section throws before anything else is
            // registered.
            services.AddIdentitySettings(configuration);
            services.RegisterHandlers(typeof(Startup));

            services.AddMongoDbContext();
            services.AddDomainServices();
            services.AddApplicationServices();
            services.AddMappingProfileFromAssemblyContaining<MappingProfile>();

            //Register Module information 
            services.RegisterBaseModule(typeof(Startup).Assembly);

            services.AddValidatorsFromAssembly(typeof(Startup).Assembly,ServiceLifetime.Scoped);
        }

        public static void UseIdentityModule(this IServiceProvider serviceProvider)

        {
            // This runs against the built provider, not the service collection, so it can only be
            // called after the container has been built.
            IdentityDbSeeder.SeedAuthorizationData(serviceProvider);
        }

        private static void AddMongoDbContext(this IServiceCollection services)
        {
            // Scoped lifetime gives one context per scope, shared by every repository and service
            // resolved within that scope.
            services.AddScoped<IdentityDbContext>();
        }

        public static void AddDomainServices(this IServiceCollection services)
        {
            services.AddScoped<Domain.Users.IUserRepository, UserRepository>();
            services.AddScoped<Domain.Users.IPasswordService, PasswordService>();
            services.AddScoped<IUserAccessorService, UserAccessorService>();
        }
        public static void AddApplicationServices(this IServiceCollection services)
        {
            services.AddScoped<IUserService, UserService>();
            services.AddScoped<IOtpService, OtpService>();
            services.AddScoped<IOperatorService, OperatorService>();
            // This is a separate registration of the same class, so within one scope
            // IOperatorService and IInternalOperatorService resolve to two distinct
            // OperatorService instances.
            services.AddScoped<IInternalOperatorService, OperatorService>();
            services.AddScoped<IAccountService, AccountService>();
        }

        private static void AddIdentitySettings(this IServiceCollection services, IConfiguration configuration)
        {
            // Get returns null when the section is absent, and the check below turns that into a
            // startup exception.
            var identitySettings = configuration.GetSection("Identity").Get<IdentitySettings>();

            if (identitySettings == null)
            {
                throw new Exception("The 'Identity' settings section is missing or incorrectly configured in 'appsettings.json'. Please ensure it is defined and contains the required configuration.");
            }

            // The bound object is registered as a singleton of the concrete IdentitySettings type,
            // so consumers must ask for that type directly.
            services.AddSingleton(identitySettings);
        }
    }
}
