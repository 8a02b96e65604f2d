/*
 * Checks the sidebar entries that the admin navigation service builds, both from registered pages
 * and from stored navigation rows. StoredNavigationService subclasses the service to hand it the
 * pages and to expose ConvertFromBsdNavigation for direct calls.
 */
using Narwhal.Fe.InfrastructureMvc.Business.Authentication;
using Narwhal.Fe.InfrastructureMvc.Business.Infrastructure;
using Narwhal.Ui.Core;
using SERP.Identity.DB;
using SERP.Identity.Models.Models;
using Xunit;

namespace Narwhal.Fe.InfrastructureMvc.Business.Tests;

public class NavigationTests
{
    private record Page(string Code, string GroupCode, string UrlPath, string LanguageCode, bool IsInMainSidebar, int Order) : IFrontendSetting;

    private class StoredNavigationService(IEnumerable<IFrontendSetting> pages) : AdminNavigationService(new CustomUserClaimsProvider(), [], pages)
    {
        public IEnumerable<NavigationModel> Convert(IEnumerable<BsdNavigation> navs, string currentUrl) => ConvertFromBsdNavigation(navs, currentUrl);
    }

    [Fact]
    public async Task ListAllNavigations_GroupsTheSidebarPages()
    {
        // Two sidebar pages of the admin group are given out of order, plus one admin page kept
        // off the sidebar and one site page. Groups are expected to be named by GroupCode and the
        // hidden page dropped. Children are expected sorted by Order, so roles (1) comes before
        // users (2).
        var service = new StoredNavigationService([
            new Page("users", "admin", "/users", "menu.users", true, 2),
            new Page("roles", "admin", "/roles", "menu.roles", true, 1),
            new Page("hidden", "admin", "/hidden", "menu.hidden", false, 0),
            new Page("home", "site", "/", "menu.home", true, 0)]);

        var groups = (await service.ListAllNavigations()).ToList();

        Assert.Equal(["admin", "site"], groups.Select(x => x.Code));
        Assert.Equal(["roles", "users"], groups[0].SubChild.Select(x => x.Code));
        var roles = groups[0].SubChild[0];
        // The entry's Name is expected to be the LanguageCode itself, and UrlRewrite to be the
        // UrlPath.
        Assert.Equal(("menu.roles", "menu.roles", "/roles"), (roles.Name, roles.LanguageCode, roles.UrlRewrite));
    }

    [Fact]
    public void ConvertFromBsdNavigation_NestsChildrenAndMarksTheCurrentPage()
    {
        // Rows arrive children-first and out of order; roles and users name admin as their parent.
        BsdNavigation[] navs = [
            new() { Code = "settings", Order = 2, UrlRewrite = "/settings" },
            new() { Code = "users", ParentCode = "admin", Order = 2, UrlRewrite = "/users" },
            new() { Code = "roles", ParentCode = "admin", Order = 1, UrlRewrite = "/roles" },
            new() { Code = "admin", Order = 1, UrlRewrite = "/admin", Name = "Admin" }];

        // With "/users" as the current URL, only users is expected active among the children, and
        // so is its parent admin. Settings is expected inactive, and top-level entries sorted by
        // Order put admin (1) before settings (2).
        var menus = new StoredNavigationService([]).Convert(navs, "/users").ToList();

        Assert.Equal(["admin", "settings"], menus.Select(x => x.Code));
        Assert.Equal("Admin", menus[0].Name);
        Assert.Equal(["roles", "users"], menus[0].SubChild.Select(x => x.Code));
        Assert.Equal([false, true], menus[0].SubChild.Select(x => x.IsActive));
        Assert.Equal([true, false], menus.Select(x => x.IsActive));
    }
}
