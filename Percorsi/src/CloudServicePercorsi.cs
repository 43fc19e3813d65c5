/*
 * Client for a REST service that logs in, fetches and uploads paths and reads the user profile,
 * using one HttpClient whose default Authorization header is set to a bearer token from
 * Settings.ServiceToken. Each endpoint URL is built by formatting a resource name ("Paths", "User"
 * or "Token") into Constants.RestUrl. When a profile or paths request, or the path upload, gets
 * 401 Unauthorized, the method calls RefreshToken, which replaces Settings.ServiceToken on
 * success, and then retries once with the new token. UserLogin only returns the token it receives
 * and neither stores it in Settings nor sets the header. Every other public method reads
 * Settings.ServiceToken.Token, so a token must already be stored before they are called.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Percorsi;
using Percorsi.Helpers;
using Percorsi.Models;

namespace Percorsi
{
    public class CloudServicePercorsi : IServicePercorsi
    {

        /// <summary>
        /// Shared by all calls, and DefaultRequestHeaders is changed from inside the methods, so
        /// the Authorization header set by one call stays on every later request made through this
        /// instance until it is set again.
        /// </summary>
        HttpClient client = new HttpClient();
        public List<UserPath> Paths { get; set; }

        /// <summary>
        /// Returns the deserialized list of paths on a 2xx response. Returns null for any other
        /// failure status, or when the single retry after a 401 also fails. Exceptions from the
        /// request or from JSON parsing are rethrown to the caller.
        /// </summary>
        public async Task<IEnumerable<Models.Path>> PercorsiGet()
        {

            // Captured before the request so that RefreshToken receives the same token the server
            // has just rejected.
            var jwtToken = Settings.ServiceToken.Token;

            try
            {
                var uri = new Uri(string.Format(Constants.RestUrl, "Paths"));

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", jwtToken);
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<List<Models.Path>>(content);
                }
                else
                {
                    // If success code is Unauthorized we try to get a refresh token
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        // Only one refresh-and-retry is attempted; a second 401 ends in null
                        // rather than another refresh.
                        if (await RefreshToken(jwtToken))
                        {
                            // RefreshToken has replaced Settings.ServiceToken, so the header is
                            // rebuilt from Settings; jwtToken still holds the rejected value.
                            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.ServiceToken.Token);
                            uri = new Uri(string.Format(Constants.RestUrl, "Paths"));
                            response = await client.GetAsync(uri);

                            if (response.IsSuccessStatusCode)
                            {
                                var content = await response.Content.ReadAsStringAsync();
                                return JsonConvert.DeserializeObject<List<Models.Path>>(content);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        // Any failure status other than 401 returns null without a retry.
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
             

        /// <summary>
        /// PUTs a JSON TokenRefresh body carrying the old token to the Token resource. On a 2xx
        /// reply, the returned ServiceToken becomes Settings.ServiceToken and the method returns
        /// true. A failure status or any exception, such as a network error or unparseable JSON,
        /// yields false and leaves Settings unchanged.
        /// </summary>
        private async Task<bool> RefreshToken(string oldToken)
        {
            try
            {
                var uri = new Uri(string.Format(Constants.RestUrl, "Token"));

                TokenRefresh tr = new TokenRefresh() { CurrentToken = oldToken};
                var json = JsonConvert.SerializeObject(tr);
                var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");
                // This method never sets the Authorization header itself, so whatever header the
                // previous call left on the shared client goes out with this request.
                HttpResponseMessage response = await client.PutAsync(uri, content);
                if (response.IsSuccessStatusCode)
                {
                    var respText = await response.Content.ReadAsStringAsync();
                    ServiceToken serviceToken = JsonConvert.DeserializeObject<ServiceToken>(respText);
                    var token = serviceToken.Token as string;
                    Settings.ServiceToken = serviceToken;
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception )
            {
                return false;
            }
        }

        /// <summary>
        /// Renews the current token and returns the new one, already saved in Settings, or null
        /// when the server refuses the renewal.
        /// </summary>
        public async Task<ServiceToken> TokenRefresh()
        {
            if (await RefreshToken(Settings.ServiceToken.Token))
                return Settings.ServiceToken;
            return null;
        }

        /// <summary>
        /// Follows the same flow as PercorsiGet against the User resource, except that any
        /// exception is caught and turned into null, so a caller cannot tell a network failure from
        /// a refused request.
        /// </summary>
        public async Task<UserProfile> UserGetProfile()
        {
            var jwtToken = Settings.ServiceToken.Token;

            try
            {

                var uri = new Uri(string.Format(Constants.RestUrl, "User"));

                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", jwtToken);
                HttpResponseMessage response = await client.GetAsync(uri);
                if (response.IsSuccessStatusCode)
                {
                    var content = await response.Content.ReadAsStringAsync();
                    return JsonConvert.DeserializeObject<UserProfile>(content);

                }
                else
                {
                    // If success code is Unauthorized we try to get a refresh token
                    if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        if (await RefreshToken(jwtToken))
                        {
                            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.ServiceToken.Token);
                            uri = new Uri(string.Format(Constants.RestUrl, "User"));
                            response = await client.GetAsync(uri);
                
                            if (response.IsSuccessStatusCode)
                            {
                                var content = await response.Content.ReadAsStringAsync();
                                return JsonConvert.DeserializeObject<UserProfile>(content);
                            }
                            else
                            {
                                return null;
                            }
                        }
                        else
                        {
                            return null;
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception)
            {
                return null;
            }

        }

        /// <summary>
        /// POSTs the credentials as JSON to the Token resource and returns the deserialized
        /// ServiceToken on 2xx, or null otherwise. There is no try block, so exceptions from the
        /// request reach the caller.
        /// </summary>
        public async Task<ServiceToken> UserLogin(string UserName, string Password)
        {

            var uri = new Uri(string.Format(Constants.RestUrl, "Token"));

            UserLogin ul = new UserLogin()
            {
                Username = UserName,
                Password = Password
            };

            var json = JsonConvert.SerializeObject(ul);

            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(uri, content);

            if (response.IsSuccessStatusCode)
            {
                var respText = await response.Content.ReadAsStringAsync();

                ServiceToken sToken = JsonConvert.DeserializeObject<ServiceToken>(respText);

                return sToken;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uploads one UserPath as JSON to the Paths resource and reports the outcome as a
        /// CommonCommunicationResult. On 2xx it returns the server's own result; each failure
        /// branch returns a locally built error result.
        /// </summary>
        public async Task<CommonCommunicationResult> PercorsiSend(UserPath Percorsi)
        {
            var uri = new Uri(string.Format(Constants.RestUrl, "Paths"));
            var jwtToken = Settings.ServiceToken.Token;
            // A refresh is attempted before every upload and its result is ignored. If it
            // succeeds, Settings holds a new token and the next line picks it up; otherwise the
            // stored token is sent as it was.
            await RefreshToken(jwtToken);
            jwtToken = Settings.ServiceToken.Token;

            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", jwtToken);

            

            var json = JsonConvert.SerializeObject(Percorsi);

            var content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

            HttpResponseMessage response = await client.PostAsync(uri, content);

            if (response.IsSuccessStatusCode)
            {
                var respText = await response.Content.ReadAsStringAsync();

                CommonCommunicationResult percorsoCommResult = JsonConvert.DeserializeObject<CommonCommunicationResult>(respText);

                return percorsoCommResult;

            }
            else
            {
                // A 401 leads to one more refresh and a single retry. Any other failure status
                // goes straight to the generic communication error.
                if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    // jwtToken here is the value read after the refresh done before sending, so
                    // this call renews that token.
                    if (await RefreshToken(jwtToken))
                    {
                        // Update the JWT Token with the refreshed
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", Settings.ServiceToken.Token);

                        // Retry sending again route to the server
                        uri = new Uri(string.Format(Constants.RestUrl, "Paths"));

                        // A new StringContent is built from the same json string for the retry
                        // instead of resending the instance used by the first POST.
                        content = new StringContent(json, System.Text.Encoding.UTF8, "application/json");

                        response = await client.PostAsync(uri, content);

                        if (response.IsSuccessStatusCode)
                        {
                            var respText = await response.Content.ReadAsStringAsync();

                            CommonCommunicationResult percorsoCommResult = JsonConvert.DeserializeObject<CommonCommunicationResult>(respText);

                            return percorsoCommResult;
                        }
                        else
                        {
                            // We have refresh the token but the insert fails...
                            CommonCommunicationResult percorsoCommResult = new CommonCommunicationResult()
                            { IsError = true, Message = "Errore invio percorsi", ErrorMessage = "Token aggiornato, ma impossibile salvare" };

                            return percorsoCommResult;

                        }

                    }
                    else
                    {
                        CommonCommunicationResult percorsoCommResult = new CommonCommunicationResult()
                        { IsError = true, Message = "Errore invio percorsi", ErrorMessage = "Impossibile aggiornare il token, forse credenziali scadute ..." };

                        return percorsoCommResult;
                    }


                }
                else
                {
                    // All three error results share the same Message; ErrorMessage tells them
                    // apart: token refreshed but save failed, refresh refused, or another failure
                    // status.
                    CommonCommunicationResult percorsoCommResult = new CommonCommunicationResult()
                    { IsError = true, Message = "Errore invio percorsi", ErrorMessage = "Errore comunicazione con il server"};

                    return percorsoCommResult;
                }
            }

        }
    }
}
