/*
 * Stores named credential entries in a string-keyed dictionary, filled directly or by factories
 * that put an app-key or password callback, optionally with a user id, under RESTAPIConstants
 * keys. TwPasswordDelegate can be marshaled to native code as a cdecl function pointer receiving a
 * pointer and a maximum length. twCopyMemory exposes a raw native memory copy. ToString prints
 * string values but only the names of other entries.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using com.quararex.common;

namespace com.quararex.communications.common
{
    public class SecurityClaims
    {
        /// <summary>
        /// Callback method for a TWPassword object.
        /// </summary>
        /// <param name="password">A TWPassword pointer</param>
        /// <param name="maxLength">Max length allowed for the password</param>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public delegate void TwPasswordDelegate(IntPtr password, int maxLength);
        
        /// <summary>
        /// RtlMoveMemory copies length bytes and tolerates overlapping ranges. It checks no bounds,
        /// so both pointers must cover length bytes, and it loads only where kernel32.dll exists.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "RtlMoveMemory")]
        static extern void CopyMemory(IntPtr destination, IntPtr source, uint length);

        private Dictionary<String, Object> _claims = new Dictionary<string, object>();

        public SecurityClaims()
        {
            
        }

           public SecurityClaims(Dictionary<String, Object> claims)
           {
               if(claims != null)
               {
                  // The caller's dictionary is kept by reference, not copied, so later changes on
                  // either side are shared. A null argument keeps the empty dictionary from the
                  // field initializer.
                  _claims = claims;
              }
        }

        public Dictionary<String, Object> getClaims()
        {
           return _claims;
        }

        public static void twCopyMemory(IntPtr destination, IntPtr source, uint length)
        {
            CopyMemory(destination, source, length);
        }

        public static SecurityClaims fromAppKeyCallback(TwPasswordDelegate appKeyCallback)
        {
            SecurityClaims sc = new SecurityClaims();
            
            sc.addClaim(RESTAPIConstants.PARAM_APPKEY_CALLBACK, appKeyCallback);
            
            return sc;
        }

        public static SecurityClaims fromPasswordCallback(TwPasswordDelegate passwordCallback)
        {
            SecurityClaims sc = new SecurityClaims();
            
            sc.addClaim(RESTAPIConstants.PARAM_PASSWORD_CALLBACK, passwordCallback);
            
            return sc;
        }

        public static SecurityClaims fromCredentials(String uid, TwPasswordDelegate pwdCallback)
        {
            SecurityClaims sc = new SecurityClaims();
            
            sc.addClaim(RESTAPIConstants.PARAM_USERID, uid);
            sc.addClaim(RESTAPIConstants.PARAM_PASSWORD_CALLBACK, pwdCallback);

            return sc;
        }

        public bool hasClaims()
        {
            if (_claims.Count > 0)
            {
                return true;
            }
            return false;
        }

        public int count()
        {
            return _claims.Count;
        }

        public void addClaim(String name, Object value)
        {
            // Dictionary.Add throws ArgumentException for a name already present and
            // ArgumentNullException for a null name. A null value is allowed, which is how the
            // factories store a null callback.
            _claims.Add(name, value);
        }

        public override String ToString()
        {
            ObjectToString ots = new ObjectToString(GetType().Name);
            foreach (KeyValuePair<String, Object> entry in _claims)
            {
                String key = entry.Key;

                // Non-string values such as delegates go through the unlabeled append, so only the
                // key is printed: k1="v1" followed by a delegate under k2 gives "SecurityClaims
                // [k1: v1, k2]".
                if (entry.Value is String)
                {
                    String v = (String) entry.Value;
                    ots.append(key, v);
                }
                else
                {
                    ots.append(key);
                }
            }

            return ots.ToString();
        }
    }
}
