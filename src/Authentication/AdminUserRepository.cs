/*
 * Stores and loads IdmUser records for one application at a time through the Entity Framework data
 * context, and caches single-user lookups per application and user. A user belongs to an
 * application when its own ApplicationId matches, when a UserApplications row links it to that
 * application, or when it is a super user. The list methods query only Ids and then resolve each
 * Id through FindAsync, so their results come from the cache wherever an entry exists. The save
 * and delete methods commit changes first and then remove the affected cache keys, so the next
 * FindAsync reloads from the database. The username, phone and email lookups skip the cache and
 * always query the database.
 */
using LinqKit;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;

using SERP.Framework.Business;
using SERP.Framework.Cache;
using SERP.Framework.Common;
using SERP.Framework.DB.Extensions;
using SERP.Framework.Entities;
using SERP.Identity.Business.Services;
using SERP.Identity.DB;
using SERP.Identity.DB.Entities;
using SERP.Identity.Entities.Enums;
using SERP.Identity.Models.UserModels;
using System.Collections.Concurrent;
using System.Linq.Expressions;

namespace Narwhal.Fe.InfrastructureMvc.Business.Authentication
{
    /// <summary>
    /// Repository for IdmUser rows that combines data-context queries with an ICacheService keyed
    /// by application and user Id.
    /// </summary>
    public class AdminUserRepository : IUserRepository
    {
        // Cache
        private const string CachePrefix = "SERP-users-";
        /// <summary>
        /// Holds one SemaphoreSlim per key. The code below only uses the single key "mylock", so
        /// every uncached Id lookup made through this instance waits for the one before it.
        /// </summary>
        private readonly ConcurrentDictionary<object, SemaphoreSlim> _locks = new ConcurrentDictionary<object, SemaphoreSlim>();

        // CONFIG
        private readonly ILogger<AdminUserRepository> _logger;
        private readonly UsersManagementDataContext _dbContext;
        private readonly ICacheService _cacheService;
        public const string ErrorMessage_UserNotFound = "UserNotFound";

        public AdminUserRepository(UsersManagementDataContext dbContext, ICacheService cacheService, ILogger<AdminUserRepository> logger)
        {
            _dbContext = dbContext;
            _cacheService = cacheService;
            _logger = logger;
        }

        #region [ ListAll ]
        /// <summary>
        /// Returns every user the application can see, including hidden super users, each resolved
        /// through the cache by FindAsync.
        /// </summary>
        public virtual async Task<IEnumerable<IdmUser>> ListAllAsync(Guid applicationId)
        {
            // The linked user Ids are loaded into memory first, so the Users query can test
            // membership with Contains.
            var usersInApp = await _dbContext.UserApplications.Where(x => x.AppId == applicationId).Select(x => x.UserId).ToListAsync();

            return await (await _dbContext.Users
                                        .Where(u => u.ApplicationId.Equals(applicationId) || usersInApp.Contains(u.Id) || u.IsSuperUser == true)
                                        .Select(x => x.Id)
                                        .ToListAsync())
                                    .SelectAsync(async x => await FindAsync(applicationId, x));
        }
        #endregion [ ListAll ]

        #region [ List ]
        /// <summary>
        /// Applies the filters from BuildQuery, selects only the matching Ids, and loads each full
        /// user through FindAsync.
        /// </summary>
        public virtual async Task<IEnumerable<IdmUser>> ListAsync(Guid applicationId, UserQueryModel q)
        {
            var where = await BuildQuery(applicationId, q);

            return await (await _dbContext.Users.AsQueryable()
                                        .Where(where)
                                        .Select(x => x.Id)
                                        .ToListAsync())
                                    .SelectAsync(async x => await FindAsync(applicationId, x));
        }

