/*
 * Builds sidebar navigation trees in two ways. One groups the injected frontend settings by group
 * code into top-level entries with ordered children. The other turns a flat list of navigation
 * records into roots holding their direct children, marking an entry active when its URL matches
 * the current one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SERP.Framework.Common;
using SERP.Identity.Business.Authentication;
using SERP.Identity.DB;
using SERP.Identity.Models.Models;
using Narwhal.Ui.Core;

namespace Narwhal.Fe.InfrastructureMvc.Business.Infrastructure;

public class AdminNavigationService : IAdminNavigationService
{
    public AdminNavigationService(IUserClaimsProvider userClaimsProvider,
        IEnumerable<IGroupFrontendSetting> groupFrontendSettings,
        IEnumerable<IFrontendSetting> frontendSettings)
    {
        GroupFrontendSettings = groupFrontendSettings;
        FrontendSettings = frontendSettings;
    }
    protected readonly IEnumerable<IFrontendSetting> FrontendSettings;
    protected readonly IEnumerable<IGroupFrontendSetting> GroupFrontendSettings;
    /// <summary>
    /// Only settings flagged IsInMainSidebar become entries, and each group's code serves as its
    /// code, name and language code. Children take a setting's language code as their name and are
    /// ordered by Order.
    /// </summary>
    public virtual Task<IEnumerable<NavigationModel>> ListAllNavigations()
    {
        return Task.FromResult<IEnumerable<NavigationModel>>(FrontendSettings.Where(x => x.IsInMainSidebar)
            .GroupBy(setting => setting.GroupCode).Select(group => new NavigationModel
            {
                Code = group.Key,
                Name = group.Key,
                LanguageCode = group.Key,
                SubChild = group.Where(x => x.IsInMainSidebar).OrderBy(x => x.Order)
                    .Select(x => new NavigationModel
                    {
                        Code = x.Code,
                        UrlRewrite = x.UrlPath,
                        Name = x.LanguageCode,
                        LanguageCode = x.LanguageCode
                    }).ToList()
            }).OrderBy(g => g.Order).ToList());
    }


    /// <summary>
    /// With OrderBy, a null ParentCode sorts before any string, so parentless records come first
    /// and become roots before their children are visited. A record is skipped as a root only if a
    /// root processed earlier has already claimed it as a child.
    /// </summary>
    protected virtual IEnumerable<NavigationModel> ConvertFromBsdNavigation(IEnumerable<BsdNavigation> bsdNavs, string currentUrl)
    {
        List<BsdNavigation> sortedNavigations = bsdNavs.OrderBy(x => x.ParentCode).ThenBy(x => x.Order).ToList();

        var resultNavigations = new List<NavigationModel>();
        var assignedNavCodes = new List<string>();
        foreach (var nav in sortedNavigations)
        {
            if (assignedNavCodes.Contains(nav.Code))
            {
                continue;
            }
            var root = nav.AutoMap<BsdNavigation, NavigationModel>();
            var childNavigations = sortedNavigations.Where(x => x.ParentCode == nav.Code).OrderBy(x => x.Order)
                .Select(x =>
                {
                    // This sets IsActive on the input record itself before mapping, so the
                    // caller's objects are changed as well.
                    x.IsActive = x.UrlRewrite == currentUrl;
                    return x.AutoMap<BsdNavigation, NavigationModel>();
                }).ToList();
            assignedNavCodes.AddRange(childNavigations.Select(x => x.Code));
            root.SubChild = childNavigations;
            // A root is active when it or any direct child matches the URL. For example, with
            // currentUrl "/a/b" and a child at "/a/b", both the child and its root are active.
            root.IsActive = root.UrlRewrite == currentUrl || root.SubChild.Any(x => x.UrlRewrite == currentUrl);
            resultNavigations.Add(root);
        }
        return resultNavigations;
    }

}
