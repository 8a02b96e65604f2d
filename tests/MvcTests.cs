/*
 * Boots an in-process test server wired as a front-end host would be, with the library's
 * input-validation and exception filters and its common and account routes, and drives it over
 * HTTP. The controllers at the end return plain strings instead of views. Each page action returns
 * its own name, so a route test can read which action answered, and ProbeController provides a
 * validated input and an action that throws. LogSink keeps error-level log lines for the exception
 * test. Each test starts and disposes its own host.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Localization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Narwhal.Fe.InfrastructureMvc.Business.Configs;
using Narwhal.Fe.InfrastructureMvc.Business.Filters;
using Narwhal.Fe.InfrastructureMvc.Business.Infrastructure;
using Xunit;

namespace Narwhal.Fe.InfrastructureMvc.Business.Tests;

public class MvcTests
{
    /// <summary>
    /// A host as a front end builds it: the library's filters added globally and its routes mapped.
    /// </summary>
    private static async Task<(WebApplication, HttpClient)> StartAsync(LogSink logs = null)
    {
        // Setting ApplicationName to the test assembly makes MVC discover the controllers declared
        // in this file.
        var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ApplicationName = typeof(MvcTests).Assembly.GetName().Name });
        // Swaps Kestrel for the in-memory TestServer, so GetTestClient sends requests without a
        // network port.
        builder.WebHost.UseTestServer();
        // The sink is the only provider, so the exception test sees exactly what gets logged at
        // error level.
        builder.Logging.ClearProviders().AddProvider(logs ?? new LogSink());
        builder.Services.AddControllersWithViews(o =>
        {
            o.Filters.Add<InputValidationActionFilter>();
            o.Filters.Add<MvcExceptionHandlingFilter>();
        }).AddApplicationPart(typeof(MvcExceptionHandlingFilter).Assembly);
        var app = builder.Build();
        app.RegisterCommonRoute().RegisterAccountRoute();
        await app.StartAsync();
        return (app, app.GetTestClient());
    }

    [Fact]
    public async Task Routes_ReachTheirActions()
    {
        var (app, client) = await StartAsync();
        // Disposing the host stops its test server when the test ends, even after a failed
        // assertion.
        await using var _ = app;
        // Keys are request paths and values are the names the matching actions echo. For example,
        // "account/register" must reach AccountController.SignUp and return "SignUp".
        var paths = new Dictionary<string, string>
        {
            ["privacy"] = "Privacy", ["about-us"] = "AboutUs", ["contact"] = "Contact", ["404"] = "Error404", ["error"] = "Error",
            ["account/login"] = "Login", ["account/forgot-password"] = "ForgetPassword", ["account/register"] = "SignUp",
        };
        foreach (var (path, action) in paths)
        {
            Assert.Equal(action, await client.GetStringAsync(path));
        }
    }

    [Fact]
    public async Task InputValidation_AnswersInvalidInputWith400AndTheErrors()
    {
        var (app, client) = await StartAsync();
        await using var _ = app;

        // The body has no name and a one-letter uppercase code. That breaks Required on Name, and
        // both MinLength and the regex on Code, so three errors are expected.
        var invalid = await client.PostAsJsonAsync("probe/echo", new { code = "A" });
        var body = JsonDocument.Parse(await invalid.Content.ReadAsStringAsync()).RootElement;
        var keys = body.GetProperty("data").EnumerateObject().Select(x => x.Name).ToList();
        Assert.Equal(HttpStatusCode.BadRequest, invalid.StatusCode);
        Assert.Equal(400, body.GetProperty("code").GetInt32());
        // The second Code error is expected under "Code#1", so each error of a field keeps its own
        // key. The keys are sorted because only their set is asserted.
        Assert.Equal(["Code", "Code#1", "Name"], keys.Order());
        // The message is expected to be the first error's key, in the order returned.
        Assert.Equal(keys[0], body.GetProperty("message").GetString());

        // Here every rule passes: the name is present and "abc" is three lowercase letters, so the
        // action runs and echoes the name.
        var valid = await client.PostAsJsonAsync("probe/echo", new { name = "n", code = "abc" });
        Assert.Equal(HttpStatusCode.OK, valid.StatusCode);
        Assert.Equal("n", await valid.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task ExceptionHandling_LogsAndShowsTheErrorView()
    {
        var logs = new LogSink();
        var (app, client) = await StartAsync(logs);
        await using var _ = app;

        // GetStringAsync throws on a non-success status, so the error page is expected to come
        // back with a success code.
        var page = await client.GetStringAsync("probe/throw");

        Assert.Contains("An error occurred while processing your request.", page);
        // LogSink joins the formatted message with the exception's text, which includes its type
        // name and message.
        Assert.Contains(logs.Errors, x => x.Contains("boom") && x.Contains(nameof(InvalidOperationException)));
    }

    [Fact]
    public async Task Settings_BindFromConfigurationAndNameTheCultureCookie()
    {
        // Only ExternalScheme is configured, so ApplicationScheme is expected to keep its default
        // value.
        var settings = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["AuthenticationSettings:ExternalScheme"] = "External" })
            .Build().GetSection(nameof(AuthenticationSettings)).Get<AuthenticationSettings>();
        Assert.Equal(("External", "SerpIdentity.ApplicationScheme"), (settings.ExternalScheme, settings.ApplicationScheme));

        var context = new DefaultHttpContext();
        // Uses ASP.NET Core's culture cookie format: "c=" for culture and "uic=" for UI culture,
        // separated by a pipe.
        context.Request.Headers.Cookie = "Culture=c=fr|uic=fr";
        // The provider finds this cookie only if the library's key is "Culture"; otherwise the
        // result is null and the next line throws.
        var culture = await new CookieRequestCultureProvider { CookieName = LanguageUiConstants.CultureCookieKey }.DetermineProviderCultureResult(context);
        Assert.Equal("fr", culture.Cultures.Single().Value);
    }

    public sealed class LogSink : ILoggerProvider, ILogger
    {
        public ConcurrentQueue<string> Errors { get; } = new();
        /// <summary>
        /// Every category gets this one logger, so all errors land in one queue that requests and
        /// the test share.
        /// </summary>
        public ILogger CreateLogger(string categoryName) => this;
        public IDisposable BeginScope<TState>(TState state) => null;
        public bool IsEnabled(LogLevel logLevel) => logLevel >= LogLevel.Error;
        public void Log<TState>(LogLevel logLevel, EventId eventId, TState state, Exception exception, Func<TState, Exception, string> formatter)
        {
            if (IsEnabled(logLevel)) Errors.Enqueue($"{formatter(state, exception)} {exception}");
        }
        public void Dispose() { }
    }
}

/// <summary>
/// Same controller and action names as the host's, so the library's routes reach them, but they
/// return text instead of rendering views.
/// </summary>
public class HomeController : Controller
{
    public string Privacy() => nameof(Privacy);
    public string AboutUs() => nameof(AboutUs);
    public string Contact() => nameof(Contact);
    public string Error404() => nameof(Error404);
    public string Error() => nameof(Error);
}

public class AccountController : Controller
{
    public string Login() => nameof(Login);
    public string ForgetPassword() => nameof(ForgetPassword);
    public string SignUp() => nameof(SignUp);
}

public class ProbeController : Controller
{
    public class Input
    {
        [Required]
        public string Name { get; set; }

        /// <summary>
        /// Both attributes validate the same property, so one bad value can yield two errors for
        /// Code.
        /// </summary>
        [MinLength(3), RegularExpression("^[a-z]*$")]
        public string Code { get; set; }
    }

    [HttpPost("probe/echo")]
    public string Echo([FromBody] Input input) => input.Name;

    [HttpGet("probe/throw")]
    public string Throw() => throw new InvalidOperationException("boom");
}