        /// <summary>
        /// Pages over the users that match BuildQuery. Each Id on the page is then resolved through
        /// FindAsync, and the result keeps the page's total record count.
        /// </summary>
        public virtual async Task<Pagination<IdmUser>> GetPageAsync(Guid applicationId, UserQueryModel q)
        {
            var where = await BuildQuery(applicationId, q);

            var query = _dbContext.Users.AsQueryable();

            query = query.Where(where);

            // When Sort is blank, the query is ordered by Name and orderBy stays empty. Otherwise
            // the formatted sort string goes to GetIdsPagedAsync instead.
            var orderBy = string.Empty;
            if (string.IsNullOrWhiteSpace(q.Sort))
            {
                query = query.OrderBy(x => x.Name);
            }
            else
            {
                orderBy = QueryUtils.FormatSortInput(q.Sort);
            }

            // The ??= operators write the defaults back into the caller's model. A query with no
            // paging values leaves q.CurrentPage at 1 and q.PageSize at 20.
            var paged = await query.GetIdsPagedAsync(q.CurrentPage ??= 1, q.PageSize ??= 20, orderBy);
            return new Pagination<IdmUser>(await paged.Content.SelectAsync(async x => await FindAsync(applicationId, x)), paged.TotalRecords, paged.CurrentPage, paged.PageSize);

        }

        #endregion [ List ]

        #region [ ListUsers ]
        /// <summary>
        /// Matches only users whose own ApplicationId is this application. Users linked through
        /// UserApplications and super users from other applications are left out.
        /// </summary>
        public virtual async Task<IEnumerable<IdmUser>> ListUsersAsync(Guid applicationId, IEnumerable<Guid> userIds)
        {
            return await (await _dbContext.Users
                                        .Where(x => x.ApplicationId == applicationId && userIds.Contains(x.Id))
                                        .Select(x => x.Id)
                                        .ToListAsync())
                                    .SelectAsync(async x => await FindAsync(applicationId, x));
        }

        /// <summary>
        /// Same as ListUsersAsync, but also drops users whose IsActive is null or false.
        /// </summary>
        public virtual async Task<IEnumerable<IdmUser>> ListActiveUsersAsync(Guid applicationId, IEnumerable<Guid> userIds)
        {
            return await (await _dbContext.Users
                                        .Where(x => x.ApplicationId == applicationId && x.IsActive.HasValue && x.IsActive.Value && userIds.Contains(x.Id))
                                        .Select(x => x.Id)
                                        .ToListAsync())
                                    .SelectAsync(async x => await FindAsync(applicationId, x));
        }

        /// <summary>
        /// Finds the Ids across all applications and caches each user under its own ApplicationId,
        /// so each entry shares a key with FindAsync for that application.
        /// </summary>
        public virtual async Task<IEnumerable<IdmUser>> ListUsersAsync(IEnumerable<Guid> userIds)
        {
            return await (await _dbContext.Users
                                        .Where(x => userIds.Contains(x.Id))
                                        .Select(x => new { x.Id, x.ApplicationId })
                                        .ToListAsync())
                                    .SelectAsync(async x => await FindAsync(x.ApplicationId, x.Id));
        }
        #endregion [ ListUsers ]

        #region [ Save ]
        /// <summary>
        /// Wraps one user in an array and returns the first saved user, which is the same object
        /// that was passed in.
        /// </summary>
        public virtual async Task<IdmUser> SaveAsync(Guid applicationId, IdmUser idmUser, Guid actorId)
        {
            var res = await SaveAsync(applicationId, new[] { idmUser }, actorId);
            return res?.FirstOrDefault();
        }

