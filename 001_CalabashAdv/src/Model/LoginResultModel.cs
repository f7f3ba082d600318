/*
 * Turns a token response into a model. If the JSON object contains access_token, the token fields
 * are filled. If it has error instead, error and error_description are filled. Empty input, JSON
 * that is not an object, or an object with neither key returns null.
 */
using CalabashTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalabashAdv.Model
{
    public class LoginResultModel
    {
        /// <summary>
        /// Every string field starts empty, so the fields of the branch that did not run read as
        /// empty rather than null.
        /// </summary>
        public string error = string.Empty;
        public string error_description = string.Empty;

        public string access_token = string.Empty;
        public int expires_in;
        public string token_type = string.Empty;
        public string scope = string.Empty;
        public string refresh_token = string.Empty;

        public static LoginResultModel ParserLoginResultData(string data)
        {
            if (string.IsNullOrEmpty(data)) return null;

            LoginResultModel model = new LoginResultModel();

            JObject json = JsonConvert.DeserializeObject(data) as JObject;

            if (json == null) return null;

            if (json[Encrypt.TEXT("access_token")] == null)
            {
                if (json[Encrypt.TEXT("error")] == null)
                    return null;

                model.error = json[Encrypt.TEXT("error")].ToString();
                model.error_description = json[Encrypt.TEXT("error_description")].ToString();
            }
            else
            {
                model.access_token = json[Encrypt.TEXT("access_token")].ToString();
                // expires_in is parsed from its text form. "3600" gives 3600, and a non-numeric
                // value leaves 0.
                int.TryParse(json[Encrypt.TEXT("expires_in")].ToString(), out model.expires_in);
                model.token_type = json[Encrypt.TEXT("token_type")].ToString();
                model.scope = json[Encrypt.TEXT("scope")].ToString();
                model.refresh_token = json[Encrypt.TEXT("refresh_token")].ToString();
            }

            return model;
        }
    }
}
