/*
 * Holds image placements and ad-list entries. ImageModel carries a path, two coordinate pairs, a
 * display time in seconds where -1 marks the default, and a guid. The first constructor takes the
 * guid from its caller and the others generate a new one. AdvListItemModel.Generate fills an entry
 * from JSON and then calls ConvertParas, so the numeric copies of the string fields are set before
 * the caller sees the model. A JSON failure is logged and returns null.
 */
using System;
using System.Globalization;
using System.IO;
using CalabashTools;
using Newtonsoft.Json;

namespace CalabashAdv.Model
{
    public class ImageModel
    {
        public string path;

        public int left;
        public int top;
        public int left2;
        public int top2;

        /// <summary>
        /// Marks a display time that was not supplied. The constructors without a seconds argument
        /// store this value.
        /// </summary>
        public const int defaultSeconds = -1;
        public int seconds = defaultSeconds;

        /// <summary>
        /// Starts at -1, and none of these constructors changes it.
        /// </summary>
        public int modelFlag = -1;

        public string guid;

        /// <summary>
        /// Keeps the caller's guid, so two models built this way can share one id.
        /// </summary>
        public ImageModel(string path, int seconds, string guid)
        {
            this.path = path;
            this.seconds = seconds;
            this.guid = guid;
        }

        public ImageModel(string path, int seconds)
        {
            this.path = path;
            this.seconds = seconds;
            guid = Guid.NewGuid().ToString();
        }

        public ImageModel(string path)
        {
            this.path = path;
            this.seconds = defaultSeconds;
            guid = Guid.NewGuid().ToString();
        }

        public ImageModel()
        {
            this.path = "";
            this.seconds = defaultSeconds;
            guid = Guid.NewGuid().ToString();
        }
    }

    public class AdvListItemModel
    {
        public string name;
        public string filename;
        public string format;
        public string duration;
        public string clickUrl;
        public string zoneId;
        public string bannerId;
        public string zoneName;
        public string price;

        /// <summary>
        /// These are the numeric forms of duration, zoneId, bannerId and price, and ConvertParas
        /// fills them. See its summary for what -1 and 0 mean.
        /// </summary>
        public int durationInt = -1;
        public int zoneIdInt = -1;
        public int bannerIdInt = -1;
        public double priceDouble = -1;

        /// <summary>
        /// TryParse writes 0 when it fails, so a null or non-numeric string turns the -1 default
        /// into 0. For example, duration "15" gives 15 and duration null gives 0. A value of -1
        /// therefore means this method never ran. The price is read with '.' as its decimal point.
        /// </summary>
        public void ConvertParas()
        {
            int.TryParse(duration,out durationInt);
            int.TryParse(zoneId, out zoneIdInt);
            int.TryParse(bannerId, out bannerIdInt);
            double.TryParse(price, NumberStyles.Float, CultureInfo.InvariantCulture, out priceDouble);
        }

        public static AdvListItemModel Generate(string json)
        {
            // Null or empty input returns null at once and logs nothing.
            if (string.IsNullOrEmpty(json)) return null;

            try
            {
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(json);
                // A JSON literal null deserializes to a null model. It is returned unchanged and
                // ConvertParas is skipped.
                AdvListItemModel model = serializer.Deserialize(new JsonTextReader(sr), typeof(AdvListItemModel)) as AdvListItemModel;

                if(model != null)
                {
                    model.ConvertParas();
                }

                return model;
            }
            catch (Exception ex)
            {
                // Malformed JSON or a type mismatch is caught here and logged as an error. The
                // caller receives null.
                Log.Write(ex, Log.LogType.ERROR);
                return null;
            }
        }

        internal static string GetTypeString(string p)
        {
            return Encrypt.TEXT("图片广告");
        }
    }
}
