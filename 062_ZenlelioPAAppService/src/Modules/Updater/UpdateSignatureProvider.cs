/*
 * Forwards the helper's map of valid OTAC thumbprints to expiry times unchanged; OTACValidator
 * treats a ConnectionException from this call as an invalid package.
 */
using System;
using System.Collections.Generic;

namespace Zenlelio.PA.App.Service.Modules.Updater
{
    public class UpdateSignatureProvider : IUpdateSignatureProvider
    {
        private Zenlelio.PA.TWX.Shared.Helpers.IQuararexHelper _quararexHelper;
        public UpdateSignatureProvider(Zenlelio.PA.TWX.Shared.Helpers.IQuararexHelper quararexHelper)
        {
            _quararexHelper = quararexHelper;
        }
        public Dictionary<string, DateTime> GetOTACValidSignatures()
        {
            return _quararexHelper.GetValidOtacSignatures();
        }
    }
}
