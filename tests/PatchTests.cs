/*
 * Calls private static helpers of AssetDownloaderController by reflection against files written
 * under a temporary folder: finding local files a version list no longer names, hashing a file,
 * checking that a path stays under a folder, and reading the option file. File writes a small text
 * file after creating its folders.
 */
using System.Collections.Generic;
using System.IO;
using Xunit;

// Patch integrity checks of AssetDownloaderController, in a temporary persistent data folder.
public class PatchTests : EngineTest
{
    void File(string path, string text = "x")
    {
        var full = Path.Combine(Temp, path);
        Directory.CreateDirectory(Path.GetDirectoryName(full));
        System.IO.File.WriteAllText(full, text);
    }

    /// <summary>
    /// Version lines are name|number|text; names match without regard to case ("A.telrivio" keeps
    /// a.telrivio, "sub/b" keeps Sub/B), and only .telrivio files under Data are checked, so
    /// notes.txt and UI/d.telrivio never appear.
    /// </summary>
    [Theory]
    [InlineData("A.telrivio|1|m\nsub/b.telrivio|2|m\n", "c.telrivio")]
    [InlineData("a.telrivio|1|m\n\nc.telrivio|1|m\n", "c.telrivio,sub/b.telrivio")]   // the list ends at a blank line
    [InlineData("", "a.telrivio,c.telrivio,sub/b.telrivio")]
    public void Local_files_missing_from_the_version_list_are_removed(string versionList, string removed)
    {
        File("Data/a.telrivio");
        File("Data/Sub/B.telrivio");
        File("Data/c.telrivio");
        File("Data/notes.txt");
        File("UI/d.telrivio");
        var list = (List<string>)Call(typeof(AssetDownloaderController), null, "GetRemovedFileList", "Data", versionList);
        // Sorting with ordinal comparison makes the joined result independent of the order the
        // helper returns.
        list.Sort(System.StringComparer.Ordinal);
        Assert.Equal(removed, string.Join(",", list));
    }

    [Fact]
    public void File_hash_is_lower_hex_md5_or_null_when_unreadable()
    {
        File("f", "abc");
        Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Call(typeof(AssetDownloaderController), null, "GetMd5SumFromFile", Path.Combine(Temp, "f")));
        Assert.Null(Call(typeof(AssetDownloaderController), null, "GetMd5SumFromFile", Path.Combine(Temp, "none")));
    }

    [Theory]
    [InlineData("Data", "Data/a.telrivio", true)]
    [InlineData("Data/", "Data/sub/b.telrivio", true)]
    [InlineData("Data", "Data2/a.telrivio", false)]
    [InlineData("Data", "Data/../UI/a.telrivio", false)]
    [InlineData("Data", "Data", false)]
    public void Entries_must_stay_inside_their_folder(string root, string path, bool inside)
    {
        // "Data2" shares the text prefix but is another folder, ".." leads out of Data, and the
        // folder itself does not count as inside.
        Assert.Equal(inside, Call(typeof(AssetDownloaderController), null, "IsPathUnderDirectory", Temp + "/" + root, Temp + "/" + path));
    }

    [Fact]
    public void A_type_listed_twice_in_the_option_file_takes_its_last_line()
    {
        // Data is listed as n then y and the last line wins; "UI/x" is matched by the UI line.
        File("TELRIVIOOption.txt", "Data,n\nUI,y\nData,y\n");
        UnityEngine.EngineHost.DataPath = Temp + "/Assets";
        var paths = new AssetBundlePathHybrid();
        Assert.True(paths.IsAssetTypeLocalLoadable("Data"));
        Assert.True(paths.IsAssetTypeLocalLoadable("UI/x"));
    }
}
