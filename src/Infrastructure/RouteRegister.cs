/*
 * Extension methods that map fixed URL paths to specific controller actions during endpoint setup.
 * Each returns the same builder so the calls can be chained.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;

namespace Narwhal.Fe.InfrastructureMvc.Business.Infrastructure;

public static class RouteRegister
{
    /// <summary>
    /// Maps static pages and error pages to Home actions. Each route's name and pattern are the
    /// same string, so the path 404 reaches Error404.
    /// </summary>
    public static IEndpointRouteBuilder RegisterCommonRoute(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapControllerRoute("privacy", "privacy",
            new { controller = "Home", action = "Privacy" });
        endpoints.MapControllerRoute("about-us", "about-us",
            new { controller = "Home", action = "AboutUs" });
        endpoints.MapControllerRoute("contact", "contact",
            new { controller = "Home", action = "Contact" });
        endpoints.MapControllerRoute("404", "404",
            new { controller = "Home", action = "Error404" });
        endpoints.MapControllerRoute("error", "error",
            new { controller = "Home", action = "Error" });
        return endpoints;
    }

    /// <summary>
    /// URL names differ from action names here: forgot-password reaches ForgetPassword and register
    /// reaches SignUp. Renaming either side means updating this mapping.
    /// </summary>
    public static IEndpointRouteBuilder RegisterAccountRoute(this IEndpointRouteBuilder endpoints)
    {
        endpoints.MapControllerRoute("account/login", "account/login",
            new { controller = "Account", action = "Login" });
        endpoints.MapControllerRoute("account/forgot-password", "account/forgot-password",
            new { controller = "Account", action = "ForgetPassword" });
        endpoints.MapControllerRoute("account/register", "account/register",
            new { controller = "Account", action = "SignUp" });
        return endpoints;
    }
}