        /// <summary>
        /// Inserts users that have no Id and updates users that already exist, all in one
        /// SaveChangesAsync call. It returns the caller's objects, not the tracked entities.
        /// </summary>
        public virtual async Task<IEnumerable<IdmUser>> SaveAsync(Guid applicationId, IEnumerable<IdmUser> idmUsers, Guid actorId)
        {
            var updated = new List<IdmUser>();
            foreach (var idmUser in idmUsers)
            {
                IdmUser existingUser = null;
                // An empty Id marks a new user. It gets a fresh Guid here, so the cache key built
                // after saving matches the stored row.
                if (idmUser.Id == Guid.Empty)
                {
                    idmUser.Id = Guid.NewGuid();
                    idmUser.ApplicationId = applicationId;
                }
                else
                {
                    // Loads a tracked entity with no AsNoTracking, so the field copies below are
                    // picked up by SaveChangesAsync.
                    existingUser = await FindUserWithoutCache(applicationId, idmUser.Id);
                }

                // A non-empty Id that no user visible to this application has falls through to Add
                // and keeps the caller's Id. When another application's user holds that Id, the
                // insert fails on the key, so that user is never overwritten.
                if (existingUser != null)
                {
                    #region Update
                    // Every field listed below is overwritten from the input, including null
                    // values. A caller that sends a partly filled user clears the fields it leaves
                    // out.
                    existingUser.UserName = idmUser.UserName;
                    existingUser.Name = idmUser.Name;
                    existingUser.PhoneNumber = idmUser.PhoneNumber;
                    existingUser.Email = idmUser.Email;
                    existingUser.AvatarUrl = idmUser.AvatarUrl;
                    existingUser.Type = idmUser.Type;
                    existingUser.Password = idmUser.Password;
                    existingUser.PasswordSalt = idmUser.PasswordSalt;
                    existingUser.SettingValues = idmUser.SettingValues;
                    existingUser.UserDetail = idmUser.UserDetail;
                    existingUser.IsActive = idmUser.IsActive;
                    existingUser.JoinDate = idmUser.JoinDate;
                    existingUser.LastActivityDate = idmUser.LastActivityDate;
                    existingUser.LastLoginDate = idmUser.LastLoginDate;
                    existingUser.LastLogoutDate = idmUser.LastLogoutDate;
                    existingUser.FailedPassCount = idmUser.FailedPassCount;
                    existingUser.LastFailedPassTime = idmUser.LastFailedPassTime;
                    existingUser.LockTime = idmUser.LockTime;
                    existingUser.ForceChangePassword = idmUser.ForceChangePassword;
                    existingUser.LastChangePassword = idmUser.LastChangePassword;
                    existingUser.UserProfile = idmUser.UserProfile;
                    existingUser.UserProfile2 = idmUser.UserProfile2;
                    existingUser.LabelsObjs = idmUser.LabelsObjs;
                    existingUser.TypeObj = idmUser.TypeObj;
                    existingUser.GroupType = idmUser.GroupType;
                    existingUser.GroupId = idmUser.GroupId;
                    existingUser.GroupName = idmUser.GroupName;
                    existingUser.MetadataContentObjs = idmUser.MetadataContentObjs;
                    existingUser.MetaContentType = idmUser.MetaContentType;
                    existingUser.TwoFactorEnabled = idmUser.TwoFactorEnabled;
                    existingUser.TwoFactorRefProvider = idmUser.TwoFactorRefProvider;
                    existingUser.TwoFactorSecret = idmUser.TwoFactorSecret;

                    // Marks the update with the acting user. CreateTracking is not called here, so
                    // the existing creation data is kept.
                    existingUser.UpdateTracking(actorId);
                    _dbContext.Users.Update(existingUser);
                    #endregion [ Update ]
                }
                else
                {
                    #region Add
                    // New users always belong to the saving application, whatever ApplicationId
                    // the input carried.
                    idmUser.ApplicationId = applicationId;
                    idmUser.CreateTracking(actorId);
                    idmUser.UpdateTracking(actorId);
                    _dbContext.Users.Add(idmUser);
                    #endregion [ Add ]
                }

                // Collects the input object for both inserts and updates, so the returned list and
                // the cache invalidation cover every saved Id.
                updated.Add(idmUser);
            }

            // One commit covers the whole batch. If it throws, no cache entry is removed and the
            // exception reaches the caller.
            await _dbContext.SaveChangesAsync();
            // Invalidation runs only after a successful commit, so a cached copy cannot outlive
            // the change that made it out of date.
            foreach (var item in updated)
            {
                InvalidCache(applicationId, item.Id);
            }

            return updated;

        }
        #endregion [ Save ]

        #region [ Find ]
        /// <summary>
        /// Default lookup that reads from the cache and falls back to the database when no entry
        /// exists.
        /// </summary>
        public virtual async Task<IdmUser> FindAsync(Guid applicationId, Guid userId)
        {
            return await FindAsync(applicationId, userId, false);
        }

