/*
 * Hooks for ZipComponent; each post-copy operator runs on every staged file. The Default instance
 * is shared, so anything added to its list affects every component that uses it.
 */
using System.Collections.Generic;

namespace Zenlelio.PA.TWX.Shared.Modules.LogExport
{
    public class ZipComponentExtensions
    {
        public static readonly ZipComponentExtensions Default = new ZipComponentExtensions();

        public List<IPostCopyOperator> PostCopyOperators { get; set; } = new List<IPostCopyOperator>();
    }
}
