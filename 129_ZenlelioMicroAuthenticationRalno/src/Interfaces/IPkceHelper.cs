/*
 * Declares PKCE helpers: build a code verifier, derive its challenge, and base64url-encode bytes.
 */
namespace Zenlelio.Micro.Authentication.RalnoNia.Interfaces;

public interface IPkceHelper
{
  string CreateCodeVerifier(int byteLength = 64);
  string CreateCodeChallenge(string codeVerifier);
  string Base64UrlEncode(byte[] data);
}