        /// <summary>
        /// With ignoreCache set, the database result always replaces the cache entry. Otherwise the
        /// cached value is returned, or it is created through FindUserWithoutCache.
        /// </summary>
        public virtual async Task<IdmUser> FindAsync(Guid applicationId, Guid userId, bool ignoreCache)
        {
            if (ignoreCache)
            {
                // Both branches build the same key, so a forced reload refreshes exactly the entry
                // that the cached path reads.
                var cacheKey = BuildCacheKey(applicationId, userId);
                var res = await FindUserWithoutCache(applicationId, userId);
                await _cacheService.Set(cacheKey, res);
                return res;
            }
            else
            {
                var cacheKey = BuildCacheKey(applicationId, userId);
                return await _cacheService.GetOrCreate(cacheKey, async () => await FindUserWithoutCache(applicationId, userId));
            }
        }

        public virtual async Task<IdmUser> FindUserByUsernameAsync(Guid applicationId, string username)
        {
            return await FindUserByUsernameAsync(applicationId, username, false);
        }

        /// <summary>
        /// The ignoreCache flag has no effect here, because the lookup always goes straight to the
        /// database.
        /// </summary>
        public virtual async Task<IdmUser> FindUserByUsernameAsync(Guid applicationId, string username, bool ignoreCache)
        {
            return await FindUserWithoutCache(applicationId, username);
        }

        /// <summary>
        /// Returns the first visible user whose phone number equals the argument exactly. A null
        /// phoneNumber matches nobody because of the null check below.
        /// </summary>
        public virtual async Task<IdmUser> FindUserByPhoneNumberAsync(Guid applicationId, string phoneNumber)
        {
            var usersInApp = await _dbContext.UserApplications.AsNoTracking()
                    .Where(x => x.AppId == applicationId)
                    .Select(x => x.UserId)
                    .ToListAsync();


            // AsNoTracking means the returned user is not tracked by the context, so changing it
            // does not update the row on the next SaveChangesAsync.
            return await _dbContext.Users
                        .AsNoTracking()
                        .Where(u => (u.ApplicationId.Equals(applicationId) || usersInApp.Contains(u.Id) || u.IsSuperUser == true) &&
                            u.PhoneNumber != null && u.PhoneNumber == phoneNumber)
                        .FirstOrDefaultAsync();
        }

        /// <summary>
        /// Same visibility rule as the phone lookup. Here the result is tracked by the context.
        /// </summary>
        public virtual async Task<IdmUser> FindUserByEmailAsync(Guid applicationId, string email)
        {
            var usersInApp = await _dbContext.UserApplications.Where(x => x.AppId == applicationId).Select(x => x.UserId).ToListAsync();

            return await _dbContext.Users
                                        .Where(u => u.ApplicationId.Equals(applicationId) || usersInApp.Contains(u.Id) || u.IsSuperUser == true)
                                        .Where(u => u.Email != null && u.Email == email)
                                        .FirstOrDefaultAsync();
        }
        #endregion [ Find ]

        #region [ Delete ]
        /// <summary>
        /// Throws an ArgumentException with the message "UserNotFound" when no visible user has the
        /// Id, and otherwise removes the user and clears its cache entry.
        /// </summary>
        public virtual async Task<IdmUser> DeleteAsync(Guid applicationId, Guid userId)
        {
            // Goes through the cached lookup, so the entity passed to Remove can come from the
            // cache instead of a fresh query.
            var user = await FindAsync(applicationId, userId);
            if (user == null)
                throw new ArgumentException(ErrorMessage_UserNotFound);

            _dbContext.Users.Remove(user);
            await _dbContext.SaveChangesAsync();

            InvalidCache(applicationId,userId);

            return user;
        }

        /// <summary>
        /// Resolves the user by username straight from the database, then removes the row and
        /// clears the cache under the user's Id.
        /// </summary>
        public virtual async Task<IdmUser> DeleteAsync(Guid applicationId, string username)
        {
            var user = await FindUserByUsernameAsync(applicationId, username);
            if (user == null)
            {
                throw new ArgumentException(ErrorMessage_UserNotFound);
            }

            _dbContext.Users.Remove(user);
            await _dbContext.SaveChangesAsync();

            InvalidCache(applicationId, user.Id);

            return user;
        }

