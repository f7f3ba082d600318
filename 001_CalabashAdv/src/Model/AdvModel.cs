/*
 * Describes one ad as a tree of plain properties: an ad id, then an inline block of text fields,
 * then creatives. Each creative has a linear part that holds a duration, a click-through, media
 * files and tracking entries. Every instance also takes a play number from a static counter that
 * all AdvModel objects share. AdvCoupleModel reads the first media file of the first creative from
 * this tree to find the ad's image.
 */
using System.Collections.Generic;

namespace CalabashAdv.Model
{
    public class AdvModel
    {
        public string saveFilename;

        /// <summary>
        /// The -1 lasts only until the constructor body runs, which replaces it every time.
        /// </summary>
        public int obsPlayId = -1;

        /// <summary>
        /// Shared by all instances and never reset here, so the numbers keep rising for as long as
        /// the process runs.
        /// </summary>
        public static int nextObsPlayId = 1;

        public AdvModel()
        {
            // Post-increment gives this ad the current counter value and then advances the
            // counter. The first ad gets 1, the second gets 2, and so on.
            obsPlayId = nextObsPlayId++;
        }

        //广告id
        private string adId;
        public string AdId
        {
            set { adId = value; }
            get { return adId; }
        }

        /// <summary>
        /// Null until something sets it, so readers must check it first, as AdvCoupleModel does.
        /// </summary>
        private InLine inLine;

        public InLine InLineModel
        {
            get { return inLine; }
            set { inLine = value; }
        }

        public class InLine
        {
            private string _adSystem;
            public string AdSystem
            {
                get { return _adSystem; }
                set { _adSystem = value; }
            }
           
            private string _adTitle;
            public string AdTitle
            {
                get { return _adTitle; }
                set { _adTitle = value; }
            }
           
            private string _description;
            public string Description
            {
                get { return _description; }
                set { _description = value; }
            }
           
            private string _survey;
            public string Survey
            {
                get { return _survey; }
                set { _survey = value; }
            }
           
            private string _error;
            public string Error
            {
                get { return _error; }
                set { _error = value; }
            }
           
            private string _impression;
            public string Impression
            {
                get { return _impression; }
                set { _impression = value; }
            }

            /// <summary>
            /// Starts as an empty list so Count checks work at once. It is a public field, so a
            /// caller can still assign null to it.
            /// </summary>
            public List<Creative> creatives = new List<Creative>();

            public class Creative
            {
                private Linear _linear;
                public Linear linear
                {
                    get { return _linear; }
                    set { _linear = value; }
                }

                /// <summary>
                /// Two shapes sit side by side here: the single mediaFile and tracking properties,
                /// and the mediaFiles and trackings lists. They are separate storage, and nothing
                /// in this class keeps them in step.
                /// </summary>
                public class Linear
                {
                    /// <summary>
                    /// Stays 0 when not set, and no unit is fixed here.
                    /// </summary>
                    private int _duration;
                    public int Duration
                    {
                        get { return _duration; }
                        set { _duration = value; }
                    }
                   
                    private VideoClicks _videoClicks;
                    public VideoClicks videoClicks
                    {
                        get { return _videoClicks; }
                        set { _videoClicks = value; }
                    }

                    private MediaFile _mediaFile;

                    public MediaFile mediaFile
                    {
                        get { return _mediaFile; }
                        set { _mediaFile = value; }
                    }

                    private Tracking _tracking;

                    public Tracking tracking
                    {
                        get { return _tracking; }
                        set { _tracking = value; }
                    }

                    public class VideoClicks
                    {
                        private ClickThrough _clickThrough;
                        public ClickThrough clickThrough
                        {
                            get { return _clickThrough; }
                            set { _clickThrough = value; }
                        }

                        /// <summary>
                        /// Wraps a single string Value, which is the click-through target text.
                        /// </summary>
                        public class ClickThrough
                        {
                            private string _value;
                            public string Value
                            {
                                get { return _value; }
                                set { _value = value; }
                            }

                        }
                    }

                    /// <summary>
                    /// AdvCoupleModel takes entry 0 of this list as the image source, not the
                    /// single mediaFile property.
                    /// </summary>
                    public List<MediaFile> mediaFiles = new List<MediaFile>();
                    public class MediaFile
                    {
                        /// <summary>
                        /// LeftX/LeftY and RightX/RightY form two corner points, stored next to
                        /// Width and Height. Nothing here checks that these values agree with each
                        /// other.
                        /// </summary>
                        private int _leftX;
                        public int LeftX
                        {
                            get { return _leftX; }
                            set { _leftX = value; }
                        }

                        private int _leftY;
                        public int LeftY
                        {
                            get { return _leftY; }
                            set { _leftY = value; }
                        }

                        private int _rightX;
                        public int RightX
                        {
                            get { return _rightX; }
                            set { _rightX = value; }
                        }

                        private int _rightY;
                        public int RightY
                        {
                            get { return _rightY; }
                            set { _rightY = value; }
                        }

                        private int _width;
                        public int Width
                        {
                            get { return _width; }
                            set { _width = value; }
                        }

                        private int _height;
                        public int Height
                        {
                            get { return _height; }
                            set { _height = value; }
                        }

                        private string _type;
                        public string Type
                        {
                            get { return _type; }
                            set { _type = value; }
                        }

                        /// <summary>
                        /// Holds the media URL. AdvCoupleModel passes it to
                        /// AdvBLL.ParserImageNameByURL to name the local image file.
                        /// </summary>
                        private string _value;
                        public string Value
                        {
                            get { return _value; }
                            set { _value = value; }
                        }
                    }

                    /// <summary>
                    /// Starts empty like mediaFiles and is separate from the single tracking
                    /// property above.
                    /// </summary>
                    public List<Tracking> trackings = new List<Tracking>();
                    public class Tracking
                    {
                        /// <summary>
                        /// EventFlag and Value are free strings, and no set of allowed values is
                        /// enforced here.
                        /// </summary>
                        private string _eventFlag;
                        public string EventFlag
                        {
                            get { return _eventFlag; }
                            set { _eventFlag = value; }
                        }

                        private string _value;
                        public string Value
                        {
                            get { return _value; }
                            set { _value = value; }
                        }
                    }
                }
            }
        }

    }
}
