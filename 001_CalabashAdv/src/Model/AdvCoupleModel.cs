/*
 * Pairs an ad-list entry with its parsed ad and, when built with the two-argument constructor,
 * works out a local image path from the first media file's URL. imagePath stays null if any step
 * of advModel, InLineModel, creatives[0], linear or mediaFiles[0] is missing or empty. The
 * parameterless constructor leaves all three fields null.
 */
using System;
using System.IO;
using CalabashAdv.BLL;

namespace CalabashAdv.Model
{
    public class AdvCoupleModel
    {
        public AdvListItemModel listItemModel;
        public AdvModel advModel;
        public string imagePath;

        public AdvCoupleModel() { }

        public AdvCoupleModel(AdvListItemModel listItemModel, AdvModel advModel)
        {
            this.listItemModel = listItemModel;
            this.advModel = advModel;

            initImagePath();
        }

        private void initImagePath()
        {
            if (advModel == null) return;
            if (advModel.InLineModel == null) return;
            if (advModel.InLineModel.creatives == null) return;
            if (advModel.InLineModel.creatives.Count == 0) return;
            if (advModel.InLineModel.creatives[0].linear == null) return;
            if (advModel.InLineModel.creatives[0].linear.mediaFiles == null) return;
            if (advModel.InLineModel.creatives[0].linear.mediaFiles.Count == 0) return;

            // Only the first creative and its first media file are used. Any later entries have no
            // effect on the path.
            string url = advModel.InLineModel.creatives[0].linear.mediaFiles[0].Value;

            imagePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, AdvBLL.ParserImageNameByURL(url));
        }
    }
}
