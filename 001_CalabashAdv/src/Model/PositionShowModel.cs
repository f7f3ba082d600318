/*
 * Holds ad-slot data: a response code and message, a list of zones made of name and id pairs, and
 * the banner type strings. ParserPositionShowJson fills a model the caller already created and
 * passes by ref. It appends to the lists instead of replacing them, so parsing twice into one
 * model adds each zone twice.
 */
using System.Collections.Generic;
using System.Linq;
using CalabashTools;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CalabashAdv.Model
{
    /// <summary>
    /// 广告位数据
    /// </summary>
    public class PositionShowModel
    {
        public int code;
        public string msg = "";

        public List<Zone> zones;
        public List<string> bannerTypes;

        /// <summary>
        /// Both lists start empty so the parser can append without null checks.
        /// </summary>
        public PositionShowModel()
        {
            if (bannerTypes == null) bannerTypes = new List<string>();
            if (zones == null) zones = new List<Zone>();
        }

        /// <summary>
        /// 解析广告位json
        /// </summary>
        public static void ParserPositionShowJson(string jsonData, ref PositionShowModel positionShowModel)
        {
            // JSON that is not an object returns early and leaves the model unchanged.
            JObject json = JsonConvert.DeserializeObject(jsonData) as JObject;

            if (json == null) return;

            string codeS = json[Encrypt.TEXT("code")].ToString();
            // A non-numeric code sets code to 0.
            int.TryParse(codeS, out positionShowModel.code);
            positionShowModel.msg = json[Encrypt.TEXT("msg")].ToString();

            JArray zoneArray = json[Encrypt.TEXT("data")][Encrypt.TEXT("zones")] as JArray;

            foreach (var item in zoneArray)
            {
                // Null entries in the zones array are skipped. Zone names and ids are read as
                // text, so a numeric id is stored in its string form.
                if (item != null && item.Type != JTokenType.Null)
                {
                    string zoneName = item[Encrypt.TEXT("zoneName")].ToString();
                    string zoneId = item[Encrypt.TEXT("zoneId")].ToString();

                    positionShowModel.zones.Add(new Zone(zoneName, zoneId));
                }
            }

            // bannerType is optional, and a missing or empty array adds nothing.
            if (json[Encrypt.TEXT("data")][Encrypt.TEXT("bannerType")] != null
                && json[Encrypt.TEXT("data")][Encrypt.TEXT("bannerType")].Count() > 0)
            {
                JArray arrayBanner = json[Encrypt.TEXT("data")][Encrypt.TEXT("bannerType")] as JArray;

                foreach (var item in arrayBanner)
                {
                    if (item != null)
                    {
                        // Each entry is stored through ToString, so a string value is kept as its
                        // text.
                        positionShowModel.bannerTypes.Add(item.ToString());
                    }
                }
            }
        }

        public class Zone
        {
            public string zoneName = "";//广告位名称
            public string zoneId = "";//广告位编号

            public Zone(string zoneName, string zoneId)
            {
                this.zoneName = zoneName;
                this.zoneId = zoneId;
            }
        }
    }
}
