/*
 * Checks how the ad plugin's logic reads a VAST document, tracking entries, the ad list, position
 * and login replies, and talks to HTTP endpoints. XML inputs are written to temporary files before
 * parsing, and network calls go to a LoopbackServer that replays fixed replies and records each
 * request. The tests assert both parsed values and what the code sends, such as request path,
 * method and form body. Empty, truncated or missing input is expected to give "", -1, false or
 * null rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using CalabashAdv.BLL;
using CalabashAdv.Conf;
using CalabashAdv.Model;
using Xunit;

public class CalabashAdvTests
{
    // Raw '&' as the ad server sends them: AdvBLL masks them before the XML is loaded.
    const string Vast = @"<?xml version=""1.0"" encoding=""UTF-8""?>
<VAST version=""2.0"">
 <Ad id=""ad7"">
  <InLine>
   <AdSystem>adex</AdSystem>
   <AdTitle>Spring & Sale</AdTitle>
   <Description>desc</Description>
   <Impression>http://t.example/imp?a=1&b=2</Impression>
   <Creatives>
    <Creative>
     <Linear>
      <Duration>00:01:30</Duration>
      <MediaFiles>
       <MediaFile type=""image/png"" width=""320"" height=""180"" position=""10,20;60,70"">http://m.example/img/banner.png?v=1&s=2</MediaFile>
      </MediaFiles>
      <VideoClicks><ClickThrough>http://c.example/go?id=7&u=3</ClickThrough></VideoClicks>
      <TrackingEvents>
       <Tracking event=""start"">http://t.example/s?id=7&e=start</Tracking>
       <Tracking event=""complete"">http://t.example/s?id=7&e=complete</Tracking>
      </TrackingEvents>
     </Linear>
    </Creative>
    <Creative><CompanionAds/></Creative>
   </Creatives>
  </InLine>
 </Ad>
</VAST>";

    /// <summary>
    /// Builds a unique path in the temp folder from a new GUID; the file is not created here and
    /// the tests never delete it.
    /// </summary>
    static string TempFile()
    {
        return Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
    }

    /// <summary>
    /// Each call writes the VAST text to its own fresh file, so tests share no file, and returns
    /// the first parsed ad.
    /// </summary>
    static AdvModel ParseVast()
    {
        string path = TempFile();
        File.WriteAllText(path, Vast);
        return AdvBLL.ParseAdvmodels(path)[0];
    }

    [Fact]
    public void VastFileIsParsed()
    {
        AdvModel model = ParseVast();
        Assert.Equal("ad7", model.AdId);
        Assert.Equal("Spring & Sale", model.InLineModel.AdTitle);
        Assert.Equal("http://t.example/imp?a=1&b=2", model.InLineModel.Impression);
        Assert.Single(model.InLineModel.creatives);

        AdvModel.InLine.Creative.Linear linear = model.InLineModel.creatives[0].linear;
        // Duration "00:01:30" is read as whole seconds: 1 × 60 + 30 = 90.
        Assert.Equal(90, linear.Duration);
        // An empty duration string gives -1, not 0.
        Assert.Equal(-1, AdvBLL.ParserDurationSecond(""));
        AdvModel.InLine.Creative.Linear.MediaFile media = linear.mediaFiles[0];
        Assert.Equal("http://m.example/img/banner.png?v=1&s=2", media.Value);
        Assert.Equal("http://c.example/go?id=7&u=3", linear.videoClicks.clickThrough.Value);
        // The position attribute "10,20;60,70" splits at ';' into two corners: left 10,20 and
        // right 60,70. Width and height come from their own attributes.
        Assert.Equal(new[] { 320, 180, 10, 20, 60, 70 }, new[] { media.Width, media.Height, media.LeftX, media.LeftY, media.RightX, media.RightY });
        // Tracking entries keep their order in the file, so index 1 is the "complete" event.
        Assert.Equal("http://t.example/s?id=7&e=complete", linear.trackings[1].Value);
        // The image name is the last path segment with the query dropped:
        // ".../img/banner.png?v=1&s=2" gives "banner.png".
        Assert.Equal("banner.png", AdvBLL.ParserImageNameByURL(media.Value));

        // The preview and the start button read the image from the plugin's folder under the
        // name the detail download gave it.
        model.saveFilename = "b9z3fbanner.png";
        // The image path is built under the Personal folder as Calabash/CalabashAdv/ plus
        // saveFilename.
        Assert.Equal(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Calabash", "CalabashAdv", "b9z3fbanner.png"), AdvBLL.ParseImagePath(model));
        // A model with no saved file name gives "" rather than a folder path.
        Assert.Equal("", AdvBLL.ParseImagePath(new AdvModel()));
    }

    /// <summary>
    /// NetworkBLL.RequestTrackingURL(string) through reflection: a direct call, or a lookup by
    /// parameter types, makes Mono also load the overload that takes the WPF MainWindow, and WPF
    /// is not there.
    /// </summary>
    static void RequestTrackingURL(string url)
    {
        foreach (MethodInfo m in typeof(NetworkBLL).GetMethods())
        {
            if (m.Name != "RequestTrackingURL")
                continue;
            // Reading the parameters is where the missing assembly surfaces, so only the overload
            // that fails here is skipped.
            try { m.GetParameters(); }
            catch (FileNotFoundException) { continue; }
            m.Invoke(null, new object[] { url });
        }
    }

    [Fact]
    public void TrackingUrlIsFoundByAdIdAndStateAndRetriedUntilSuccess()
    {
        AdvModel model = ParseVast();
        // A blank model comes first so the lookup has to match obsPlayId and not just return the
        // first entry; -1 matches nothing and gives null.
        List<AdvModel> list = new List<AdvModel> { new AdvModel(), model };
        Assert.Same(model, AdvBLL.GetAdModelById(list, model.obsPlayId));
        Assert.Null(AdvBLL.GetAdModelById(list, -1));

        // The config constants select by event name: TRACKING_START finds "start" and TRACKING_4Q
        // finds "complete".
        Assert.Equal("http://t.example/s?id=7&e=start", AdvBLL.GetRequestURLByMessage(model, AdConfig.TRACKING_START));
        Assert.Equal("http://t.example/s?id=7&e=complete", AdvBLL.GetRequestURLByMessage(model, AdConfig.TRACKING_4Q));
        // This VAST has no tracking entry for TRACKING_2Q, and a blank model has no trackings, so
        // both give "".
        Assert.Equal("", AdvBLL.GetRequestURLByMessage(model, AdConfig.TRACKING_2Q));
        Assert.Equal("", AdvBLL.GetRequestURLByMessage(new AdvModel(), AdConfig.TRACKING_START));

        // The replies run "fail", "fail", "SUCCESS", "late". Three requests show that the call
        // retries after each reply other than SUCCESS and stops at the first SUCCESS, so "late" is
        // never fetched.
        using (LoopbackServer server = new LoopbackServer("fail", "fail", "SUCCESS", "late"))
        {
            RequestTrackingURL(server.Url + "s?id=7&e=start");
            Assert.Equal(3, server.Requests.Count);
            Assert.StartsWith("GET /s?id=7&e=start", server.Requests[0]);
        }
    }

    [Fact]
    public void AdXmlIsDownloadedAndAnEmptyReplyKeepsTheOldFile()
    {
        string path = TempFile();
        // The first request gets the VAST and each later one gets "", since the last reply
        // repeats.
        using (LoopbackServer server = new LoopbackServer(Vast, ""))
        {
            Assert.True(AdvBLL.RequestAdvXML(server.Url + "fc.php", path));
            Assert.Equal(Vast, File.ReadAllText(path));
            // An empty body returns false and leaves the file written by the first call unchanged.
            Assert.False(AdvBLL.RequestAdvXML(server.Url + "fc.php", path));
            Assert.Equal(Vast, File.ReadAllText(path));
        }
        // Nothing listens on the free port, so the failed connection must give false, not an
        // exception.
        Assert.False(AdvBLL.RequestAdvXML("http://127.0.0.1:" + LoopbackServer.FreePort() + "/", path));
    }

    [Fact]
    public void PositionsAreFetchedAndParsed()
    {
        PositionShowModel model = new PositionShowModel();
        using (LoopbackServer server = new LoopbackServer(@"{""code"":100,""msg"":""ok"",""data"":{""zones"":[{""zoneName"":""左上"",""zoneId"":""3""}],""bannerType"":[""image_overlay""]}}"))
        {
            // The model is filled through the ref parameter, and "bannerType" in the JSON lands in
            // bannerTypes.
            AdvBLL.InitPositionShowModelByNetwork(ref model, server.Url + "www/delivery/ztype.php?mediaid=3");
            Assert.StartsWith("GET /www/delivery/ztype.php?mediaid=3", server.Requests[0]);
        }
        Assert.Equal(100, model.code);
        Assert.Equal("左上", model.zones[0].zoneName);
        Assert.Equal("3", model.zones[0].zoneId);
        Assert.Equal(new[] { "image_overlay" }, model.bannerTypes);
    }

    [Fact]
    public void AdListJsonIsReadAndItsItemsConverted()
    {
        // Numeric fields arrive as strings. The second item's null duration is expected to convert
        // to 0.
        AdvListModel list = AdvListModel.Generate(@"{""code"":100,""msg"":"""",""data"":[
            {""name"":""n"",""duration"":""15"",""zoneId"":""3"",""bannerId"":""9"",""price"":""2""},
            {""name"":""m"",""duration"":null}]}");
        Assert.Equal(100, list.code);
        AdvListItemModel item = list.data[0];
        Assert.Equal(new[] { 15, 3, 9 }, new[] { item.durationInt, item.zoneIdInt, item.bannerIdInt });
        Assert.Equal(2.0, item.priceDouble);
        Assert.Equal(0, list.data[1].durationInt);

        // Truncated JSON and an empty string both give null.
        Assert.Null(AdvListModel.Generate(@"{""code"":100,""data"":["));
        Assert.Null(AdvListModel.Generate(""));
    }

    [Fact]
    public void LoginReplyGivesTokenOrError()
    {
        // expires_in is sent as the string "3600" and read as a number. An absent error field is
        // read as "".
        LoginResultModel ok = LoginResultModel.ParserLoginResultData(@"{""access_token"":""tok"",""expires_in"":""3600"",""token_type"":""bearer"",""scope"":"""",""refresh_token"":""r""}");
        Assert.Equal("tok", ok.access_token);
        Assert.Equal(3600, ok.expires_in);
        Assert.Equal("", ok.error);

        // An error reply leaves access_token as "" and keeps the server's error text.
        LoginResultModel bad = LoginResultModel.ParserLoginResultData(@"{""error"":""invalid_grant"",""error_description"":""密码错误""}");
        Assert.Equal("invalid_grant", bad.error);
        Assert.Equal("密码错误", bad.error_description);
        Assert.Equal("", bad.access_token);

        // A reply with neither a token nor an error gives null.
        Assert.Null(LoginResultModel.ParserLoginResultData("{}"));
        Assert.Null(LoginResultModel.ParserLoginResultData(""));
    }

    [Fact]
    public void UserInfoIsPostedWithTheTokenAndParsed()
    {
        LoginResultModel login = new LoginResultModel { access_token = "tok" };
        string reply;
        using (LoopbackServer server = new LoopbackServer(@"{""unionid"":""u1"",""nickname"":""主播"",""avatar_seed"":"""",""gender"":""1"",""birthdate"":"""",""country"":""cn"",""city"":""""}"))
        {
            // The trailing '/' is trimmed because the request path appended to the base already
            // begins with '/'. The token, client id, dev flag and version go in a form body in
            // that order.
            reply = NetworkBLL.RequestUserInfoByLoginData(login, server.Url.TrimEnd('/'), 1, "1.0.0", "adex");
            Assert.Equal("POST /v1/api/userInfo access_token=tok&client_id=adex&dev=1&client_ver=1.0.0", server.Requests[0]);
        }
        UserInfoResultModel user = UserInfoResultModel.ParserUserInfoResultModel(reply);
        Assert.Equal("u1", user.unionid);
        Assert.Equal("主播", user.nickname);

        // With no login data the call returns "" instead of sending a request.
        Assert.Equal("", NetworkBLL.RequestUserInfoByLoginData(null, "http://127.0.0.1", 1, "1.0.0", "adex"));
        Assert.Null(UserInfoResultModel.ParserUserInfoResultModel(""));
    }
}
