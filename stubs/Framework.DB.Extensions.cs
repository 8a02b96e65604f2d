// Stand-in for the SERP framework, which no registry serves: paging of ids in the database.
using Microsoft.EntityFrameworkCore;
using SERP.Framework.Business;
using SERP.Framework.Entities;
using System.Linq.Dynamic.Core;

namespace SERP.Framework.DB.Extensions;

public static class QueryableExtensions
{
    /// <summary>
    /// Applies orderBy (e.g. "Name desc, Email asc") when it is given, then counts and reads one page of ids.
    /// </summary>
    public static async Task<Pagination<Guid>> GetIdsPagedAsync<T>(this IQueryable<T> query, int currentPage, int pageSize, string orderBy) where T : BaseEntity
    {
        if (!string.IsNullOrWhiteSpace(orderBy))
        {
            query = query.OrderBy(orderBy);
        }
        var totalRecords = await query.CountAsync();
        var ids = await query.Skip((currentPage - 1) * pageSize).Take(pageSize).Select(x => x.Id).ToListAsync();
        return new Pagination<Guid>(ids, totalRecords, currentPage, pageSize);
    }
}
