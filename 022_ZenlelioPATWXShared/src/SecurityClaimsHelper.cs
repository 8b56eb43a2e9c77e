/*
 * Builds SecurityClaims objects for two ways of authenticating: a single app key claim, or a user
 * ID and password claim pair, each stored under its RESTAPIConstants parameter name.
 */
using com.quararex.common;
using com.quararex.communications.common;

namespace Zenlelio.PA.TWX.Shared
{
    public class SecurityClaimsHelper
    {
        public static SecurityClaims fromAppKey(string appKey)
        {
            SecurityClaims claims = new SecurityClaims();
            claims.addClaim(RESTAPIConstants.PARAM_APPKEY, appKey);
            return claims;
        }

        public static SecurityClaims fromCredentials(string uid, string pwd)
        {
            SecurityClaims claims = new SecurityClaims();
            claims.addClaim(RESTAPIConstants.PARAM_USERID, uid);
            claims.addClaim(RESTAPIConstants.PARAM_PASSWORD, pwd);
            return claims;
        }
    }
}
