/*
 * Decides which applications a user may see. A super user gets every application in the
 * repository. Anyone else gets the applications linked to them in the user-application table, plus
 * the application named in the call. It overrides the base user service's lookup and keeps its own
 * references to the same data context and repository that it passes to the base.
 */
using Microsoft.EntityFrameworkCore;
using SERP.ApplicationMng.Business;
using SERP.ApplicationMng.Business.Models;
using SERP.Framework.Business;
using SERP.Framework.Common;
using SERP.Identity.Business.Services;
using SERP.Identity.DB;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Narwhal.Fe.InfrastructureMvc.Business.Authentication;

public class AdminUserAppService : UserAppService
{
    private readonly UsersManagementDataContext _dbContext;
    private readonly IApplicationRepository _applicationRepository;

    public AdminUserAppService(UsersManagementDataContext dbContext, IApplicationRepository applicationRepository, IUserRepository userRepository, IEnumerable<IUserManageAppAfterDeletedInterceptor> userManageAppAfterDeletedInterceptors, IEnumerable<IUserManageAppAfterSavedInterceptor> userManageAppAfterSavedInterceptors) : base(dbContext, applicationRepository, userRepository, userManageAppAfterDeletedInterceptors, userManageAppAfterSavedInterceptors)
    {
        _dbContext = dbContext;
        _applicationRepository = applicationRepository;
    }

    public override async Task<IEnumerable<ApplicationModel>> GetApplicationByUserAsync(Guid applicationId, RequestUser user)
    {
        if (user.IsSuperUser)
        {
            return (await _applicationRepository.ListAllAsync()).ToList().AutoMap<SERP.ApplicationMng.Entities.SystemApplication, ApplicationModel>();
        }

        // Loads the user's link rows from the database, then keeps only their application ids in
        // memory.
        var appIds = (await _dbContext.UserApplications.Where(u => u.UserId.Equals(user.UserId)).ToListAsync()).Select(x => x.AppId).ToList();
        // The requested application is always added, so a user with no links still asks the
        // repository for that one application.
        appIds.Add(applicationId);
        return (await _applicationRepository.ListByIdsAsync(appIds)).ToList().AutoMap<SERP.ApplicationMng.Entities.SystemApplication, ApplicationModel>();
    }
}
