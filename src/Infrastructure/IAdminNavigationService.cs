/*
 * Contract for asynchronously listing navigation entries as NavigationModel items.
 */
using SERP.Identity.Models.Models;

namespace Narwhal.Fe.InfrastructureMvc.Business.Infrastructure;

public interface IAdminNavigationService
{
    Task<IEnumerable<NavigationModel>> ListAllNavigations();
}
