/*
 * Holds the single shared client reference. GetClient returns null until SetClient is called, and
 * each SetClient replaces the previous reference.
 */
namespace Zenlelio.PA.TWX.Shared.Quararex
{
    public class ZenlelioClientManager : IZenlelioClientManager
    {
        private ZenlelioClient _zenlelioClient;

        public ZenlelioClient GetClient()
        {
            return _zenlelioClient;
        }

        public void SetClient(ZenlelioClient client)
        {
            _zenlelioClient = client;
        }
    }
}
