// Stand-in for the SERP framework, which no registry serves: paging, the calling user and async projection.
namespace SERP.Framework.Business;

public class RequestUser
{
    public Guid UserId { get; set; }
    public bool IsSuperUser { get; set; }
}

public class Pagination<T>
{
    public Pagination(IEnumerable<T> content, int totalRecords, int currentPage, int pageSize)
    {
        Content = content;
        TotalRecords = totalRecords;
        CurrentPage = currentPage;
        PageSize = pageSize;
    }

    public IEnumerable<T> Content { get; }
    public int TotalRecords { get; }
    public int CurrentPage { get; }
    public int PageSize { get; }
}

public static class EnumerableExtensions
{
    /// <summary>
    /// Awaits the selector for one item after another, so one DbContext never runs two queries at once.
    /// </summary>
    public static async Task<IEnumerable<TResult>> SelectAsync<T, TResult>(this IEnumerable<T> source, Func<T, Task<TResult>> selector)
    {
        var results = new List<TResult>();
        foreach (var item in source)
        {
            results.Add(await selector(item));
        }
        return results;
    }
}
