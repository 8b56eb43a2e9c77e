/*
 * Base for export loaders, holding the feature context and a cancellation token. The token stays
 * CancellationToken.None until SetCancellationToken replaces it.
 */
using System.Threading;
using calnera.objectstore;
using calnera.objectstore.features;


namespace calnera.objectstore.excelexport
{
    internal class ExportFeatureLoader
    {
        protected IFeatureContext FeatureContext { get; private set; }
        protected CancellationToken Token { get; private set; }


        protected ExportFeatureLoader(IFeatureContext context)
        {
            this.FeatureContext = context;
            this.Token = CancellationToken.None;
        }


        public void SetCancellationToken(CancellationToken token)
        {
            this.Token = token;
        }
    }
}
