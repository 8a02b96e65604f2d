// Stand-in for the SERP framework, which no registry serves: object mapping and sort input.
using Mapster;

namespace SERP.Framework.Common;

public static class MappingExtensions
{
    /// <summary>
    /// Copies the same-named properties of the source into a new TDest.
    /// </summary>
    public static TDest AutoMap<TSource, TDest>(this TSource source) => source.Adapt<TSource, TDest>();

    public static List<TDest> AutoMap<TSource, TDest>(this List<TSource> source) => source.Adapt<List<TSource>, List<TDest>>();
}

public static class QueryUtils
{
    /// <summary>
    /// Turns sort input such as "-Name,Email" (a minus for descending) into "Name desc, Email asc".
    /// </summary>
    public static string FormatSortInput(string sort) =>
        string.Join(", ", sort.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
            .Select(x => x.StartsWith('-') ? $"{x[1..]} desc" : $"{x.TrimStart('+')} asc"));
}
