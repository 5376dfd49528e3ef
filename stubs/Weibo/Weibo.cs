// Stand-in for the NetDimension.Weibo SDK's sign-in service (OAuth, Client); no Weibo account can sign in here, every answer is "not signed in".
using System;

namespace NetDimension.Weibo
{
    public enum ResponseType { Code }

    public enum DisplayType { Mobile, mobile = Mobile }

    public enum TokenResult { Success, OtherError }

    public class AccessToken
    {
        public string Token { get; internal set; }
    }

    public class OAuth
    {
        public OAuth(string appKey, string appSecret, string callbackUrl)
        {
            AppKey = appKey;
            AppSecret = appSecret;
            CallbackUrl = callbackUrl;
        }

        public OAuth(string appKey, string appSecret, string accessToken, string refreshToken)
        {
            AppKey = appKey;
            AppSecret = appSecret;
            AccessToken = accessToken;
        }

        public string AppKey { get; private set; }
        public string AppSecret { get; private set; }
        public string CallbackUrl { get; private set; }
        public string AccessToken { get; private set; }

        /// <summary>
        /// The authorize page address, built locally from the arguments; nothing is requested.
        /// </summary>
        public string GetAuthorizeURL(ResponseType response, string state, DisplayType display)
        {
            return "http://localhost/oauth2/authorize?client_id=" + Uri.EscapeDataString(AppKey ?? string.Empty)
                + "&redirect_uri=" + Uri.EscapeDataString(CallbackUrl ?? string.Empty)
                + "&response_type=" + response.ToString().ToLowerInvariant()
                + "&display=" + display.ToString().ToLowerInvariant()
                + (string.IsNullOrEmpty(state) ? string.Empty : "&state=" + Uri.EscapeDataString(state));
        }

        /// <summary>
        /// No sign-in service to trade the code with: an empty token, and AccessToken stays as it was.
        /// </summary>
        public AccessToken GetAccessTokenByAuthorizationCode(string code)
        {
            return new AccessToken();
        }

        /// <summary>
        /// No token can be verified without the service, so the account is never signed in.
        /// </summary>
        public TokenResult VerifierAccessToken()
        {
            return TokenResult.OtherError;
        }
    }
}
