/*
 * Gives each test a fresh engine world: the constructor resets the Host and the game's static
 * flags, and points the save and asset folders into a unique temp folder. Dispose resets the Host
 * again and deletes that folder. Helpers write assets, boot the game the way level 0 starts it,
 * step frames until a condition holds, and search objects and logs.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A fresh engine world for each test, with its own data and save folders.</summary>
public abstract class EngineTest : IDisposable
{
    /// <summary>
    /// A new GUID for each test instance keeps each test's files apart.
    /// </summary>
    protected readonly string Dir = Path.Combine(Path.GetTempPath(), "runner-tests-" + Guid.NewGuid().ToString("N"));

    protected EngineTest()
    {
        Host.Reset();
        Host.PrintLogs = Environment.GetEnvironmentVariable("PRINT_LOGS") != null;
        Directory.CreateDirectory(Dir);
        Application.persistentDataPath = Path.Combine(Dir, "save");
        Application.dataPath = Path.Combine(Dir, "Assets");
        GlobalUserDefine.IsPauseMapScroll = false;
        SpwanCtrl.MaxSpwanCount = 0;
        iDownloadMaster.IsFaildDownloadFile = false;
        iDownloadMaster.IsCleanAssetsVersionTable = false;
        iDownloadMaster.preDownloadState = iPreDownloading.PreDownloadState.BEGIN;
        iDownloadMaster.fAccumProgress_Front = -1f;
        AudioController.StopAll();
    }

    public void Dispose()
    {
        Host.Reset();
        Directory.Delete(Dir, true);
    }

    /// <summary>Writes a file under the test's Assets folder.</summary>
    protected string WriteAsset(string relativePath, string text)
    {
        string path = Path.Combine(Application.dataPath, relativePath);
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        File.WriteAllText(path, text);
        return path;
    }

    protected const string VersionTablePath = "StreamingAssets/assetbundles_android/idownloadmaster.xml";

    /// <summary>The game as the example starts it: level 0, then its first frame.</summary>
    protected void Boot(bool withVersionTable = true, string versionTable = null, Action before = null)
    {
        // Unless text is given, the version table is copied from the repository's own Assets
        // folder.
        if (withVersionTable) WriteAsset(VersionTablePath, versionTable ?? File.ReadAllText(Path.Combine(RepoRoot(), "Assets", VersionTablePath)));
        Scenes.Register();
        Application.LoadLevel(0);
        // before runs after the level loads but before its first frame, so anything it adds takes
        // part in startup.
        if (before != null) before();
        Host.Step();
    }

    /// <summary>Steps frames until the condition holds; false when it never did.</summary>
    protected static bool StepUntil(Func<bool> condition, int maxFrames = 3000)
    {
        // The condition is checked before each step and once after the last, so at most maxFrames
        // steps run; a condition already true returns without stepping.
        for (int i = 0; i < maxFrames; i++)
        {
            if (condition()) return true;
            Host.Step();
        }
        return condition();
    }

    protected static string RepoRoot()
    {
        string dir = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(dir, "Game.csproj"))) dir = Path.GetDirectoryName(dir);
        return dir;
    }

    protected static GameObject Find(string name) { return Host.Objects.FirstOrDefault(o => o.name == name); }

    protected static bool Logged(string text) { return Host.Logs.Any(l => l.Contains(text)); }
}
