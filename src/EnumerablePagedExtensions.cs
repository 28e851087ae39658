namespace uSync.Expansions.Core;

/// <summary>
///  Extensions for paging through Linq queries. 
///  (I have no idea why these aren't built into linq)
/// </summary>
public static class EnumerablePagedExtensions
{
    /// <summary>
    ///  Return a page of an enumerable (the whole list when the page size is zero)
    /// </summary>
    public static IList<TObject> GetPage<TObject>(this IEnumerable<TObject> list, int page, int pageSize)
    {
        // A page size of zero means "no paging", so the whole list comes back. A null list gives
        // an empty list, never null.
        if (pageSize == 0) return list?.ToList() ?? [];
        // Pages are zero-based. Page 2 of size 10 skips 20 and takes up to 10.
        return list?.Skip(page * pageSize).Take(pageSize).ToList() ?? [];
    }

    /// <summary>
    ///  Does the page from a list have additional pages
    /// </summary>
    public static bool HasMorePages<TObject>(this IEnumerable<TObject> list, int page, int pageSize)
        => list != null && ((page * pageSize) + pageSize) < list.Count();

    /// <summary>
    ///  Get the maximum number of pages you can get.
    /// </summary>
    public static decimal PageCount<TObject>(this IEnumerable<TObject> list, int pageSize)
        => list != null ? (int)Math.Ceiling(list.Count() / (decimal)pageSize) : 0;
}