        /// <summary>
        /// Deletes the users that ListUsersAsync finds for this application and returns them.
        /// </summary>
        public virtual async Task<IEnumerable<IdmUser>> DeleteAsync(Guid applicationId, IEnumerable<Guid> userIds)
        {
            // Only users whose own ApplicationId matches are removed. Ids that are linked or
            // missing are skipped without an error.
            var users = await ListUsersAsync(applicationId, userIds);
            if (users == null)
            {
                throw new ArgumentException(ErrorMessage_UserNotFound);
            }

            _dbContext.Users.RemoveRange(users);
            await _dbContext.SaveChangesAsync();

            // Clears the cache for every requested Id, including the ones that were not found or
            // not deleted.
            InvalidCache(applicationId, userIds);

            return users;
        }
        #endregion [ Delete ]

        #region [ Cache ]
        /// <summary>
        /// The prefix already ends in a dash, so the key contains a double dash. For application A
        /// and user U the key is "SERP-users--A-U".
        /// </summary>
        private string BuildCacheKey(Guid applicationId, Guid userId)
        {
            return $"{CachePrefix}-{applicationId}-{userId}";
        }

        /// <summary>
        /// Removes one user's cache entry. Other classes can call it after changing users without
        /// going through this repository.
        /// </summary>
        public void InvalidCache(Guid applicationId, Guid userId)
        {
            var cacheKey = BuildCacheKey(applicationId, userId);
            _cacheService.Remove(cacheKey);
        }

        /// <summary>
        /// Clears each Id in turn. An empty sequence does nothing.
        /// </summary>
        public void InvalidCache(Guid applicationId, IEnumerable<Guid> userIds)
        {
            foreach (var userId in userIds)
            {
                InvalidCache(applicationId, userId);
            }
        }
        #endregion [ Cache ]

        #region [ Helpers ]

        /// <summary>
        /// Looks up a user by Id with the application's visibility rule and no cache. This is the
        /// loader that FindAsync and SaveAsync rely on.
        /// </summary>
        protected async Task<IdmUser> FindUserWithoutCache(Guid applicationId, Guid userId)
        {
            // The constant key always returns the same semaphore, which holds one slot. The
            // finally block releases it even when the query throws.
            var mylock = _locks.GetOrAdd("mylock", k => new SemaphoreSlim(1, 1));
            await mylock.WaitAsync();
            try
            {
                // The linked Ids are fetched on each call. Any user linked to the application
                // therefore counts as visible, even when its own ApplicationId is different.
                var usersInApp = await _dbContext.UserApplications.Where(x => x.AppId == applicationId).Select(x => x.UserId).ToListAsync();

                return await _dbContext.Users
                            .Where(u => u.ApplicationId.Equals(applicationId) || usersInApp.Contains(u.Id) || u.IsSuperUser == true)
                            .Where(u => u.Id == userId)
                            .FirstOrDefaultAsync();
            }
            finally
            {
                mylock.Release();
            }
        }


        /// <summary>
        /// Looks up a user by exact username with the same visibility rule. The Any() check only
        /// skips the Contains test when the application has no linked users.
        /// </summary>
        protected virtual async Task<IdmUser> FindUserWithoutCache(Guid applicationId, string username)
        {
            var usersInApp = await _dbContext.UserApplications.Where(x => x.AppId == applicationId).Select(x => x.UserId).ToListAsync();

            return await _dbContext.Users
                        .Where(u => u.ApplicationId.Equals(applicationId) || 
                                     (usersInApp.Any() && usersInApp.Contains(u.Id)) ||
                                     u.IsSuperUser == true)
                        .Where(u => u.UserName == username)
                        .FirstOrDefaultAsync();
        }



