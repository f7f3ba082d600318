/*
 * Deserializes an ad-list response, made of data items plus code and msg, from JSON. It then runs
 * ConvertParas on each item so their numeric fields are filled. Null or empty input returns null,
 * and any exception while parsing is logged and also returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CalabashTools;
using Newtonsoft.Json;

namespace CalabashAdv.Model
{
    public class AdvListModel
    {
        public List<AdvListItemModel> data;
        public int code;
        public string msg;

        public static AdvListModel Generate(string json)
        {
            if (string.IsNullOrEmpty(json)) return null;

            try
            {
                JsonSerializer serializer = new JsonSerializer();
                StringReader sr = new StringReader(json);
                AdvListModel model = serializer.Deserialize(new JsonTextReader(sr), typeof(AdvListModel)) as AdvListModel;

                if (model != null)
                {
                    // A response with no data array still returns a model, but its data stays
                    // null.
                    if (model.data != null)
                    {
                        foreach (AdvListItemModel itemModel in model.data)
                        {
                            itemModel.ConvertParas();
                        }
                    }
                }

                return model;
            }
            catch (Exception ex)
            {
                Log.Write(ex, Log.LogType.ERROR);
                return null;
            }
        }
    }
}
