/*
 * Covers the plugin catalogue model: parsing the server list, sorting, filtering by platform,
 * lookup, JSON round trip, duplicate handling in the local list, and the combined MD5 of a
 * plugin's files. The catalogue JSON holds a null entry and an entry with neither packages nor a
 * link, so those edge cases are exercised by the same data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using PluginInfo;
using Xunit;

public class PluginInfoTests
{
    const string Catalogue = @"{""list"":[
        {""name"":""old"",""platformList"":[1],""updateDate"":""2017-01-01"",""localPluginList"":[{""name"":""old"",""md5"":""ab12""}]},
        {""name"":""new"",""platformList"":[1,2],""updateDate"":""2018-05-01"",""localPluginList"":[{""name"":""new"",""md5"":""cd34""}]},
        {""name"":""pinned"",""platformList"":[2],""updateDate"":""2016-01-01"",""isTop"":true,""isGoUrl"":true,""goUrl"":""http://x.example""},
        null,
        {""name"":""bare"",""platformList"":[1],""updateDate"":""2015-01-01""}]}";

    [Fact]
    public void ServerCatalogueIsReadSortedFilteredAndLookedUp()
    {
        ServerPluginList list = ServerPluginList.Generate(Catalogue);
        // The null entry is dropped, leaving 4 of the 5 array slots.
        Assert.Equal(4, list.Count());
        list.sort();
        // The pinned (isTop) entry goes first despite the oldest date. The rest follow by
        // updateDate, newest first.
        Assert.Equal(new[] { "pinned", "new", "old", "bare" }, list.list.Select(p => p.name));

        // Only entries whose platformList contains 1 remain, in sorted order, so "pinned"
        // (platform 2 only) is gone.
        Assert.Equal(new[] { "new", "old", "bare" }, list.FilterPlatform(1).list.Select(p => p.name));
        Assert.Same(list.list[1], list.GetServerPluginByName("new"));
        Assert.Null(list.GetServerPluginByName("missing"));
        Assert.Same(list.list[3], list.GetServerPluginByIndex(3));
        // Index 4 is past the end and -1 is before the start, so both give null.
        Assert.Null(list.GetServerPluginByIndex(4));
        Assert.Null(list.GetServerPluginByIndex(-1));
        Assert.Null(ServerPluginList.Generate(""));
    }

    [Fact]
    public void ToJsonKeepsEntriesWithPackagesOrLinkWithUpperCaseMd5()
    {
        // The round trip drops "bare", which has no packages and no link. The entries come back in
        // sorted order.
        ServerPluginList back = ServerPluginList.Generate(ServerPluginList.Generate(Catalogue).ToJson());
        Assert.Equal(new[] { "pinned", "new", "old" }, back.list.Select(p => p.name));
        // MD5 values are written in upper case, so "cd34" comes back as "CD34".
        Assert.Equal("CD34", back.list[1].localPluginList[0].md5);
        Assert.Equal("AB12", back.list[2].localPluginList[0].md5);
    }

    [Fact]
    public void LocalListAddSkipsSameNameAndBit()
    {
        LocalPluginList list = new LocalPluginList();
        list.Add(new LocalPlugin { name = "a", bit = ServerPlugin.Bit.x86 });
        // Same name and bit as the first entry, so it is skipped and the first entry's null path
        // stays.
        list.Add(new LocalPlugin { name = "a", bit = ServerPlugin.Bit.x86, path = "second" });
        // Same name but a different bit counts as a new entry, giving 2 in total.
        list.Add(new LocalPlugin { name = "a", bit = ServerPlugin.Bit.x64 });
        Assert.Equal(2, list.Count());
        Assert.Null(list.IndexOf(0).path);
        Assert.Equal(ServerPlugin.Bit.x64, list.IndexOf(1).bit);
    }

    /// <summary>
    /// Returns the lower-case hex MD5 of the UTF-8 text, the form GetMd5 is expected to produce.
    /// </summary>
    static string Hex(string text)
    {
        using (MD5 md5 = MD5.Create())
            return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLower();
    }

    [Fact]
    public void Md5OfFileSetIgnoresListOrder()
    {
        string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        Directory.CreateDirectory(dir);
        File.WriteAllText(Path.Combine(dir, "a.dll"), "first");
        File.WriteAllText(Path.Combine(dir, "b.dll"), "second");

        // The expected value hashes the joined per-file hashes with a.dll before b.dll. Both list
        // orders must match it, so GetMd5 combines files in a fixed order.
        string expected = Hex(Hex("first") + Hex("second"));
        Assert.Equal(expected, PluginBLL.GetMd5(new List<string> { "b.dll", "a.dll" }, dir));
        Assert.Equal(expected, PluginBLL.GetMd5(new List<string> { "a.dll", "b.dll" }, dir));
        Directory.Delete(dir, true);
    }
}