        /// <summary>
        /// Builds the filter for ListAsync and GetPageAsync from the optional fields of q. Each
        /// field that is set adds an AND condition.
        /// </summary>
        private async Task<Expression<Func<IdmUser, bool>>> BuildQuery(Guid applicationId, UserQueryModel q)
        {
            // Unlike the Find methods, this scope has no super-user clause. A super user is listed
            // only when it belongs to or is linked to the application.
            var usersInApp = await _dbContext.UserApplications.Where(x => x.AppId == applicationId).Select(x => x.UserId).ToListAsync();


            // A super user that belongs to the application is still hidden from the list when
            // IsHidden is true.
            var where = PredicateBuilder.New<IdmUser>();
            where = where.And(x => x.ApplicationId == applicationId ||
                                (usersInApp.Contains(x.Id)));

            where = where.And(s => s.IsSuperUser == null || s.IsSuperUser == false || (s.IsSuperUser == true && s.IsHidden == false));

            if (q.Type.HasValue)
                where = where.And(s => s.Type == q.Type);

            if (q.Id.HasValue)
                where = where.And(s => s.Id == q.Id);

            // A non-null but empty ListId matches no user, so the query returns nothing.
            if (q.ListId != null)
                where = where.And(s => q.ListId.Contains(s.Id));

            // Compares IsActive to the requested value, so rows with a null IsActive never match
            // either true or false.
            if (q.IsActive.HasValue)
                where = where.And(s => s.IsActive == q.IsActive.Value);

            if (!string.IsNullOrEmpty(q.GroupType))
                where = where.And(s => s.GroupType == q.GroupType);

            // UserTypes
            if (q.UserTypes != null && q.UserTypes.Any())
            {
                // The types are wrapped in commas so that each match is exact. For types 1 and 3
                // the string is ",1,3,", and a user of type 13 does not match because ",13," is
                // not in it.
                var userTypes = $",{string.Join(",", q.UserTypes.Select(x => (int)x))},";
                where = where.And(s => s.Type != null && userTypes.Contains("," + s.Type + ","));
            }

            // UserName
            if (!string.IsNullOrEmpty(q.UserName))
                where = where.And(s => s.UserName.Contains(q.UserName.ToLower()));


            // CreatedOnDateFrom
            if (q.CreatedOnDateFrom.HasValue)
                where = where.And(s => s.CreatedOnDate != null && s.CreatedOnDate.Value.Date >= q.CreatedOnDateFrom.Value.Date);

            // CreatedOnDateTo
            if (q.CreatedOnDateTo.HasValue)
                where = where.And(s => s.CreatedOnDate != null && s.CreatedOnDate.Value.Date <= q.CreatedOnDateTo.Value.Date);

            // UserName
            if (!string.IsNullOrEmpty(q.UserName))
                where = where.And(s => s.UserName.Contains(q.UserName.ToLower()));

            // Each search term adds an OR branch that matches the term, case-insensitively, in
            // UserName, Name, Email or UserProfile.
            if (q.ListTextSearch != null && q.ListTextSearch.Any())
            {
                var predicateOr = PredicateBuilder.New<IdmUser>();
                foreach (var txt in q.ListTextSearch)
                {
                    predicateOr = predicateOr.Or((s => s.UserName.ToLower().Contains(txt.ToLower()) ||
                                        (!string.IsNullOrWhiteSpace(s.Name) && s.Name.ToLower().Contains(txt.ToLower())) ||
                                        (!string.IsNullOrWhiteSpace(s.Email) && s.Email.ToLower().Contains(txt.ToLower())) ||
                                        (!string.IsNullOrWhiteSpace(s.UserProfile) && s.UserProfile.ToLower().Contains(txt.ToLower()))
                                ));
                }

                where.And(predicateOr);
            }

            // FullTextSearch
            if (!string.IsNullOrEmpty(q.FullTextSearch))
            {
                where = where.And(s => s.UserName.ToLower().Contains(q.FullTextSearch.ToLower()) ||
                                        (!string.IsNullOrWhiteSpace(s.Name) && s.Name.ToLower().Contains(q.FullTextSearch.ToLower())) ||
                                        (!string.IsNullOrWhiteSpace(s.Email) && s.Email.ToLower().Contains(q.FullTextSearch.ToLower())) ||
                                        (!string.IsNullOrWhiteSpace(s.UserProfile) && s.UserProfile.ToLower().Contains(q.FullTextSearch.ToLower())));
            }

            // UserProfile
            if (!string.IsNullOrEmpty(q.UserProfile))
                where = where.And(s => s.UserProfile.ToLower().Contains(q.UserProfile.ToLower()));

            // Returns the combined expression, which the callers pass to Where on the Users query.
            return where;
        }
        #endregion [ Helpers ]
    }
}
