/*
 * Gathers every dataset name by requesting pages in turn, merging the non-null names into a set so
 * that duplicates collapse. It stops at the first empty page.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace AITrainings.ariviscloud;

internal static class CalneraCloudServiceExtensions
{
    public static async Task<ISet<string>>  GetAllDatasetsNamesAsync(
        this ICalneraCloudService service, int pageSize = 1000)
    {
        int page = 0;

        HashSet<string> allDatasetNames =new HashSet<string>();

        PagedDatasetResponse result = await service.GetAllDatasetsAsync(page, pageSize);
        while (result.Data.Count > 0)
        {
            allDatasetNames.UnionWith(result.Data.Select(d => d.Name).WhereNotNull());

            // A short page is taken as the last one. For example, with 1000 per page and 2400
            // datasets, the third page holds 400 and ends the loop.
            if (result.Data.Count < pageSize)
                break;
            ++page;
            result = await service.GetAllDatasetsAsync(page, pageSize);
        }

        return allDatasetNames;
    }

    private static IEnumerable<TSource> WhereNotNull<TSource>(this IEnumerable<TSource?> source) where TSource : class
    {
        foreach (TSource? item in source)
        {
            if (item != null)
                yield return item;
        }
    }
}
