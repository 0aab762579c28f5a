/*
 * Loads XML tables through the game's table components and checks the results. Streaming tables
 * are read by position, then queried, sorted and filtered, and floats are parsed independently of
 * the culture. The asset version table is split by its ftp flag, and an ftp table is fetched from
 * a local http server. Further tests cover the save table's file writes, version reset and
 * encrypted copy, multi-value tables, and the cache clean on a new version. TableTest builds the
 * WWWPATH framework object, makes a table object whose name picks the file, loads it by stepping
 * frames and builds XML rows.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;
using Xunit;

public abstract class TableTest : EngineTest
{
    protected WWWPATH Framework(Action<WWWPATH> settings = null)
    {
        WWWPATH path = null;
        Host.Build(() =>
        {
            path = new GameObject("GoFrameWork").AddComponent<WWWPATH>();
            // The save version starts at "1"; settings runs after it inside the same Build, so a
            // test may override any field.
            path.VersionSaveXML = "1";
            if (settings != null) settings(path);
        });
        return path;
    }

    protected static T Table<T>(string name, XML_Hader.PATH_TYPE type) where T : XML_Hader
    {
        // The object name picks the file, as the tests show: iMessageTable reads
        // table/imessagetable.xml and speeds reads speeds.xml.
        T table = new GameObject(name).AddComponent<T>();
        table.path_type = type;
        return table;
    }

    protected static XML_Hader.DWONLOAD_STATE Load(XML_Hader table)
    {
        // After LoadTable, up to 10 frames are stepped until COMPLETE, FAILED or ERROR; the state
        // is returned even if still pending after that.
        table.LoadTable();
        for (int i = 0; i < 10 && table.DownloadState != XML_Hader.DWONLOAD_STATE.COMPLETE
            && table.DownloadState != XML_Hader.DWONLOAD_STATE.FAILED && table.DownloadState != XML_Hader.DWONLOAD_STATE.ERROR; i++)
            Host.Step();
        return table.DownloadState;
    }

    protected static string Rows(params string[] rows)
    {
        return "<?xml version='1.0' encoding='UTF-8'?><_ROOT>" + string.Concat(rows) + "</_ROOT>";
    }

    /// <summary>
    /// Values go in unescaped, so id and message must hold no quote or angle bracket.
    /// </summary>
    protected static string Message(string id, string message) { return "<instance id=\"" + id + "\" message=\"" + message + "\" />"; }

    protected string SaveFile { get { return Path.Combine(Application.persistentDataPath, "saveusertable.xml"); } }
}

public class StreamingTableTests : TableTest
{
    [Fact]
    public void AStreamingTableIsReadByPositionAndFoundOrderedAndFiltered()
    {
        Framework();
        WriteAsset("StreamingAssets/table/imessagetable.xml", Rows(
            Message("MSG_003", "bye"), Message("MSG_001", "connect ftp"), "<instance id=\"MSG_002\" text=\"busy\" extra=\"1\" />"));
        iMessageTable table = Table<iMessageTable>("iMessageTable", XML_Hader.PATH_TYPE.STREAMING);

        Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(table));
        Assert.Equal("busy", table.FindData("MSG_002").message);
        Assert.Null(table.FindData("MSG_009"));
        Assert.True(Logged("Out of Bound LoadFieldInfo"));

        table.OrderByKey();
        Assert.Equal(new[] { "MSG_001", "MSG_002", "MSG_003" }, table.GetTable.Keys);
        table.OrderByKeyDescending();
        List<string> keys = new List<string>();
        table.FindAllKey(ref keys);
        Assert.Equal(new[] { "MSG_003", "MSG_002", "MSG_001" }, keys);
        // By message the order is busy, bye, connect ftp, that is MSG_002, MSG_003, MSG_001, and
        // WhereValue keeps that order.
        table.OrderByValue(p => p.Value.message);
        ArrayList all = new ArrayList();
        table.FindAllKey(ref all);
        Assert.Equal(new object[] { "MSG_002", "MSG_003", "MSG_001" }, all.ToArray());
        Assert.Equal(new[] { "MSG_002", "MSG_003" }, table.WhereValue(p => p.Value.message.StartsWith("b")));
        List<iMessageData> data = new List<iMessageData>();
        table.FindAllData(ref data);
        Assert.Equal(3, data.Count);
    }

    public class Speed { public string id; public float value; }

    [Fact]
    public void FloatsWithADotAreReadUnderACommaLocale()
    {
        Framework();
        WriteAsset("StreamingAssets/table/speeds.xml", Rows("<instance id=\"a\" value=\"2.5\" />"));
        // With comma as decimal separator and dot as group separator, a culture-aware parse would
        // read 2.5 as 25.
        CultureInfo culture = CultureInfo.CurrentCulture, comma = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        comma.NumberFormat.NumberDecimalSeparator = ",";
        comma.NumberFormat.NumberGroupSeparator = ".";
        CultureInfo.CurrentCulture = comma;
        try
        {
            XMLTable<string, Speed> single = Table<XMLTable<string, Speed>>("speeds", XML_Hader.PATH_TYPE.STREAMING);
            XMLMultiTable<string, Speed> multi = Table<XMLMultiTable<string, Speed>>("speeds", XML_Hader.PATH_TYPE.STREAMING);
            Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(single));
            Assert.Equal(2.5f, single.FindData("a").value);
            Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(multi));
            Assert.Equal(2.5f, multi["a"].Single().value);
        }
        finally { CultureInfo.CurrentCulture = culture; }
    }

    [Fact]
    public void TheVersionTableIsReadFromTheStreamPathAndSplitByTheFtpFlag()
    {
        Framework();
        WriteAsset(VersionTablePath, Rows("<version xml=\"3\" />",
            "<instance FileName=\"chars/hero\" type=\"prefab\" ftp=\"false\" Version=\"1\" />",
            "<instance FileName=\"maps/sea\" type=\"prefab\" ftp=\"true\" Version=\"2\" />"));
        // Named iDownloadMaster, the version table is read from VersionTablePath rather than from
        // the table folder.
        AssetsVersionTable table = Table<AssetsVersionTable>("iDownloadMaster", XML_Hader.PATH_TYPE.STREAMING);

        Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(table));
        ArrayList ftp = new ArrayList();
        // true selects the rows whose ftp flag is true, and false selects the others.
        table.FindAllKey(ref ftp, true);
        Assert.Equal(new object[] { "maps/sea" }, ftp.ToArray());
        List<AssetBundleVersionData> local = new List<AssetBundleVersionData>();
        table.FindAllData(ref local, false);
        Assert.Equal("chars/hero", local.Single().FileName);
        Assert.Equal(2, table.FindData("maps/sea").Version);
    }

    [Fact]
    public void AMissingFileFailsTheLoad()
    {
        Framework();
        iMessageTable table = Table<iMessageTable>("iMessageTable", XML_Hader.PATH_TYPE.STREAMING);
        Assert.Equal(XML_Hader.DWONLOAD_STATE.FAILED, Load(table));
        Assert.True(Logged("[ERROR www]"));
    }
}

public class FtpTableTests : TableTest
{
    /// <summary>Serves the files of a folder over http on 127.0.0.1 while the test runs.</summary>
    sealed class FileServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly List<string> Requests = new List<string>();

        public FileServer(string root)
        {
            // Binding port 0 lets the system choose a free port, which is released and then used
            // for HTTP.
            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext c;
                    // GetContext throws once Dispose closes the listener, which ends the thread.
                    try { c = listener.GetContext(); } catch { return; }
                    Requests.Add(c.Request.Url.AbsolutePath);
                    string file = Path.Combine(root, c.Request.Url.AbsolutePath.TrimStart('/'));
                    // Each request path is recorded and answered with the file under root, or with
                    // 404.
                    if (File.Exists(file)) { byte[] b = File.ReadAllBytes(file); c.Response.OutputStream.Write(b, 0, b.Length); }
                    else c.Response.StatusCode = 404;
                    c.Response.Close();
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose() { listener.Close(); }
    }

    [Fact]
    public void AnFtpTableIsReadOverHttpAndRefusesToSave()
    {
        string root = Path.Combine(Dir, "ftp");
        Directory.CreateDirectory(Path.Combine(root, "table"));
        File.WriteAllText(Path.Combine(root, "table", "imessagetable.xml"), Rows(Message("MSG_001", "from ftp")));
        using (FileServer server = new FileServer(root))
        {
            // FTP_Emulation with url_emulation pointed at the server makes FTP tables fetch over
            // http from it.
            Framework(p => { p.wwwMODE = WWWPATH.WWW_MODE.FTP_Emulation; p.url_emulation = server.Url; });
            iMessageTable table = Table<iMessageTable>("iMessageTable", XML_Hader.PATH_TYPE.FTP);

            Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(table));
            Assert.Equal("from ftp", table.FindData("MSG_001").message);
            // Exactly one request was made, for the table's path under the server root.
            Assert.Equal("/table/imessagetable.xml", server.Requests.Single());

            // Saving is requested, but an FTP table only logs its refusal.
            table.AddData("MSG_002", new iMessageData { id = "MSG_002" }, true);
            Assert.True(Logged("FTP Is Not Support SaveXML"));
        }
    }
}

public class SaveTableTests : TableTest
{
    [Fact]
    public void ASaveTableIsMadeOnFirstLoadAndChangesItsFile()
    {
        WWWPATH path = Framework();
        SaveUserTable table = Table<SaveUserTable>("SaveUserTable", XML_Hader.PATH_TYPE.SAVE);
        Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(table));
        // The first load creates the file stamped with the framework's save version, 1.
        Assert.Contains("<version xml=\"1\" />", File.ReadAllText(SaveFile));
        SaveUserData my = SaveUserTable.GetUser();
        Assert.Equal(0, my.ToTop_Rank);

        table.AddData("bob", new SaveUserData { nickname = "bob" }, true);
        Assert.Contains("nickname=\"bob\"", File.ReadAllText(SaveFile));
        my.ToCurDistance = 12.5f;
        // SaveData writes the changed field back, so 12.5 appears as Cur_Distance.
        table.SaveData(my);
        Assert.Contains("Cur_Distance=\"12.5\"", File.ReadAllText(SaveFile));
        table.CutData("bob", true);
        Assert.DoesNotContain("bob", File.ReadAllText(SaveFile));
        Assert.Null(table.FindData("bob"));
        // a row never saved to the file, and a row with a null field
        table.AddData("eve", new SaveUserData { nickname = "eve" });
        // Cutting with save on must also work for a row that exists only in memory.
        table.CutData("eve", true);
        Assert.Null(table.FindData("eve"));
        // A null field must not break the save; the reload reads Cur_Rank back as 5.
        table.AddData("zed", new SaveUserData { nickname = "zed", Top_Rank = null, Cur_Rank = "5" }, true);

        // reloading keeps the file; another save version starts it afresh
        Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(table));
        Assert.Equal(12.5f, SaveUserTable.GetUser().ToCurDistance);
        Assert.Equal("5", table.FindData("zed").Cur_Rank);
        // A different save version makes the next load discard the file: version 2 is written and
        // the distance is back to 0.
        path.VersionSaveXML = "2";
        Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(table));
        Assert.Contains("<version xml=\"2\" />", File.ReadAllText(SaveFile));
        Assert.Equal(0f, SaveUserTable.GetUser().ToCurDistance);
    }

    [Fact]
    public void ASecureTableKeepsAnEncryptedCopyAndAWrongKeyFails()
    {
        WWWPATH path = Framework();
        SaveUserTable table = Table<SaveUserTable>("SaveUserTable", XML_Hader.PATH_TYPE.SAVE);
        // With security on, neither the save file nor its _xxx copy holds plain text; decrypting
        // the copy with XMLSecurityKey gives the rows back.
        table.UsingSecurity = true;
        Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(table));
        string secret = File.ReadAllText(SaveFile + "_xxx");
        Assert.DoesNotContain("nickname", File.ReadAllText(SaveFile));
        Assert.DoesNotContain("nickname", secret);
        Assert.Contains("nickname=\"my\"", WWWPATH.Decrypt(secret, path.XMLSecurityKey));
        Assert.Equal("my", SaveUserTable.GetUser().nickname);

        // A different 32-character key cannot decrypt the copy, so the load ends in ERROR and logs
        // the failure.
        path.XMLSecurityKey = "abcdefghijabcdefghijabcdefghij12";
        Assert.Equal(XML_Hader.DWONLOAD_STATE.ERROR, Load(table));
        Assert.True(Logged("Decrypt Failed Check for Security Key"));
    }
}

public class MultiTableTests : TableTest
{
    [Fact]
    public void RowsThatShareAKeyAreGroupedAndAMissingKeyIsEmpty()
    {
        Framework();
        WriteAsset("StreamingAssets/table/imessagetable.xml", Rows(Message("A", "one"), Message("B", "two"), Message("A", "three")));
        XMLMultiTable<string, iMessageData> table = Table<XMLMultiTable<string, iMessageData>>("iMessageTable", XML_Hader.PATH_TYPE.STREAMING);

        Assert.Equal(XML_Hader.DWONLOAD_STATE.COMPLETE, Load(table));
        // Rows sharing key A keep file order; an absent key gives an empty sequence from the
        // indexer but null from FindData, and Keys lists each key once in first-seen order.
        Assert.Equal(new[] { "one", "three" }, table["A"].Select(m => m.message));
        Assert.Empty(table["Z"]);
        Assert.Null(table.FindData("Z"));
        Assert.Equal(new[] { "A", "B" }, table.Keys);
    }

    [Fact]
    public void ANewVersionInTheDownloadMasterTableCleansTheCacheOnce()
    {
        Framework();
        string bundle = WriteAsset("bundle.unity3d", "asset");
        // The bundle is cached at version 1 and its source deleted, so a later fetch succeeds only
        // from the cache; an error after the table loads means the cache was cleared.
        WWW.LoadFromCacheOrDownload(bundle, 1);
        File.Delete(bundle);
        WriteAsset(VersionTablePath, Rows("<version xml=\"7\" />"));
        AssetsVersionTable single = Table<AssetsVersionTable>("iDownloadMaster", XML_Hader.PATH_TYPE.STREAMING);

        Load(single);
        Assert.NotNull(WWW.LoadFromCacheOrDownload(bundle, 1).error);
        Assert.True(iDownloadMaster.IsCleanAssetsVersionTable);
        // Loading the same table again must not clean a second time, leaving a single [CleanCache]
        // log.
        Load(single);
        Assert.Single(Host.Logs, l => l.Contains("[CleanCache]"));

        WriteAsset("StreamingAssets/table/idownloadmaster.xml", Rows("<version xml=\"8\" />"));
        XMLMultiTable<string, AssetBundleVersionData> multi = Table<XMLMultiTable<string, AssetBundleVersionData>>("iDownloadMaster", XML_Hader.PATH_TYPE.STREAMING);
        Load(multi);
        // Resetting to READY makes the multi table load again; a total of two logs means its two
        // loads cleaned once between them.
        multi.DownloadState = XML_Hader.DWONLOAD_STATE.READY;
        Load(multi);
        Assert.Equal(2, Host.Logs.Count(l => l.Contains("[CleanCache]")));
    }

    [Fact]
    public void AnEmptyFileEndsTheLoadSoThePreloadReportsAFailure()
    {
        WriteAsset("StreamingAssets/table/imessagetable.xml", "");
        // before adds a multi table under the download master's object ahead of the first frame,
        // so the preload includes it; the empty file leaves that table in ERROR and fails the
        // preload within 60 frames.
        Boot(before: () =>
        {
            GameObject go = new GameObject("iMessageTable");
            go.transform.parent = iDownloadMaster.Instance.transform;
            go.AddComponent<XMLMultiTable<string, iMessageData>>().path_type = XML_Hader.PATH_TYPE.STREAMING;
        });

        Assert.True(StepUntil(() => iDownloadMaster.preDownloadState == iPreDownloading.PreDownloadState.FAILED, 60));
        Assert.Equal(XML_Hader.DWONLOAD_STATE.ERROR, Find("iMessageTable").GetComponent<XMLMultiTable<string, iMessageData>>().DownloadState);
    }
}
