/*
 * Holds the authentication scheme names; the default and application schemes share one default
 * value.
 */
namespace Narwhal.Fe.InfrastructureMvc.Business.Configs;

public class AuthenticationSettings
{
    public string DefaultAuthenticateScheme { get; set; } = "SerpIdentity.ApplicationScheme";
    public string ApplicationScheme { get; set; } = "SerpIdentity.ApplicationScheme";
    public string ExternalScheme { get; set; } = "Serp.ExternalScheme";
}
