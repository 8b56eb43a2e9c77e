// Stand-in: the ZENLELIO ID OpenID Connect identity server and its sanctions-screening service.
// Serves discovery, keys, authorization (code + PKCE S256), token (code and refresh), userinfo,
// revocation and end-session over TLS on loopback, signs the ID token with its own RSA key, and
// answers the screening of each account from the results set on it. The account that signs in
// is the one set in Account; a null Account declines the sign-in (access_denied).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Security.Claims;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using Microsoft.IdentityModel.Tokens;

namespace Zenlelio.Services.StandIn
{
    public sealed class StandInAccount
    {
        public Guid Subject { get; set; } = Guid.NewGuid();
        public string Email { get; set; } = "";
        public string GivenName { get; set; } = "";
        public string FamilyName { get; set; } = "";
    }

    public sealed class IdentityServerStandIn : IDisposable
    {
        private const string ScreeningPath = "/api/v1/user-screenings/";

        private readonly LoopbackHttpServer server;
        private readonly RSA rsa = RSA.Create(2048);
        private readonly RsaSecurityKey signingKey;
        private readonly ConcurrentDictionary<string, PendingCode> codes = new();
        private readonly ConcurrentDictionary<string, StandInAccount> accessTokens = new();
        private readonly ConcurrentDictionary<string, Grant> refreshTokens = new();

        public IdentityServerStandIn(string clientId)
        {
            ClientId = clientId;
            signingKey = new RsaSecurityKey(rsa) { KeyId = Guid.NewGuid().ToString("N") };
            server = new LoopbackHttpServer(Handle, LoopbackCertificate.Certificate);
        }

        public string ClientId { get; }

        /// <summary>The issuer and base address (https://localhost:port).</summary>
        public string Issuer => server.BaseAddress;

        public string OpenIdConfiguration => Issuer + "/.well-known/openid-configuration";

        /// <summary>The account that signs in at the authorization endpoint.</summary>
        public StandInAccount? Account { get; set; }

        /// <summary>Seconds an access token lives.</summary>
        public int AccessTokenLifetime { get; set; } = 3600;

        /// <summary>Screening result ("Ok", "Blocked", "Pending") of each account; an account not listed is unknown (404).</summary>
        public ConcurrentDictionary<Guid, string> ScreeningResults { get; } = new();

        public int EndedSessions { get; private set; }

        public bool IsActive(string accessToken) => accessTokens.ContainsKey(accessToken);

        public void Dispose()
        {
            server.Dispose();
            rsa.Dispose();
        }

        private StandInResponse Handle(StandInRequest request)
        {
            switch (request.Method + " " + request.Path)
            {
                case "GET /.well-known/openid-configuration":
                    return Discovery();
                case "GET /jwks":
                    return Keys();
                case "GET /authorize":
                    return Authorize(request.Query);
                case "POST /token":
                    return Token(request.Form());
                case "GET /userinfo":
                    return UserInfo(request.Bearer());
                case "POST /revoke":
                    return Revoke(request.Form());
                case "GET /logout":
                    EndedSessions++;
                    return StandInResponse.Text(200, "<html><body>Signed out</body></html>", "text/html");
            }

            if (request.Method == "GET" && request.Path.StartsWith(ScreeningPath, StringComparison.Ordinal))
            {
                return Screening(request.Path.Substring(ScreeningPath.Length), request.Bearer());
            }

            return StandInResponse.Text(404, "not found");
        }

