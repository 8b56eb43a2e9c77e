/*
 * Lists the API version names this library supports, only "v1".
 */
namespace Zenrelio.AiModel
{
    public class SupportedApiVersions
    {
		public static readonly string[] Versions = new[] { "v1" };
    }
}
