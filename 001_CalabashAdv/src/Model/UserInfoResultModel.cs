/*
 * Reads a user profile from a JSON object into seven string fields, all of which start empty.
 * Empty input or JSON that is not an object returns null. Otherwise each field takes the text of
 * its key.
 */
using CalabashTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalabashAdv.Model
{
    public class UserInfoResultModel
    {
        public string unionid = string.Empty;
        public string nickname = string.Empty;
        public string avatar_seed = string.Empty;
        public string gender = string.Empty;
        public string birthdate = string.Empty;
        public string country = string.Empty;
        public string city = string.Empty;

        public UserInfoResultModel() { }

        public static UserInfoResultModel ParserUserInfoResultModel(string data)
        {
            if (string.IsNullOrEmpty(data)) return null;

            UserInfoResultModel model = new UserInfoResultModel();

            JObject json = JsonConvert.DeserializeObject(data) as JObject;

            if (json == null) return null;

            // Fields are copied one after another, each through ToString. Numbers or dates in the
            // response therefore arrive as their text form.
            model.unionid = json[Encrypt.TEXT("unionid")].ToString();
            model.nickname = json[Encrypt.TEXT("nickname")].ToString();
            model.avatar_seed = json[Encrypt.TEXT("avatar_seed")].ToString();
            model.gender = json[Encrypt.TEXT("gender")].ToString();
            model.birthdate = json[Encrypt.TEXT("birthdate")].ToString();
            model.country = json[Encrypt.TEXT("country")].ToString();
            model.city = json[Encrypt.TEXT("city")].ToString();

            return model;
        }

    }
}
