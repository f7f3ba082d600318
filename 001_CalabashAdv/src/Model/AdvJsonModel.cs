/*
 * A plain data holder for one ad's image, title, text, display time, task id and path, plus a
 * nested Position of four integers. The constructor sets every string to "", mediaTime to 0 and
 * mediaPosition to a new Position, so a new object has no null fields.
 */
using CalabashAdv.Utils;
using CalabashTools;
using Newtonsoft.Json;

namespace CalabashAdv.Model
{
    public class AdvJsonModel
    {
        // 广告图片
        public string mediaImg;
        // 图片位置
        public Position mediaPosition;
        // 图片标题
        public string mediaTitle;
        // 图片文字
        public string mediaContent;
        // 显示广告时间，单位分钟
        public int mediaTime;
        // 任务id
        public string task_id;
        // 广告路径
        public string ads_path;

        public AdvJsonModel()
        {
            mediaImg = "";
            mediaPosition = new Position();
            mediaTitle = "";
            mediaContent = "";
            mediaTime = 0;
            task_id = "";
            ads_path = "";
        }

        public class Position {

            public int x1;
            public int y1;
            public int x2;
            public int y2;

            /// <summary>
            /// The empty constructor leaves all four coordinates at their default of 0.
            /// </summary>
            public Position() {
            }
        }

    }
}
