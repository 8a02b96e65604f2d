/*
 * Builds and runs a web host with a SQLite users database, an in-memory cache, user and navigation
 * services, four sidebar pages, and the library's MVC filters and routes. Every service is
 * registered before Build, and the schema is created once at startup. Each request then passes
 * localization and then authentication before it reaches the mapped routes. The root path answers
 * with the navigation service's sidebar entries.
 */
using Example;
using Microsoft.AspNetCore.Localization;
using Microsoft.EntityFrameworkCore;
using Narwhal.Fe.InfrastructureMvc.Business;
using Narwhal.Fe.InfrastructureMvc.Business.Authentication;
using Narwhal.Fe.InfrastructureMvc.Business.Configs;
using Narwhal.Fe.InfrastructureMvc.Business.Filters;
using Narwhal.Fe.InfrastructureMvc.Business.Infrastructure;
using Narwhal.Ui.Core;
using SERP.ApplicationMng.Business;
using SERP.Framework.Cache;
using SERP.Identity.Business.Authentication;
using SERP.Identity.Business.Services;
using SERP.Identity.DB;

var builder = WebApplication.CreateBuilder(args);
var authentication = builder.Configuration.GetSection(nameof(AuthenticationSettings)).Get<AuthenticationSettings>();

builder.Services.AddDbContext<UsersManagementDataContext>(o => o.UseSqlite(builder.Configuration.GetConnectionString("Users")));
builder.Services.AddMemoryCache();
builder.Services.AddSingleton<ICacheService, MemoryCacheService>();
builder.Services.AddScoped<IUserRepository, AdminUserRepository>();
// Starts with no applications, so a lookup of applications by id finds none.
builder.Services.AddSingleton<IApplicationRepository>(new InMemoryApplicationRepository([]));
builder.Services.AddScoped<IUserAppService, AdminUserAppService>();
builder.Services.AddSingleton<IUserClaimsProvider, CustomUserClaimsProvider>();
builder.Services.AddSingleton<IAdminNavigationService, AdminNavigationService>();
// Each page is another IFrontendSetting singleton, so a consumer can resolve all four as one
// IEnumerable. Only login stays out of the main sidebar.
builder.Services.AddSingleton<IFrontendSetting>(new FrontendSetting("privacy", "about", "/privacy", "Privacy", true, 2));
builder.Services.AddSingleton<IFrontendSetting>(new FrontendSetting("contact", "about", "/contact", "Contact", true, 1));
builder.Services.AddSingleton<IFrontendSetting>(new FrontendSetting("register", "account", "/account/register", "Register", true, 1));
builder.Services.AddSingleton<IFrontendSetting>(new FrontendSetting("login", "account", "/account/login", "Login", false, 0));
builder.Services.AddControllersWithViews(o =>
{
    o.Filters.Add<InputValidationActionFilter>();
    o.Filters.Add<MvcExceptionHandlingFilter>();
});
builder.Services.AddAuthentication(o => o.DefaultScheme = authentication.DefaultAuthenticateScheme)
    .AddCookie(authentication.ApplicationScheme)
    .AddCookie(authentication.ExternalScheme);

var app = builder.Build();
using (var scope = app.Services.CreateScope())
{
    // The context is scoped, so it is resolved from a scope. EnsureCreated builds the schema only
    // when the database does not exist yet, and it does not migrate an existing one.
    scope.ServiceProvider.GetRequiredService<UsersManagementDataContext>().Database.EnsureCreated();
}

// Renames the cookie of the default cookie culture provider. Single throws unless exactly one such
// provider is present.
app.UseRequestLocalization(o => o.RequestCultureProviders.OfType<CookieRequestCultureProvider>().Single().CookieName = LanguageUiConstants.CultureCookieKey);
app.UseAuthentication();
app.RegisterCommonRoute().RegisterAccountRoute();
app.MapGet("/", (IAdminNavigationService navigation) => navigation.ListAllNavigations());
app.Run();
