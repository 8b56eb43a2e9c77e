/*
 * Sends synchronous HTTP requests through HttpWebRequest and returns the response as text, bytes,
 * an XmlDocument or a JObject. Every public method calls CreateWebRequest to apply timeout, proxy,
 * credentials, certificate handling and extra headers. It then sets the method, optionally
 * attaches a new CookieContainer, writes any body, calls GetResponse and reads the whole response
 * as UTF-8 text or raw bytes. When cookies are requested, the container is queried for the request
 * URL after the response closes, and cookiesToString folds the result into the body text, a JSON
 * property or an XML attribute. Error statuses surface as a WebException from GetResponse.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using log4net;
using Newtonsoft.Json.Linq;



namespace com.quararex.common.utils {
    /// <summary>
    /// All members are static and keep no per-call state in fields. Each request gets its own
    /// CookieContainer, credential and validation callback, so concurrent calls do not see each
    /// other's cookies or settings.
    /// </summary>
    public class HttpUtilities {
        private static readonly ILog LOG = LogManager.GetLogger(typeof(HttpUtilities));
        /// <summary>
        /// Name under which cookies are stored in results. LoadJSON, PostJSON and PutJSON add it as
        /// a JSON property, and LoadXML, PostXML and PutXML set it as an attribute on the root
        /// element.
        /// </summary>
        public static readonly string COOKIES_PROPERTY = "_cookies";

        /// <summary>
        /// Creates an HTTP web request using the given parameters.
        /// </summary>
        /// <param name="url"> The URL to make the request to </param>
        /// <param name="username"> The username for Basic authentication, or null </param>
        /// <param name="password"> The password for Basic authentication, ignored username is null </param>
        /// <param name="headers"> A set of headers to include in the HTTP request, or null </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors during a secure HTTP </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> An HTTP request object </returns>
        private static HttpWebRequest CreateWebRequest(String url, String username, String password, JObject headers, bool ignoreSSLErrors,
            double timeout, bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
            int proxyPort, string proxyScheme) {
            // Create a new request and configure it based on the various parameters.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            // The callback is set on this request's ServerCertificateValidationCallback rather
            // than on ServicePointManager, so other requests in the process keep the normal
            // certificate chain and host name checks.
            if (ignoreSSLErrors) {
                // Install a cert validator that always returns true, for this request only
                RemoteCertificateValidationCallback sslValidator = delegate (object sender, X509Certificate cert, X509Chain chain, SslPolicyErrors policyErrors) {
                    // Returning true accepts the server certificate whatever SslPolicyErrors
                    // reports, including a name mismatch, an untrusted root or an expired
                    // certificate.
                    return true;
                };
                // The delegate is attached before GetRequestStream or GetResponse is called by the
                // caller, which is when the TLS handshake runs and the callback is consulted.
                request.ServerCertificateValidationCallback = sslValidator;
            }

            // Timeout is in milliseconds. A value of zero or less skips the assignment, so the
            // request keeps the Timeout it was created with.
            if (timeout > 0) {
                // The cast truncates the fraction, so 2500.7 becomes 2500. A double beyond the int
                // range gives an unspecified int under the unchecked cast.
                request.Timeout = (int)timeout;
            }

            // When useProxy is false, request.Proxy is left as created, so whatever default proxy
            // the runtime picked still applies.
            if (useProxy) {
                // A null or empty scheme falls back to http, which the format call below puts in
                // front of the host.
                if (String.IsNullOrEmpty(proxyScheme))
                    proxyScheme = "http";
                if (!String.IsNullOrEmpty(proxyHost) && proxyPort != 0) {
                    // The scheme, host and port are joined as text. A host that is not a valid URI
                    // authority makes the WebProxy constructor throw a UriFormatException.
                    WebProxy proxy = new WebProxy(String.Format("{0}://{1}:{2}", proxyScheme, proxyHost, proxyPort));
                    request.Proxy = proxy;
                }
            }

            // Credentials are attached only when both username and password are non-null. A
            // username with a null password sends no credentials at all.
            if (username != null && password != null) {
                // Basic or NTLM authentication
                NetworkCredential cred = new NetworkCredential(username, password);
                // For NTLM, UseDefaultCredentials is switched off so the explicit credential is
                // used instead of the process identity. PreAuthenticate is enabled, and the domain
                // is copied onto the credential, where null leaves it unset.
                if (useNTLM) {
                    request.UseDefaultCredentials = false;
                    request.PreAuthenticate = true;
                    cred.Domain = domain;
                }
                // Without useNTLM the same NetworkCredential is attached with no domain. The
                // request answers whichever authentication challenge the server sends with it.
                request.Credentials = cred;
            }

            // Add any passed in headers
            if (headers != null) {
                // Each JSON property becomes one header, in the order the JObject holds them.
                // Restricted headers such as Content-Type, User-Agent or Accept cannot go through
                // Headers.Add on HttpWebRequest and raise an ArgumentException.
                foreach (KeyValuePair<String, JToken> pair in headers) {
                    String key = (String)pair.Key;
                    // ToString on a string JValue gives the bare text without quotes, so {"X-Id":
                    // "abc"} sends the header X-Id: abc, and a number 5 is sent as 5.
                    String value = pair.Value.ToString();
                    request.Headers.Add(key, value);
                }
            }
            // Method, CookieContainer and any body are left to the caller. Each of these has to be
            // set before GetRequestStream or GetResponse is called.
            return request;
        }

        /// <summary>
        /// Get HTTP cookies from a server endpoint.
        /// </summary>
        /// <param name="url"> The URL to request cookies from </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> The cookie </returns>
        public static string GetCookies(string url, string username, string password, JObject headers, bool ignoreSSLErrors,
            double timeout, bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
            int proxyPort, string proxyScheme) {
            // Create a request setup to do an HTTP GET
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // A container is attached unconditionally here so that Set-Cookie headers in the
            // response are captured. Without it, request.CookieContainer would be null at the
            // lookup below.
            request.CookieContainer = new CookieContainer();
            // No body is written, so the request goes out as a plain GET with only the headers and
            // credentials from CreateWebRequest.
            request.Method = "GET";

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read and discard the contents of the response
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                // The body is read to the end and thrown away, so the whole response has been
                // consumed before the response is closed.
                reader.ReadToEnd();
            }

            // Check for cookies... we can't see them from the response (the headers don't actually exist)
            //   so we ask the request for cookies from the original URL
            // This isn't a great idea as the rules for cookie caches use regex, so asking for partial matches
            //   can return cookies that don't belong! http://stackoverflow.com/questions/9334084/get-cookies-for-a-specific-uri
            response.Close();
            // Cookies are looked up for exactly the request URL and flattened by cookiesToString.
            // For example, cookies a=1 and b=2 give "a=1; b=2", and a response with no cookies
            // gives an empty string. A status of 400 or higher makes GetResponse throw a
            // WebException, so this line is not reached in that case.
            return cookiesToString(request.CookieContainer.GetCookies(new Uri(url)));
        }

        /// <summary>
        /// Issue a DELETE to an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A text string returned by the HTTP call (may be empty) </returns>
        public static string Delete(string url, string username, string password,
                    JObject headers, bool ignoreSSLErrors, bool withCookies, double timeout,
                    bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            // The result starts as an empty string and is replaced by the body read below.
            String content = "";

            // Create a request setup to do an HTTP DELETE
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // The container is attached only when withCookies is true. The cookie lookup after the
            // response checks the same flag, because CookieContainer is null otherwise.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // DELETE is sent without a body; only the headers and credentials from
            // CreateWebRequest go with it.
            request.Method = "DELETE";

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response to string
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                // The body is decoded as UTF-8, whatever charset the server declares, and an empty
                // body gives an empty string.
                content = reader.ReadToEnd();
            }
            response.Close();
            // The cookies are read only after the body has been read and the response closed, so
            // every Set-Cookie header has already been stored in the container.
            if (withCookies) {
                // The result is the cookies, one semicolon, then the body. Cookies a=1 and b=2
                // with body OK give "a=1; b=2;OK", and no cookies give ";OK". Cookies are
                // separated by a semicolon and a space, while the body follows a semicolon with no
                // space.
                content = cookiesToString(request.CookieContainer.GetCookies(new Uri(url))) + ";" + content;
            }
            return content;
        }

        /// <summary>
        /// Issue an HTTP GET to Load XML from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> An XML document returned by the HTTP call </returns>
        public static System.Xml.XmlDocument LoadXML(string url, string username, string password,
                    JObject headers, bool ignoreSSLErrors, bool withCookies, double timeout,
                    bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            // The result stays null until the body has been parsed inside the using block.
            System.Xml.XmlDocument result = null;

            // Create a request setup to do an HTTP GET
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // A new container is created for every call, so cookies from earlier calls are never
            // sent with this request.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // The method is set explicitly even though GET is HttpWebRequest's default, and no
            // body is written.
            request.Method = "GET";

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read and parse the contents of the response to XML
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                // The whole body is read before parsing, so the response stream is fully consumed
                // even when the XML turns out to be invalid.
                String content = reader.ReadToEnd();
                result = new System.Xml.XmlDocument();
                // LoadXml throws an XmlException for an empty or malformed body, so a response
                // that is not XML surfaces as an exception rather than a null result.
                result.LoadXml(content);
            }
            response.Close();
            if (withCookies) {
                String cookies = cookiesToString(request.CookieContainer.GetCookies(new Uri(url)));
                // Cookies are stored as an attribute on the root element, e.g. <data
                // _cookies="a=1; b=2">. SetAttribute replaces any attribute of that name already
                // sent by the server.
                result.DocumentElement.SetAttribute(COOKIES_PROPERTY, cookies);
            }
            return result;
        }

        /// <summary>
        /// Issue an HTTP GET to Load text from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A text string returned by the HTTP call (may be empty) </returns>
        public static String LoadText(string url, string username, string password,
                    JObject headers, bool ignoreSSLErrors, bool withCookies, double timeout,
                    bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            // The result starts as an empty string, which is what comes back when the server sends
            // an empty body.
            String content = "";

            // Create a request setup to do an HTTP GET
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // The container is attached only with withCookies, and the cookie lookup below checks
            // the same flag, since CookieContainer is null otherwise.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // GET is set explicitly, and nothing is written to the request stream.
            request.Method = "GET";

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response to string
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                // The body is decoded as UTF-8 regardless of the response's declared charset, so
                // other encodings can come back garbled.
                content = reader.ReadToEnd();
            }
            response.Close();
            if (withCookies) {
                // The same "cookies;body" format as Delete: cookie s=9 with body hello gives
                // "s=9;hello", and no cookies give ";hello".
                content = cookiesToString(request.CookieContainer.GetCookies(new Uri(url))) + ";" + content;
            }
            return content;
        }

        /// <summary>
        /// Issue an HTTP GET to load binary content from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A byte array of content returned by the HTTP GET (may be empty) </returns>
        public static byte[] LoadBinary(string url, string username, string password, JObject headers, bool ignoreSSLErrors,
            double timeout, bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
            int proxyPort, string proxyScheme) {
            // The array starts empty and is replaced by whatever readStreamToByteArray returns.
            byte[] content = new byte[0];

            // Create a request setup to do an HTTP GET
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // Cookies are not handled here, so no container is attached and any Set-Cookie headers
            // are ignored.
            request.Method = "GET";

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response to byte[]
            Stream stream = response.GetResponseStream();
            // The raw response bytes are read with no decoding, so binary payloads such as images
            // come back byte for byte.
            content = StreamUtilities.readStreamToByteArray(stream);
            // The response stream is closed before the response itself. Both are closed explicitly
            // here because no using block is involved.
            stream.Close();
            response.Close();
            return content;
        }

        /// <summary>
        /// Issue an HTTP GET to Load JSON from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A JSON object returned by the HTTP call (may be null) </returns>
        public static JObject LoadJSON(string url, string username, string password,
                    JObject headers, bool ignoreSSLErrors, bool withCookies, double timeout,
                    bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            JObject result = null;

            // Create a request setup to do an HTTP GET
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            request.Method = "GET";

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read and parse the contents of the response to JSON
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                result = JSONUtilities.readJSON(reader.ReadToEnd());
            }
            response.Close();
            if (withCookies) {
                String cookies = cookiesToString(request.CookieContainer.GetCookies(new Uri(url)));
                result.Add(COOKIES_PROPERTY, cookies);
            }
            return result;
        }

        /// <summary>
        /// Issue an HTTP POST to send and load text + cookies from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="content"> The text to POST </param>
        /// <param name="contentType"> The content type of the data being POSTed </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A text string returned by the HTTP call (may be an empty string) </returns>
        public static string PostText(string url, String content, string contentType, string username, string password,
            JObject headers, bool ignoreSSLErrors, bool withCookies, double timeout,
            bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            // The result starts as an empty string and is replaced by the response body below.
            String sresponse = "";

            // Create and setup a request for HTTP POST
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // The container goes on before GetRequestStream, since the request headers, cookies
            // included, are fixed once writing starts.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // A null content leaves Method at HttpWebRequest's default GET and sends no body or
            // Content-Type, so PostText(url, null, ...) behaves like LoadText.
            if (content != null) {
                request.Method = "POST";
                // contentType is passed through as given. Method and ContentType have to be set
                // before GetRequestStream, because after that the request can no longer be
                // changed.
                request.ContentType = contentType;

                // Write the text to the request
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream())) {
                    // StreamWriter's default encoding is UTF-8 without a byte-order mark.
                    // Disposing the writer closes the request stream before GetResponse, so the
                    // full body has been written when the request completes.
                    writer.Write(content);
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response to text
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                // The body is read as UTF-8 text whatever the declared charset, and an empty reply
                // gives an empty string.
                sresponse = reader.ReadToEnd();
            }
            response.Close();
            if (withCookies) {
                // The same "cookies;body" format as LoadText: cookie id=7 with body done gives
                // "id=7;done".
                sresponse = cookiesToString(request.CookieContainer.GetCookies(new Uri(url))) + ";" + sresponse;
            }
            return sresponse;
        }

        /// <summary>
        /// Issue an HTTP POST to send and load binary data from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="content"> The content to POST </param>
        /// <param name="mimeType"> The content type of the data being POSTed </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A binary image returned by the HTTP call (may be empty) </returns>
        public static byte[] PostImage(string url, byte[] content, string mimeType, string username, string password, JObject headers,
            bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            // The result starts as an empty array and is replaced by the bytes read from the
            // response.
            byte[] resp = new byte[0];

            // Create and setup a HTTP POST request
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // With null content the request stays a GET with no body. A non-null array, even one
            // of length zero, turns it into a POST.
            if (content != null) {
                // Only Method is set here; the request carries no Content-Type unless the server
                // or platform supplies one, and no cookies are handled.
                request.Method = "POST";

                // Write the binary content to the request
                using (Stream stream = request.GetRequestStream()) {
                    // The whole array is written from offset 0. The stream is disposed before
                    // GetResponse so the body is complete when the request is sent.
                    stream.Write(content, 0, content.Length);
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response to bytes
            resp = StreamUtilities.readStreamToByteArray(response.GetResponseStream());
            // The response body has been read in full into resp before the response is closed.
            response.Close();
            return resp;
        }

        /// <summary>
        /// Posts raw bytes and returns the raw response bytes. It follows the same flow as
        /// PostImage, with no Content-Type set and no cookie handling.
        /// </summary>
        public static byte[] PostBinary(string url, byte[] content, string username, string password, JObject headers,
            bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            byte[] resp = new byte[0];

            // Create and setup a HTTP POST request
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // Null content keeps the default GET and sends no body; any non-null array makes the
            // request a POST.
            if (content != null) {
                request.Method = "POST";

                // Write the binary content to the request
                using (Stream stream = request.GetRequestStream()) {
                    // The whole array is written in one call, and disposing the stream closes it
                    // before GetResponse.
                    stream.Write(content, 0, content.Length);
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response to bytes
            resp = StreamUtilities.readStreamToByteArray(response.GetResponseStream());
            // The response body has already been read into resp before the response is closed.
            response.Close();
            return resp;
        }

        /// <summary>
        /// Issue an HTTP POST to send and load JSON and cookies from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="content"> The content to POST </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A JSON object returned by the HTTP call (may me null) </returns>
        public static JObject PostJSON(string url, JObject content, string username, string password, JObject headers,
            bool ignoreSSLErrors, bool withCookies, double timeout,
            bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            // The result starts as null and is replaced by the parsed response below.
            JObject result = null;

            // Create and setup a HTTP POST request
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // The container is attached before the request stream is opened, while request
            // properties can still be changed.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // With null content no body is sent and Method stays GET, so a null object turns this
            // into a JSON GET.
            if (content != null) {
                request.Method = "POST";
                // The Content-Type value comes from RESTAPIConstants.MIME_TYPE_JSON and is set
                // before the stream is opened.
                request.ContentType = RESTAPIConstants.MIME_TYPE_JSON;

                // Write the contents of the POST in JSON format
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream())) {
                    // The body is JSONUtilities.writeJSON output, which is the object's indented
                    // ToString text, written as UTF-8 without a byte-order mark.
                    writer.Write(JSONUtilities.writeJSON(content));
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response from JSON into the object
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                // readJSON turns a parse failure or an empty body into an empty JObject rather
                // than null, and wraps a top-level array under "array". The result is therefore
                // non-null when cookies are added next.
                result = JSONUtilities.readJSON(reader.ReadToEnd());
            }
            response.Close();
            if (withCookies) {
                String cookies = cookiesToString(request.CookieContainer.GetCookies(new Uri(url)));
                // If the response JSON already has a "_cookies" property, JObject.Add throws an
                // ArgumentException.
                result.Add(COOKIES_PROPERTY, cookies);
            }
            return result;
        }

        /// <summary>
        /// Issue an HTTP POST to send and load XML from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="content"> The content to POST </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> An XML document returned by the HTTP call (may be null) </returns>
        public static System.Xml.XmlDocument PostXML(string url, System.Xml.XmlDocument content, string username, string password, JObject headers,
            bool ignoreSSLErrors, bool withCookies, double timeout,
            bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            // Stays null when the server returns an empty body.
            System.Xml.XmlDocument result = null;

            // Create and setup a HTTP POST request
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // The container is attached before GetRequestStream, because request properties can no
            // longer be changed once writing starts.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // A null document leaves the request as a GET with no body.
            if (content != null) {
                request.Method = "POST";
                // The Content-Type value comes from RESTAPIConstants.MIME_TYPE_XML and has to be
                // set before the request stream is opened.
                request.ContentType = RESTAPIConstants.MIME_TYPE_XML;

                // Write the contents of the POST in XML format
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream())) {
                    // OuterXml writes the whole document as one string, including any XML
                    // declaration it holds.
                    writer.Write(content.OuterXml);
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response from XML into the object
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                String xml = reader.ReadToEnd();
                // An empty body gives a null result instead of an XmlException. A malformed
                // non-empty body still throws from LoadXml.
                if (!String.IsNullOrEmpty(xml)) {
                    result = new System.Xml.XmlDocument();
                    result.LoadXml(xml);
                }
            }
            response.Close();
            // Cookies are attached only when a document was parsed; with an empty body, null is
            // returned and the cookies are not passed back.
            if (withCookies && result != null) {
                String cookies = cookiesToString(request.CookieContainer.GetCookies(new Uri(url)));
                // The cookie string becomes the root element's "_cookies" attribute and replaces
                // any existing attribute of that name.
                result.DocumentElement.SetAttribute(COOKIES_PROPERTY, cookies);
            }
            return result;
        }

        /// <summary>
        /// Issue an HTTP PUT to send and load JSON from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="content"> The content to PUT </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A JSON object returned by the HTTP call (may be null) </returns>
        public static JObject PutJSON(string url, JObject content, string username, string password, JObject headers,
            bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain,
            bool useProxy, string proxyHost, int proxyPort, string proxyScheme) {
            // Starts as null and is replaced by readJSON's result, which is an object even when
            // parsing fails.
            JObject result = null;

            // Create and setup a HTTP PUT request
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // The container is attached only with withCookies, and the same flag guards the cookie
            // lookup below.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // With null content Method stays GET, so no PUT is sent at all. The JSON body path is
            // taken only for a non-null object.
            if (content != null) {
                request.Method = "PUT";
                // Content-Type and Method are set before GetRequestStream, since they cannot be
                // changed after the stream is opened.
                request.ContentType = RESTAPIConstants.MIME_TYPE_JSON;

                // Write the contents of the PUT in JSON format
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream())) {
                    // The serialised text is the object's indented ToString output from
                    // JSONUtilities.writeJSON.
                    writer.Write(JSONUtilities.writeJSON(content));
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response from JSON into the object
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                // A top-level array in the response is wrapped under "array", and invalid JSON
                // gives an empty object.
                result = JSONUtilities.readJSON(reader.ReadToEnd());
            }
            response.Close();
            if (withCookies) {
                String cookies = cookiesToString(request.CookieContainer.GetCookies(new Uri(url)));
                // A response that already contains "_cookies" makes JObject.Add throw an
                // ArgumentException.
                result.Add(COOKIES_PROPERTY, cookies);
            }
            return result;
        }

        /// <summary>
        /// Puts raw bytes and returns the raw response bytes. It uses no Content-Type and no cookie
        /// handling, and null content leaves the request as a GET.
        /// </summary>
        public static byte[] PutBinary(string url, byte[] content, string username, string password, JObject headers,
            bool ignoreSSLErrors, double timeout, bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            byte[] result = new byte[0];

            // Create and setup a HTTP PUT request
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            if (content != null) {
                // Method is switched to PUT only when there is content to send.
                request.Method = "PUT";

                // write the input to the request stream
                using (Stream stream = request.GetRequestStream()) {
                    // The whole array is written from offset 0, and disposing the stream completes
                    // the body before GetResponse.
                    stream.Write(content, 0, content.Length);
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // read the output to bytes
            result = StreamUtilities.readStreamToByteArray(response.GetResponseStream());
            // The response bytes have been read into result before the response is closed.
            response.Close();
            return result;
        }

        /// <summary>
        /// Issue an HTTP PUT to send and load text and cookies from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="content"> The text to PUT </param>
        /// <param name="contentType"> The content type of the data being PUT </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> A text string returned by the HTTP call (may be an empty string) </returns>
        public static string PutText(string url, string content, string contentType, string username, string password, JObject headers,
            bool ignoreSSLErrors, bool withCookies, double timeout, bool useNTLM, string workstation, string domain,
            bool useProxy, string proxyHost, int proxyPort, string proxyScheme) {
            // Starts empty and is replaced by the response body.
            String sresponse = "";

            // Create and setup a HTTP PUT request
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // A new container is created per call, so no cookies are carried over from earlier
            // requests.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // Null content keeps Method at GET and sends no body, so the call then behaves like
            // LoadText.
            if (content != null) {
                request.Method = "PUT";
                // contentType is passed through as given and must be set before GetRequestStream.
                request.ContentType = contentType;

                // Write the text to the request
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream())) {
                    // The text is encoded by StreamWriter's default UTF-8, with no byte-order
                    // mark.
                    writer.Write(content);
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response to text
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                // The response body is decoded as UTF-8.
                sresponse = reader.ReadToEnd();
            }
            response.Close();
            if (withCookies) {
                // Same "cookies;body" format as PutText's siblings: cookie k=v with an empty body
                // gives "k=v;".
                sresponse = cookiesToString(request.CookieContainer.GetCookies(new Uri(url))) + ";" + sresponse;
            }
            return sresponse;
        }

        /// <summary>
        /// Issue an HTTP PUT to send and load XML from an HTTP endpoint
        /// </summary>
        /// <param name="url"> The HTTP endpoint URL </param>
        /// <param name="content"> The content to PUT </param>
        /// <param name="username"> Optional username for Basic authentication </param>
        /// <param name="password"> Optional password for Basic authentication (ignored if username is null) </param>
        /// <param name="headers"> Optional set of headers to include </param>
        /// <param name="ignoreSSLErrors"> True to ignore SSL errors (self-signed certs, old certs) </param>
        /// <param name="withCookies"> True to handle cookies in the HTTP response </param>
        /// <param name="timeout"> Timeout for HTTP requests, 0 for no timeout </param>
        /// <param name="useNTLM"> True to use NTLM authentication </param>
        /// <param name="workstation"> The Windows workstation name for NTLM authentication, or null </param>
        /// <param name="domain"> The domain name for NTLM authentication, or null </param>
        /// <param name="useProxy"> True to use a proxy for the HTTP request </param>
        /// <param name="proxyHost"> The host for a proxy </param>
        /// <param name="proxyPort"> The port to use for a proxy </param>
        /// <param name="proxyScheme"> The scheme to use for a proxy (http, https) </param>
        /// <returns> An XML document returned by the HTTP call (may be null) </returns>
        public static System.Xml.XmlDocument PutXML(string url, System.Xml.XmlDocument content, string username, string password, JObject headers,
            bool ignoreSSLErrors, bool withCookies, double timeout,
            bool useNTLM, string workstation, string domain, bool useProxy, string proxyHost,
                    int proxyPort, string proxyScheme) {
            // Stays null when the reply body is empty.
            System.Xml.XmlDocument result = null;

            // Create and configure an HTTP PUT request with the provided content
            HttpWebRequest request = CreateWebRequest(url, username, password, headers, ignoreSSLErrors, timeout, useNTLM,
                workstation, domain, useProxy, proxyHost, proxyPort, proxyScheme);
            // The container is attached before the request stream is opened, and it is present
            // only when withCookies is true.
            if (withCookies)
                request.CookieContainer = new CookieContainer();
            // A null document leaves the request as a body-less GET.
            if (content != null) {
                request.Method = "PUT";
                // Content-Type comes from RESTAPIConstants.MIME_TYPE_XML.
                request.ContentType = RESTAPIConstants.MIME_TYPE_XML;

                // Write out the XML input to the request
                using (StreamWriter writer = new StreamWriter(request.GetRequestStream())) {
                    // The document's OuterXml is written as UTF-8 text.
                    writer.Write(content.OuterXml);
                }
            }

            // Issue the request and get the response
            WebResponse response = request.GetResponse();

            // Read the contents of the response from XML
            using (StreamReader reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8)) {
                String xml = reader.ReadToEnd();
                // An empty reply gives null, while malformed non-empty XML throws an XmlException
                // from LoadXml.
                if (!String.IsNullOrEmpty(xml)) {
                    result = new System.Xml.XmlDocument();
                    result.LoadXml(xml);
                }
            }
            response.Close();
            // Cookies go onto the root element only when a document exists; with an empty reply
            // they are not returned.
            if (withCookies && result != null) {
                String cookies = cookiesToString(request.CookieContainer.GetCookies(new Uri(url)));
                result.DocumentElement.SetAttribute(COOKIES_PROPERTY, cookies);
            }
            return result;
        }

        /// <summary>
        /// Convert a cookie collection to a string of cookies without a max age or expiration.
        /// </summary>
        /// <param name="cookies"> A collection of cookies </param>
        /// <returns> A string of cookies or empty string </returns>
        protected static String cookiesToString(CookieCollection cookies) {
            // Remove max age & expiration settings from the cookie string
            StringBuilder cookieString = new StringBuilder();
            // A null collection and an empty one both give an empty string.
            if (cookies != null) {
                bool first = true;
                // Only the name and value of each cookie are kept. Path, Domain, Expires, Max-Age
                // and flags are dropped, which leaves the text in the form a Cookie request header
                // uses.
                foreach (Cookie cookie in cookies) {
                    // The first flag puts "; " between entries but not before the first one, so
                    // a=1 followed by b=2 gives "a=1; b=2".
                    if (first)
                        first = false;
                    else
                        cookieString.Append("; ");
                    cookieString.Append(cookie.Name);
                    cookieString.Append("=");
                    cookieString.Append(cookie.Value);
                }

            }
            return cookieString.ToString();
        }
    }
}
