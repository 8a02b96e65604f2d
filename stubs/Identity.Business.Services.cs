// Stand-in for the SERP framework, which no registry serves: the user services that the library extends.
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using SERP.ApplicationMng.Business;
using SERP.ApplicationMng.Business.Models;
using SERP.ApplicationMng.Entities;
using SERP.Framework.Business;
using SERP.Framework.Common;
using SERP.Identity._2FA;
using SERP.Identity.Business.AspNetUserLogins;
using SERP.Identity.DB;
using SERP.Identity.DB.Entities;
using SERP.Identity.Models.UserModels;

namespace SERP.Identity.Business.Services;

public interface IUserRepository
{
    Task<IEnumerable<IdmUser>> ListAllAsync(Guid applicationId);
    Task<IEnumerable<IdmUser>> ListAsync(Guid applicationId, UserQueryModel q);
    Task<Pagination<IdmUser>> GetPageAsync(Guid applicationId, UserQueryModel q);
    Task<IEnumerable<IdmUser>> ListUsersAsync(Guid applicationId, IEnumerable<Guid> userIds);
    Task<IEnumerable<IdmUser>> ListActiveUsersAsync(Guid applicationId, IEnumerable<Guid> userIds);
    Task<IEnumerable<IdmUser>> ListUsersAsync(IEnumerable<Guid> userIds);
    Task<IdmUser> SaveAsync(Guid applicationId, IdmUser idmUser, Guid actorId);
    Task<IEnumerable<IdmUser>> SaveAsync(Guid applicationId, IEnumerable<IdmUser> idmUsers, Guid actorId);
    Task<IdmUser> FindAsync(Guid applicationId, Guid userId);
    Task<IdmUser> FindAsync(Guid applicationId, Guid userId, bool ignoreCache);
    Task<IdmUser> FindUserByUsernameAsync(Guid applicationId, string username);
    Task<IdmUser> FindUserByUsernameAsync(Guid applicationId, string username, bool ignoreCache);
    Task<IdmUser> FindUserByPhoneNumberAsync(Guid applicationId, string phoneNumber);
    Task<IdmUser> FindUserByEmailAsync(Guid applicationId, string email);
    Task<IdmUser> DeleteAsync(Guid applicationId, Guid userId);
    Task<IdmUser> DeleteAsync(Guid applicationId, string username);
    Task<IEnumerable<IdmUser>> DeleteAsync(Guid applicationId, IEnumerable<Guid> userIds);
    void InvalidCache(Guid applicationId, Guid userId);
    void InvalidCache(Guid applicationId, IEnumerable<Guid> userIds);
}

public interface IUserAppService
{
    Task<IEnumerable<ApplicationModel>> GetApplicationByUserAsync(Guid applicationId, RequestUser user);
}

public interface IUserMapRoleService
{
}

public interface IUserManageAppAfterDeletedInterceptor
{
}

public interface IUserManageAppAfterSavedInterceptor
{
}

public class UserService
{
    private readonly IUserRepository _userRepository;

    public UserService(IUserRepository userRepository,
        IUserMapRoleService userMapRoleService,
        IUserAppService userAppService,
        IAspNetUserLoginRepository aspNetUserLoginRepository,
        ITwoFactorAuthenticationResolver twoFactorAuthenticationResolver,
        IEnumerable<IUserBeforeSaveInterceptor> userBeforeSaveInterceptors,
        IEnumerable<IUserAfterDeletedInterceptor> userAfterDeletedInterceptors,
        IEnumerable<IUserAfterSavedInterceptor> userAfterSavedInterceptors,
        IConfiguration configuration,
        ILogger<UserService> logger)
    {
        _userRepository = userRepository;
    }

    public virtual Task<IdmUser> FindByUsernameAsync(Guid applicationId, string username) => _userRepository.FindUserByUsernameAsync(applicationId, username);
}

public class UserAppService : IUserAppService
{
    private readonly UsersManagementDataContext _dbContext;
    private readonly IApplicationRepository _applicationRepository;

    public UserAppService(UsersManagementDataContext dbContext,
        IApplicationRepository applicationRepository,
        IUserRepository userRepository,
        IEnumerable<IUserManageAppAfterDeletedInterceptor> userManageAppAfterDeletedInterceptors,
        IEnumerable<IUserManageAppAfterSavedInterceptor> userManageAppAfterSavedInterceptors)
    {
        _dbContext = dbContext;
        _applicationRepository = applicationRepository;
    }

    /// <summary>
    /// Returns the applications linked to the user.
    /// </summary>
    public virtual async Task<IEnumerable<ApplicationModel>> GetApplicationByUserAsync(Guid applicationId, RequestUser user)
    {
        var appIds = await _dbContext.UserApplications.Where(x => x.UserId == user.UserId).Select(x => x.AppId).ToListAsync();
        return (await _applicationRepository.ListByIdsAsync(appIds)).ToList().AutoMap<SystemApplication, ApplicationModel>();
    }
}