        private StandInResponse Discovery()
        {
            return StandInResponse.Json(200, JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["issuer"] = Issuer,
                ["authorization_endpoint"] = Issuer + "/authorize",
                ["token_endpoint"] = Issuer + "/token",
                ["userinfo_endpoint"] = Issuer + "/userinfo",
                ["revocation_endpoint"] = Issuer + "/revoke",
                ["end_session_endpoint"] = Issuer + "/logout",
                ["jwks_uri"] = Issuer + "/jwks",
                ["response_types_supported"] = new[] { "code" },
                ["subject_types_supported"] = new[] { "public" },
                ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
                ["code_challenge_methods_supported"] = new[] { "S256" },
            }));
        }

        private StandInResponse Keys()
        {
            RSAParameters parameters = rsa.ExportParameters(false);
            return StandInResponse.Json(200, JsonSerializer.Serialize(new
            {
                keys = new[]
                {
                    new { kty = "RSA", use = "sig", alg = "RS256", kid = signingKey.KeyId, n = Base64UrlEncoder.Encode(parameters.Modulus), e = Base64UrlEncoder.Encode(parameters.Exponent) }
                }
            }));
        }

        private StandInResponse Authorize(Dictionary<string, string> query)
        {
            query.TryGetValue("redirect_uri", out var redirectUri);
            if (!query.TryGetValue("client_id", out var clientId) || clientId != ClientId || string.IsNullOrEmpty(redirectUri))
            {
                return StandInResponse.Text(400, "unknown client or redirect URI");
            }

            query.TryGetValue("state", out var state);
            string separator = redirectUri!.Contains("?") ? "&" : "?";
            if (Account == null)
            {
                return StandInResponse.Redirect(redirectUri + separator + "error=access_denied&state=" + Uri.EscapeDataString(state ?? ""));
            }

            if (!query.TryGetValue("code_challenge", out var challenge) || query.TryGetValue("code_challenge_method", out var method) && method != "S256")
            {
                return StandInResponse.Redirect(redirectUri + separator + "error=invalid_request&state=" + Uri.EscapeDataString(state ?? ""));
            }

            string code = NewToken();
            codes[code] = new PendingCode
            {
                RedirectUri = redirectUri,
                Challenge = challenge,
                Nonce = query.TryGetValue("nonce", out var nonce) ? nonce : null,
                Scope = query.TryGetValue("scope", out var scope) ? scope : "openid",
                Account = Account,
            };
            return StandInResponse.Redirect(redirectUri + separator + "code=" + code + "&state=" + Uri.EscapeDataString(state ?? ""));
        }

        private StandInResponse Token(Dictionary<string, string> form)
        {
            form.TryGetValue("grant_type", out var grantType);
            if (!form.TryGetValue("client_id", out var clientId) || clientId != ClientId)
            {
                return TokenError("invalid_client");
            }

            if (grantType == "authorization_code")
            {
                if (!form.TryGetValue("code", out var code) || !codes.TryRemove(code, out var pending))
                {
                    return TokenError("invalid_grant");
                }
                form.TryGetValue("redirect_uri", out var redirectUri);
                form.TryGetValue("code_verifier", out var verifier);
                if (redirectUri != pending.RedirectUri || verifier == null || S256(verifier) != pending.Challenge)
                {
                    return TokenError("invalid_grant");
                }

                var grant = new Grant { Account = pending.Account, Scope = pending.Scope, Nonce = pending.Nonce };
                string refreshToken = NewToken();
                refreshTokens[refreshToken] = grant;
                return Tokens(grant, refreshToken);
            }

            if (grantType == "refresh_token")
            {
                if (!form.TryGetValue("refresh_token", out var refreshToken) || !refreshTokens.TryGetValue(refreshToken, out var grant))
                {
                    return TokenError("invalid_grant");
                }
                return Tokens(grant, refreshToken);
            }

            return TokenError("unsupported_grant_type");
        }

        private StandInResponse Tokens(Grant grant, string refreshToken)
        {
            string accessToken = NewToken();
            accessTokens[accessToken] = grant.Account;

            var claims = new List<Claim>
            {
                new("sub", grant.Account.Subject.ToString()),
                new("email", grant.Account.Email),
                new("given_name", grant.Account.GivenName),
                new("family_name", grant.Account.FamilyName),
                new("name", (grant.Account.GivenName + " " + grant.Account.FamilyName).Trim()),
            };
            if (grant.Nonce != null)
            {
                claims.Add(new Claim("nonce", grant.Nonce));
            }
            var now = DateTime.UtcNow;
            var idToken = new JwtSecurityTokenHandler().WriteToken(new JwtSecurityToken(
                Issuer, ClientId, claims, now, now.AddSeconds(AccessTokenLifetime), new SigningCredentials(signingKey, SecurityAlgorithms.RsaSha256)));

            return StandInResponse.Json(200, JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["access_token"] = accessToken,
                ["id_token"] = idToken,
                ["refresh_token"] = refreshToken,
                ["expires_in"] = AccessTokenLifetime,
                ["token_type"] = "Bearer",
                ["scope"] = grant.Scope,
            }));
        }

        private StandInResponse UserInfo(string? accessToken)
        {
            if (accessToken == null || !accessTokens.TryGetValue(accessToken, out var account))
            {
                return StandInResponse.Json(401, "{\"error\":\"invalid_token\"}");
            }
            return StandInResponse.Json(200, JsonSerializer.Serialize(new Dictionary<string, object>
            {
                ["sub"] = account.Subject.ToString(),
                ["email"] = account.Email,
                ["email_verified"] = true,
                ["given_name"] = account.GivenName,
                ["family_name"] = account.FamilyName,
                ["name"] = (account.GivenName + " " + account.FamilyName).Trim(),
            }));
        }

        private StandInResponse Revoke(Dictionary<string, string> form)
        {
            if (!form.TryGetValue("client_id", out var clientId) || clientId != ClientId)
            {
                return TokenError("invalid_client");
            }
            // RFC 7009: an unknown token is answered like a revoked one.
            if (form.TryGetValue("token", out var token))
            {
                accessTokens.TryRemove(token, out _);
                refreshTokens.TryRemove(token, out _);
            }
            return StandInResponse.Json(200, "{}");
        }

        private StandInResponse Screening(string accountText, string? accessToken)
        {
            if (accessToken == null || !accessTokens.ContainsKey(accessToken))
            {
                return StandInResponse.Json(401, "{\"status\":401,\"message\":\"Unauthorized\"}");
            }
            if (!Guid.TryParse(accountText, out var accountId) || !ScreeningResults.TryGetValue(accountId, out var result))
            {
                return StandInResponse.Json(404, "{\"status\":404,\"message\":\"Not found\"}");
            }
            return StandInResponse.Json(200, JsonSerializer.Serialize(new
            {
                status = 200,
                data = new
                {
                    accountId,
                    screeningResult = result,
                    screeningResultReceivedDateTime = result == "Pending" ? (DateTime?)null : DateTime.UtcNow,
                },
                message = "OK",
                apiVersion = "1",
            }));
        }

        private static StandInResponse TokenError(string error) => StandInResponse.Json(400, "{\"error\":\"" + error + "\"}");

        private static string NewToken()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }
            return Base64UrlEncoder.Encode(bytes);
        }

        private static string S256(string verifier)
        {
            using var sha = SHA256.Create();
            return Base64UrlEncoder.Encode(sha.ComputeHash(Encoding.ASCII.GetBytes(verifier)));
        }

        private sealed class PendingCode
        {
            public string RedirectUri { get; set; } = "";
            public string Challenge { get; set; } = "";
            public string? Nonce { get; set; }
            public string Scope { get; set; } = "";
            public StandInAccount Account { get; set; } = new();
        }

        private sealed class Grant
        {
            public StandInAccount Account { get; set; } = new();
            public string Scope { get; set; } = "";
            public string? Nonce { get; set; }
        }
    }
}
