/*
 * Exercises the asset bundle download system from end to end. Each test writes bundle files that
 * list asset names, boots the engine with a version table built from the same bundle names, then
 * steps frames until the expected state, log line or GUI text appears. BundleTest holds the shared
 * helpers: Versions and WriteBundle must agree on names, and BootWithBundles must finish
 * pre-downloading before any Load or Add. DownloadTests check the stream and FTP sources, the
 * cache, packing, failures, scene changes, background caching and the progress GUI. LinkTests,
 * CharacterTests and ShaderTests check the components that consume loaded bundles.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public abstract class BundleTest : EngineTest
{
    protected static iDownloadMaster Master { get { return iDownloadMaster.Instance; } }

    /// <summary>
    /// Builds the version table XML from entries written as "name" or "name:ftp". Any entry
    /// containing a colon is marked ftp, and every entry gets Version 1.
    /// </summary>
    protected static string Versions(params string[] bundles)
    {
        // For example, "maps/sea:ftp" becomes FileName="maps/sea" ftp="true", while "pack" becomes
        // FileName="pack" ftp="false".
        return "<?xml version='1.0' encoding='UTF-8'?><_ROOT><version xml=\"1\" />" + string.Concat(bundles.Select(b =>
        {
            string[] p = b.Split(':');
            return "<instance FileName=\"" + p[0] + "\" type=\"prefab\" ftp=\"" + (p.Length > 1 ? "true" : "false") + "\" Version=\"1\" />";
        })) + "</_ROOT>";
    }

    /// <summary>
    /// BootWithBundles points url_emulation here, so FTP paths resolve to this folder inside the
    /// test's own directory.
    /// </summary>
    protected string FtpRoot { get { return Path.Combine(Dir, "ftp"); } }

    /// <summary>A bundle file listing asset names, in the stream folder or, with ftp, in the FTP folder.</summary>
    protected string WriteBundle(string name, bool ftp, params string[] assets)
    {
        // Stream bundles go under the real StreamingAssets folder, and ftp ones go under FtpRoot.
        // Either way the bundle ends up in assetbundles_android.
        string root = ftp ? FtpRoot : Path.Combine(Application.dataPath, "StreamingAssets");
        // For example, ("chars/hero", false) gives
        // <dataPath>/StreamingAssets/assetbundles_android/chars/hero.unity3d.
        string path = Path.Combine(root, "assetbundles_android", name + ".unity3d");
        // Bundle names contain folders, so the directory has to exist before the write.
        Directory.CreateDirectory(Path.GetDirectoryName(path));
        // The file holds only the asset names, one per line. The path is returned so a test can
        // delete the file later and prove that the cache serves it.
        File.WriteAllText(path, string.Join("\n", assets));
        return path;
    }

    /// <summary>
    /// The prefab is registered as an asset so that a bundle listing this name yields this very
    /// object, which lets tests compare with Assert.Same.
    /// </summary>
    protected static GameObject PrefabAsset(string name)
    {
        GameObject go = Host.Prefab(name);
        Host.RegisterAsset(go);
        return go;
    }

    protected void BootWithBundles(params string[] bundles)
    {
        // The before callback sets the emulation root and turns caching on before SetPlatformPath
        // runs. PATH_FTP is derived from url_emulation, so the call order matters.
        Boot(versionTable: Versions(bundles), before: () =>
        {
            WWWPATH.Instance.url_emulation = FtpRoot;
            WWWPATH.Instance.CACHE = true;
            WWWPATH.Instance.SetPlatformPath();
        });
        // Every bundle test depends on pre-downloading reaching COMPLETE, so a boot that stalls
        // fails here instead of later.
        Assert.True(StepUntil(() => iDownloadMaster.preDownloadState == iPreDownloading.PreDownloadState.COMPLETE, 10));
    }

    protected static object LoadNow(string file)
    {
        object last = null;
        // Gives Load a requesting object and hosts the Runner, because this static helper has no
        // MonoBehaviour of its own to start coroutines.
        GameObject caller = new GameObject("caller");
        IEnumerator load = Master.Load(caller, file, null);
        caller.AddComponent<Runner>().Run(Wrap(load, o => last = o));
        // Steps until the wrapped load has yielded a non-null value, up to 600 frames. If that
        // never happens, null is returned.
        StepUntil(() => last != null, 600);
        return last;
    }

    static IEnumerator Wrap(IEnumerator inner, Action<object> last)
    {
        // Records each yielded value, mapping YieldInstructions to null, and passes every yield
        // through unchanged so the engine still honours waits.
        while (inner.MoveNext()) { last(inner.Current is YieldInstruction ? null : inner.Current); yield return inner.Current; }
    }

    /// <summary>
    /// A minimal MonoBehaviour whose only job is to start a coroutine on the object it sits on.
    /// </summary>
    public class Runner : MonoBehaviour
    {
        public void Run(IEnumerator routine) { StartCoroutine(routine); }
    }
}

public class DownloadTests : BundleTest
{
    [Fact]
    public void BundlesLoadFromTheStreamAndFromFtpThroughTheCache()
    {
        GameObject hero = PrefabAsset("hero");
        GameObject sea = PrefabAsset("sea");
        GameObject villain = PrefabAsset("villain");
        // Four bundles: "chars/hero" in the stream, "maps/sea" on FTP, "pack" holding two assets,
        // and "Chars/Old" differing in case and also holding hero.
        WriteBundle("chars/hero", false, "hero");
        string ftpFile = WriteBundle("maps/sea", true, "sea");
        WriteBundle("pack", false, "villain", "hero");
        WriteBundle("Chars/Old", false, "hero");
        BootWithBundles("chars/hero", "maps/sea:ftp", "pack", "Chars/Old");

        Assert.Same(hero, LoadNow("chars/hero"));
        // The download table name tags its source, and this test expects [STREAM] for the stream
        // bundle.
        Assert.Contains("[STREAM]", Master.GetDownloadTable("chars/hero").name);
        Assert.Same(sea, LoadNow("maps/sea"));
        Assert.Contains("[FTP][CACHE]", Master.GetDownloadTable("maps/sea").name);
        // "pack/villain" names one asset inside the packed bundle "pack", and its table reports
        // UsingPacking.
        Assert.Same(villain, LoadNow("pack/villain"));
        Assert.True(Master.GetDownloadTable("pack/villain").UsingPacking);
        Assert.Same(hero, LoadNow("Chars/Old"));

        // cut, the ftp file gone: the cache still serves it
        Master.Cut("maps/sea");
        // Cut removes the table over frames rather than at once, so the test waits for it to go.
        Assert.True(StepUntil(() => Master.GetDownloadTable("maps/sea") == null, 60));
        // With the FTP file deleted, the next load can succeed only from the WWW cache that
        // BootWithBundles turned on.
        File.Delete(ftpFile);
        Assert.Same(sea, LoadNow("maps/sea"));
    }

    [Fact]
    public void AnUnlistedFileIsRefusedAndAMissingOneFailsAfterItsRetries()
    {
        // "chars/ghost" is listed in the version table, but no file is ever written for it.
        BootWithBundles("chars/ghost");
        // "chars/nobody" is absent from the version table, so Add only logs the lookup failure.
        Master.Add(null, "chars/nobody", null, null);
        Assert.True(Logged("Not Find Data AssetsVersionTable:chars/nobody"));

        iDownload_AssetBundle.STATE last = 0;
        int calls = 0;
        // The callback records the last state it saw and counts its calls. The test expects two
        // calls, the last one reporting DOWNLOAD_FAILED.
        Master.Add(null, "chars/ghost", (d, cb) => { last = d.m_eStateDownload; calls++; }, null);
        // A 0.1 second step lets the waits between the ten retries pass within 400 frames.
        Host.TimeStep = 0.1f;
        Assert.True(StepUntil(() => iDownloadMaster.IsFaildDownloadFile, 400));
        Assert.Equal(iDownload_AssetBundle.STATE.DOWNLOAD_FAILED, last);
        Assert.Equal(2, calls);
        Assert.Equal(10, Host.Logs.Count(l => l.Contains("[Retry OnBeginStream]:chars/ghost")));
        // After the failure the entry is dropped from the table.
        Assert.True(StepUntil(() => Master.GetDownloadTable("chars/ghost") == null, 10));

        // a Load of a file that fails ends
        Master.StartCoroutine(Master.Load(null, "chars/ghost", null));
        // A Load of the failed file has to end by logging a failure rather than wait forever.
        Assert.True(StepUntil(() => Logged("Failed GetStreamDataLoad:chars/ghost"), 400));
    }

    [Fact]
    public void LeavingASceneCutsTheBundlesItsObjectsAskedFor()
    {
        PrefabAsset("hero");
        WriteBundle("chars/hero", false, "hero");
        BootWithBundles("chars/hero");
        iSceneMaster.Instance.ChangeScene("scene_mainmenu", null);
        // Three frames let the main menu scene build its objects, so GameObject.Find can see the
        // button.
        Host.Step(3);
        iDownload_AssetBundle down = null;
        // The requester is a scene object, so the download's name carries the "(scene_mainmenu)"
        // prefix.
        Master.Add(GameObject.Find("Image Button(Start)"), "chars/hero", (d, cb) => down = d, null);
        Assert.True(StepUntil(() => down != null && down.m_eStateDownload == iDownload_AssetBundle.STATE.DOWNLOAD_COMPLETE, 60));
        Assert.StartsWith("(scene_mainmenu)chars/hero", down.name);

        iSceneMaster.Instance.ChangeScene("scene_play", null);
        Assert.True(StepUntil(() => down.m_eStateDownload == iDownload_AssetBundle.STATE.DESTROY_COMPLETE, 60));
        Assert.Null(Master.GetDownloadTable("chars/hero"));
        // This uses Unity's overloaded ==, which reports a destroyed object as null.
        Assert.True(down == null);
    }

    [Fact]
    public void TheBackgroundDownloadCachesEveryFtpBundleOfANewVersionTable()
    {
        string a = WriteBundle("maps/sea", true, "sea");
        string b = WriteBundle("maps/sky", true, "sky");
        // Two FTP bundles and one stream entry with no file. The background download is expected
        // to report 2, for the FTP ones only.
        BootWithBundles("maps/sea:ftp", "maps/sky:ftp", "chars/hero");
        Assert.True(StepUntil(() => Logged("[End BackgroundDownload]"), 60));
        Assert.True(Logged("[Start BackgroundDownload]:2"));
        // The progress value is expected to read -1 once the background download has ended.
        Assert.Equal(-1f, iDownloadMaster.fAccumProgress_Background);

        File.Delete(a);
        File.Delete(b);
        // With both files deleted, LoadFromCacheOrDownload at version 1 (the table's Version) can
        // succeed only from the cache.
        Assert.Null(WWW.LoadFromCacheOrDownload(WWWPATH.Instance.PATH_FTP + "maps/sea.unity3d", 1).error);
        Assert.Null(WWW.LoadFromCacheOrDownload(WWWPATH.Instance.PATH_FTP + "maps/sky.unity3d", 1).error);
    }

    [Fact]
    public void TheGuiShowsTheProgressOfActiveDownloadsAndTheQuitButtonAfterAFailure()
    {
        PrefabAsset("hero");
        WriteBundle("chars/hero", false, "hero");
        BootWithBundles("chars/hero");

        // Between BegingProgress and EndProgress the added download is expected to stay in
        // DOWNLOAD_BEGIN.
        Master.BegingProgress();
        Master.Add(null, "chars/hero", null, null);
        Host.Step(3);
        Assert.Equal(iDownload_AssetBundle.STATE.DOWNLOAD_BEGIN, Master.GetDownloadTable("chars/hero").m_eStateDownload);
        Master.EndProgress();
        // After EndProgress the GUI is expected to show a label for each active download and to
        // clear once they finish.
        Assert.True(StepUntil(() => Host.GuiText.Contains("Download to .. chars/hero"), 10));
        Assert.True(StepUntil(() => Host.GuiText.Count == 0, 30));

        iDownloadMaster.IsFaildDownloadFile = true;
        Host.Step();
        Assert.Contains("[Click to Quit Application...]", Host.GuiText);
        // (400, 450) hits the quit button on the default screen. UtilTests shows the same button
        // at double the coordinates on a doubled screen.
        Host.GuiClick = new Vector2(400, 450);
        Host.Step();
        Assert.True(Host.Stopped);
    }
}

public class LinkTests : BundleTest
{
    [Fact]
    public void ALinkClonesItsTargetOrABundleObjectUnderTheLinkerAndCutRemovesIt()
    {
        PrefabAsset("hat");
        WriteBundle("items/hat", false, "hat");
        BootWithBundles("items/hat");
        GameObject holder = new GameObject("holder");
        GameObject hand = new GameObject("hand");
        hand.transform.position = new Vector3(1, 2, 3);
        hand.transform.parent = holder.transform;
        iAssetsLink link = holder.AddComponent<iAssetsLink>();
        link.TransformLinker = hand.transform;
        link.TargetObjectLink = Host.Prefab("sword");

        link.AddLink();
        Transform sword = hand.transform.FindChild("sword(Clone)");
        // The clone takes the linker's world position, here (1, 2, 3).
        Assert.Equal(new Vector3(1, 2, 3), sword.position);

        link.AddLink("items/hat");
        Assert.True(StepUntil(() => hand.transform.FindChild("hat(Clone)") != null, 60));
        Assert.NotNull(Master.GetDownloadTable("items/hat"));

        link.CutLink();
        Host.Step(3);
        Assert.Null(hand.transform.FindChild("hat(Clone)"));
        Assert.Null(Master.GetDownloadTable("items/hat"));
    }

    [Fact]
    public void CuttingAPrefabLinkRemovesItsClone()
    {
        // No TransformLinker is set here, so the test looks for the clone directly under the
        // holder.
        Boot();
        GameObject holder = new GameObject("holder");
        iAssetsLink link = holder.AddComponent<iAssetsLink>();
        link.TargetObjectLink = Host.Prefab("sword");
        link.AddLink();

        link.CutLink();
        Host.Step();
        Assert.Null(holder.transform.FindChild("sword(Clone)"));
    }
}

public class CharacterTests : BundleTest
{
    /// <summary>
    /// Makes a registered prefab whose SkinnedMeshRenderer has the given number of submeshes. Its
    /// bones are new child objects with the given names, and SkinnedMeshInfo stores those names.
    /// </summary>
    static GameObject Model(string name, int subMeshes, params string[] boneNames)
    {
        GameObject model = PrefabAsset(name);
        SkinnedMeshRenderer smr = model.AddComponent<SkinnedMeshRenderer>();
        smr.sharedMesh = new Mesh { subMeshCount = subMeshes };
        smr.bones = boneNames.Select(b => { GameObject bone = new GameObject(b); bone.transform.parent = model.transform; return bone.transform; }).ToArray();
        model.AddComponent<SkinnedMeshInfo>().ImportBonesName(smr);
        return model;
    }

    static Material MaterialAsset(string name)
    {
        // Passing true to MakeShader makes the "Diffuse" shader findable. Material names follow
        // the "model@material" form that Generate expects.
        Material m = new Material(Host.MakeShader("Diffuse", true)) { name = name };
        Host.RegisterAsset(m);
        return m;
    }

    [Fact]
    public void GenerateCombinesModelsAndMaterialsIntoItsRenderer()
    {
        // Body has 2 submeshes and head has 1, so the combined mesh is expected to have 3.
        Model("body", 2, "Bip001", "Bip001 Spine");
        Model("head", 1, "Bip001 Head");
        Material red = MaterialAsset("body@red"), blue = MaterialAsset("head@blue");
        WriteBundle("chars/body", false, "body");
        WriteBundle("chars/head", false, "head");
        WriteBundle("chars/materials", false, "body@red", "head@blue");
        BootWithBundles("chars/body", "chars/head", "chars/materials");

        CustomCharacterRoot root = null;
        Host.Build(() =>
        {
            GameObject go = new GameObject("hero");
            // The root carries bones with the same names as the models' bones, so the combined
            // renderer is expected to bind to the root's own bones.
            foreach (string b in new[] { "Bip001", "Bip001 Spine", "Bip001 Head" }) new GameObject(b).transform.parent = go.transform;
            root = go.AddComponent<CustomCharacterRoot>();
            root.ModelsRootPath = "chars";
            root.MaterialsRootPath = "chars/materials";
        });
        // Each entry names a model and its material as "model@material", which are looked up under
        // ModelsRootPath and MaterialsRootPath.
        root.Generate(new[] { "body@red", "head@blue" });
        Assert.True(StepUntil(() => Logged("Generating character took"), 600));

        SkinnedMeshRenderer smr = root.GetComponent<SkinnedMeshRenderer>();
        Assert.Equal(3, smr.sharedMesh.subMeshCount);
        Assert.Equal(new[] { red, blue }, smr.materials);
        Assert.Equal(new[] { "Bip001", "Bip001 Spine", "Bip001 Head" }, smr.bones.Select(b => b.name));
        Assert.Same(root.transform, smr.bones[0].parent);
    }

    [Fact]
    public void ASecondGenerateWithAnotherMaterialCutsTheOldOne()
    {
        Model("body", 1, "Bip001");
        MaterialAsset("body@red");
        Material green = MaterialAsset("body@green");
        WriteBundle("chars/body", false, "body");
        // Each material sits in its own bundle here, so that cutting one can be observed by
        // itself.
        WriteBundle("chars/materials/body@red", false, "body@red");
        WriteBundle("chars/materials/body@green", false, "body@green");
        BootWithBundles("chars/body", "chars/materials/body@red", "chars/materials/body@green");
        CustomCharacterRoot root = null;
        Host.Build(() =>
        {
            root = new GameObject("hero").AddComponent<CustomCharacterRoot>();
            root.ModelsRootPath = "chars";
            root.MaterialsRootPath = "chars/materials";
        });
        root.Generate(new[] { "body@red" });
        Assert.True(StepUntil(() => Logged("Generating character took"), 600));
        Assert.NotNull(Master.GetDownloadTable("chars/materials/body@red"));

        root.Generate(new[] { "body@green" });
        Assert.True(StepUntil(() => Host.Logs.Count(l => l.Contains("Generating character took")) == 2, 600));
        Assert.Equal(new[] { green }, root.GetComponent<SkinnedMeshRenderer>().materials);
        // The second Generate is expected to release the bundle of the material it no longer uses.
        Assert.True(StepUntil(() => Master.GetDownloadTable("chars/materials/body@red") == null, 60));
    }

    [Fact]
    public void AGenerateThatStopsOnAnEmptyModelNameLetsTheNextOneBuild()
    {
        Model("body", 1, "Bip001");
        MaterialAsset("body@red");
        WriteBundle("chars/body", false, "body");
        WriteBundle("chars/materials/body@red", false, "body@red");
        BootWithBundles("chars/body", "chars/materials/body@red");
        CustomCharacterRoot root = null;
        Host.Build(() =>
        {
            root = new GameObject("hero").AddComponent<CustomCharacterRoot>();
            root.ModelsRootPath = "chars";
            root.MaterialsRootPath = "chars/materials";
        });
        // The empty second entry stops this run with a log line. The next Generate must still
        // complete, so a stopped run must not block later ones.
        root.Generate(new[] { "body@red", "" });
        Assert.True(StepUntil(() => Logged("Models Name is NULL"), 600));

        root.Generate(new[] { "body@red" });
        Assert.True(StepUntil(() => Logged("Generating character took"), 600));
    }

    [Fact]
    public void ImportMaterialsPathFindsTheMaterialsOfAModel()
    {
        WriteAsset("Chars/(Material)/Hero/materials/hero-01@red.mat", "");
        WriteAsset("Chars/(Material)/Hero/materials/hero-01@blue.mat", "");
        WriteAsset("Chars/(Material)/Hero/materials/other.mat", "");
        CustomCharacterRoot root = new GameObject("root").AddComponent<CustomCharacterRoot>();
        GameObject model = Host.Prefab("hero-01");
        SkinnedMeshRenderer smr = model.AddComponent<SkinnedMeshRenderer>();

        // Given the model's asset path, this is expected to find only the "hero-01@" materials in
        // the matching (Material) folder, skipping other.mat, and to set both root paths from the
        // folder names.
        root.ImportMaterialsPath(smr, "Assets/Chars/(CustomCharacter)/Hero/hero-01.fbx");

        Assert.Equal(new[] { "hero-01@blue", "hero-01@red" }, root.importMaterialsPath.OrderBy(x => x));
        Assert.Equal(new[] { "hero" }, root.importDummyNames);
        Assert.Equal("Hero", root.ModelsRootPath);
        Assert.Equal("Hero/materials", root.MaterialsRootPath);
    }
}

public class ShaderTests : EngineTest
{
    [Fact]
    public void EachMaterialGetsTheShaderFoundByNameAndAMissingNameIsLogged()
    {
        // Only shaders made with true can be found by name, so a's shader is swapped for this one
        // and b's stays unresolved.
        Shader found = Host.MakeShader("Mobile/Diffuse", true);
        Material a = new Material(Host.MakeShader("Mobile/Diffuse", false)) { name = "a" };
        Material b = new Material(Host.MakeShader("Custom/Gone", false)) { name = "b" };
        iAssetsBundleShader fix = new GameObject("fix").AddComponent<iAssetsBundleShader>();
        fix.BundleInMaterials = new[] { a, b };
        Host.Step();

        Assert.Same(found, a.shader);
        Assert.Null(b.shader);
        Assert.True(Logged("Not Find Shader : Custom/Gone"));
    }
}
