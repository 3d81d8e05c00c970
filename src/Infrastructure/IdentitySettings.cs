namespace SeldeLia.DevKit.Identity.Infrastructure;

public class IdentitySettings
{
    /// <summary>
    /// ExternalLogins is never null by default; AdminUser stays null unless configuration binds it,
    /// and the seeder dereferences it.
    /// </summary>
    public IdentitySettings()
    {
        ExternalLogins = new IdentityExternalLoginsSettings();
    }
    
    public IdentityAdminUserSettings AdminUser { get; set; } = null!;
    public IdentityExternalLoginsSettings ExternalLogins { get; set; } = null!;
}

public class IdentityAdminUserSettings
{
    public string Email { get; set; } = null!;
    public string Mobile { get; set; } = null!;
    public string Password { get; set; } = null!;
}

/// <summary>
/// Settings of the external login providers; no member is read yet.
/// </summary>
public class IdentityExternalLoginsSettings
{
}
