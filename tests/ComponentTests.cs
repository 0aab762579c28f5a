/*
 * Checks the smaller components in isolation: animation sets, grid reset, level reload, audio
 * volumes, account prefs, mouse and GUI scaling, child helpers, the banner plugin bridge, and
 * platform paths with encryption. Each test builds its GameObjects directly on the engine host,
 * steps frames, and checks the resulting state, log lines, GUI text, prefs or Java-side fields.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;
using JavaAds = com.bribemex.BannerADPlugin.BannerADPlugin;

public class AnimationSetTests : EngineTest
{
    [Fact]
    public void SetsApplyTheirSpeedAndWrapAndReportTheEndOfAClip()
    {
        iAnimationSetMng mng = null;
        Animation anim = null;
        Host.Build(() =>
        {
            GameObject go = new GameObject("knight");
            anim = go.AddComponent<Animation>();
            anim.AddState("idle", 1f);
            anim.AddState("attack", 1f);
            new GameObject("Bip001").transform.parent = go.transform;
            mng = go.AddComponent<iAnimationSetMng>();
            // A looping set is expected to get WrapMode.Loop, and one without loop gets Once. Only
            // attack sets a speed.
            mng.AniList = new List<AnimationSet> {
                new AnimationSet { name = "idle", loop = true },
                new AnimationSet { name = "attack", speed = 2f } };
        });
        Assert.Equal(WrapMode.Loop, anim["idle"].wrapMode);
        Assert.Equal(WrapMode.Once, anim["attack"].wrapMode);
        Assert.Equal(2f, anim["attack"].speed);
        Assert.False(anim.playAutomatically);
        // GetBipedRoot is expected to return the "Bip001" child.
        Assert.Equal("Bip001", mng.GetBipedRoot().name);

        mng.Play("idle");
        // After 120 frames the looping idle is still playing, and no end of clip is reported.
        Host.Step(120);
        Assert.True(mng.IsPlay("idle"));
        Assert.False(mng.IsEndOfFrame());

        mng.Play("attack");
        // The clip is 1 second long and plays at speed 2, so it lasts 0.5 s, which is 30 frames at
        // 1/60 s each. It is still running at 20 frames and has ended by 32.
        Host.Step(20);
        Assert.False(mng.IsEndOfFrame());
        Host.Step(12);
        Assert.True(mng.IsEndOfFrame());

        // AddSpeed adds to the current speed, so 2 + 1 = 3. SetSpeed then replaces it, and
        // GetSpeed reads the same value.
        mng.AddSpeed("attack", 1f);
        Assert.Equal(3f, anim["attack"].speed);
        mng.SetSpeed("attack", 0.5f);
        Assert.Equal(0.5f, mng.GetSpeed("attack"));
        Assert.Equal(0.5f, anim["attack"].speed);
    }
}

public class GridResetTests : EngineTest
{
    [Fact]
    public void ResetGridAfterTheFrameResetsThePanelAndLaysOutTheActiveChildren()
    {
        GameObject panel = new GameObject("panel");
        panel.AddComponent<UIPanel>();
        panel.AddComponent<UIDraggablePanel>();
        GameObject grid = new GameObject("grid");
        grid.transform.parent = panel.transform;
        UIGrid layout = grid.AddComponent<UIGrid>();
        layout.maxPerLine = 2;
        layout.cellWidth = 10;
        layout.cellHeight = 5;
        NGUIGridReset reset = grid.AddComponent<NGUIGridReset>();
        // The children are created out of name order, and "d" is made inactive so it should take
        // no cell.
        foreach (string n in new[] { "c", "a", "b", "d" }) new GameObject(n).transform.parent = grid.transform;
        GameObject.Find("d").SetActive(false);
        panel.transform.position = new Vector3(0, 40, 0);

        reset.StartCoroutine(reset.ResetGrid(true));
        // Nothing moves before the frame passes, because ResetGrid waits a frame first.
        Assert.Equal(Vector3.zero, grid.transform.FindChild("c").localPosition);
        Host.Step();

        // The panel returns to the origin. The active children, sorted by name, fill rows of 2: a
        // at (0,0), b one cell width to the right at (10,0), and c on the next row, one cell
        // height down, at (0,-5).
        Assert.Equal(Vector3.zero, panel.transform.position);
        Assert.Equal(new Vector3(0, 0, 0), grid.transform.FindChild("a").localPosition);
        Assert.Equal(new Vector3(10, 0, 0), grid.transform.FindChild("b").localPosition);
        Assert.Equal(new Vector3(0, -5, 0), grid.transform.FindChild("c").localPosition);
    }

    [Fact]
    public void AwakeLogsEachMissingPart()
    {
        GameObject grid = new GameObject("grid");
        grid.transform.parent = new GameObject("bare").transform;
        grid.AddComponent<NGUIGridReset>();
        // Each of the three missing components is logged separately, not just the first one found.
        Assert.True(Logged("Not Find Component UIPanel") && Logged("Not Find Component UIDraggablePanel") && Logged("Not Find Component UIGrid"));
    }
}

public class ReloadTests : EngineTest
{
    [Fact]
    public void TheReloadMessageLoadsTheCurrentLevelAfresh()
    {
        // Level 0 is "boot" and level 1 is "demo", so loadedLevel 1 after the reload means demo
        // was loaded again.
        Host.RegisterScene("boot", () => { });
        Host.RegisterScene("demo", () => new GameObject("controller").AddComponent<tk2dDemoReloadController>());
        Application.LoadLevel("demo");
        GameObject first = GameObject.Find("controller");
        new GameObject("left over");

        first.SendMessage("Reload");
        Host.Step();
        Assert.Equal(1, Application.loadedLevel);
        // The old controller is destroyed and a new one is built, and the unrelated "left over"
        // object goes with the old level.
        Assert.True(first == null);
        Assert.NotNull(GameObject.Find("controller"));
        Assert.Null(GameObject.Find("left over"));
    }
}

public class AudioTests : EngineTest
{
    [Fact]
    public void VolumesAreKeptInPrefsAndRaisingTheMusicRestartsIt()
    {
        AudioToolkitEx audio = new GameObject("audio").AddComponent<AudioToolkitEx>();
        // An untouched category is expected to read a volume of 1.
        Assert.Equal(1f, audio.ResetVolume("SFX"));

        audio.PlayBGM("BGM001");
        audio.SetVolume("BGM", 0f);
        audio.Stop("BGM001");
        Assert.Equal(0f, audio.ResetVolume("BGM"));
        Assert.False(audio.IsPlay("BGM001"));

        // Raising the music from 0 back to 0.5 is expected to restart BGM001, even though it was
        // stopped.
        audio.SetVolume("BGM", 0.5f);
        Assert.True(audio.IsPlay("BGM001"));
        Assert.Equal(0.5f, AudioController.GetCategoryVolume("BGM"));
        audio.StopAll();
        // After StopAll, ResetVolume reapplies the stored 0.5 and the music plays again. The pref
        // SetVolume_BGM is expected to hold 1.
        Assert.Equal(0.5f, audio.ResetVolume("BGM"));
        Assert.True(audio.IsPlay("BGM001"));
        Assert.Equal(1, PlayerPrefs.GetInt("SetVolume_BGM"));
    }
}

public class NetworkCommonTests : EngineTest
{
    [Fact]
    public void TheAccountIsKeptInPrefsAndTheStartResetsTheServerState()
    {
        // WWWPATH is created on "GoFrameWork" before the network component that uses it.
        Host.Build(() => new GameObject("GoFrameWork").AddComponent<WWWPATH>());
        iNetworkCommon net = new GameObject("net").AddComponent<iNetworkCommon>();
        net.accountInfo.accountID = "runner";
        net.accountInfo.accoutPassword = "secret";
        net.SaveAccountInfo();
        // The stored password must not contain the plain text, yet a second instance reads both
        // fields back unchanged.
        Assert.DoesNotContain("secret", PlayerPrefs.GetString("accoutPassword"));
        iNetworkCommon other = new GameObject("other").AddComponent<iNetworkCommon>();
        other.LoadAccountInfo();
        Assert.Equal("runner", other.accountInfo.accountID);
        Assert.Equal("secret", other.accountInfo.accoutPassword);

        Assert.True(iNetworkCommon.IsConnected());
        net.OnStartNetworkCommon();
        Assert.Equal(iNetworkCommon.SERVER_STATE.READY, iNetworkCommon.GetServerState());
        Assert.False(iNetworkCommon.IsConnected());
        // server_state is static and outlives this test, so it is put back to SUCCESS.
        iNetworkCommon.server_state = iNetworkCommon.SERVER_STATE.SUCCESS;
    }
}

public class UtilTests : EngineTest
{
    [Fact]
    public void MouseAndGuiFollowTheDesignSize()
    {
        // On a 1600 x 960 screen with an 800 x 480 design size, SCREENRATE is expected to be (2,
        // 2).
        Host.SetScreen(1600, 960);
        Boot();
        iUtil.Instance.UpdateMousePosition();
        Host.SetMousePosition(new Vector3(400, 960, 0));
        iUtil.Instance.UpdateMousePosition();
        // Mouse (400, 960) divided by 2 gives x 200, and y is measured from the top, so (960 -
        // 960) / 2 = 0.
        Assert.Equal(new Vector2(200, 0), iUtil.Instance.GetMousePosition());
        Assert.Equal(new Vector2(2, 2), iUtil.Instance.SCREENRATE);

        // the quit button at 800 x 480 design coordinates, clicked on the doubled screen
        iDownloadMaster.IsFaildDownloadFile = true;
        Host.GuiClick = new Vector2(400, 450);
        Host.Step();
        Assert.False(Host.Stopped);
        Host.GuiClick = new Vector2(800, 900);
        Host.Step();
        Assert.True(Host.Stopped);
    }

    [Fact]
    public void TimeEventPauseSlowsTheGameForRealSeconds()
    {
        iUtil util = new GameObject("util").AddComponent<iUtil>();
        util.StartCoroutine(util.TimeEventPause(0.25f, 1f));
        // Time runs at 0.25 scale for 1 real second, which is 60 frames of 1/60 s. At 59 frames it
        // is still slowed, with deltaTime = 0.25 / 60. By 61 frames the scale is back to 1.
        Host.Step(59);
        Assert.Equal(0.25f, Time.timeScale);
        Assert.Equal(0.25f / 60f, Time.deltaTime, 5);
        Host.Step(2);
        Assert.Equal(1f, Time.timeScale);
    }

    [Fact]
    public void ChildrenAreFoundAndSetIncludingInactiveOnes()
    {
        GameObject root = new GameObject("root");
        GameObject hidden = new GameObject("hidden");
        hidden.transform.parent = root.transform;
        hidden.SetActive(false);
        GameObject deep = new GameObject("deep");
        deep.transform.parent = hidden.transform;

        // The search reaches "deep" under an inactive parent.
        Assert.Same(deep, iUtil.FindInChildren(root, "deep"));
        Assert.Null(iUtil.FindInChildren(root, "none"));
        iUtil.SetActiveChildrens(root, true);
        Assert.True(deep.activeInHierarchy && hidden.activeSelf);
        iUtil.SetActiveChildrens(root, false);
        // SetActiveChildrens(false) is expected to deactivate the root itself as well as its
        // children.
        Assert.False(root.activeSelf || hidden.activeSelf || deep.activeSelf);
    }
}

public class BannerTests : EngineTest
{
    [Fact]
    public void OnAndroidTheCallsReachTheJavaPlugin()
    {
        // Calls reach the Java side only on Android. RemoveAll clears that side's state so earlier
        // tests leave nothing behind.
        Application.platform = RuntimePlatform.Android;
        JavaAds java = JavaAds.instance();
        java.RemoveAll();
        BannerADPlugin plugin = new GameObject("ads").AddComponent<BannerADPlugin>();

        BannerADPlugin.InitAdMob("mob-key", BannerADPlugin.VIEW.BOTTOM);
        BannerADPlugin.InitAdam("adam-key", BannerADPlugin.VIEW.TOP);
        // VIEW.BOTTOM is expected to arrive as 0 and VIEW.TOP as 1.
        Assert.Equal(new object[] { "mob-key", 0, "adam-key", 1 }, new object[] { java.AdMobKey, java.AdMobView, java.AdamKey, java.AdamView });

        BannerADPlugin.ToggleActiveAdMob();
        Assert.True(java.GetActiveAdMob());
        BannerADPlugin.ToggleActiveAdMob();
        Assert.False(java.GetActiveAdMob());
        BannerADPlugin.SetActiveAdam(true);
        // Toggling after SetActive(true) is expected to turn the banner off.
        BannerADPlugin.ToggleActiveAdam();
        Assert.False(java.GetActiveAdam());
        BannerADPlugin.SetActiveAdam(true);
        BannerADPlugin.SetActiveAdMob(true);
        Assert.True(java.GetActiveAdam() && java.GetActiveAdMob());

        string got = null;
        System.Action<string> handler = s => got = s;
        BannerADPlugin.EventAdMob += handler;
        // The message name is spelled exactly as the plugin receives it, and the string is passed
        // on to EventAdMob handlers.
        plugin.SendMessage("evnetAdMob", "received");
        BannerADPlugin.EventAdMob -= handler;
        Assert.Equal("received", got);

        Object.Destroy(plugin);
        Host.Step();
        // Destroying the plugin is expected to switch both banners off.
        Assert.False(java.GetActiveAdam() || java.GetActiveAdMob());
    }

    [Fact]
    public void OnTheDesktopEveryCallDoesNothing()
    {
        JavaAds java = JavaAds.instance();
        java.InitAdMob("before", 1);
        java.OffAdMob();
        // The platform is not Android here, so these calls must leave the key set directly on the
        // Java side and both banners off.
        BannerADPlugin.InitAdMob("after", BannerADPlugin.VIEW.BOTTOM);
        BannerADPlugin.ToggleActiveAdMob();
        BannerADPlugin.SetActiveAdam(true);
        Assert.Equal("before", java.AdMobKey);
        Assert.False(java.GetActiveAdMob() || java.GetActiveAdam());
    }

    [Fact]
    public void TheExampleButtonsToggleTheirBannersAndEscapeQuits()
    {
        Application.platform = RuntimePlatform.Android;
        JavaAds java = JavaAds.instance();
        java.RemoveAll();
        GameObject example = new GameObject("example");
        example.AddComponent<BannerADExample>();
        example.AddComponent<BannerADPlugin>();
        Host.Step();
        // The example draws two buttons. The one at (10, 10) toggles the Adam banner in view 1,
        // and the one at (10, 130) toggles the AdMob banner.
        Assert.Equal(new[] { "[Toggle Adam:]", "[Toggle AdMob:]" }, Host.GuiText);

        Host.GuiClick = new Vector2(10, 10);
        Host.Step();
        Assert.True(java.GetActiveAdam());
        Assert.Equal(1, java.AdamView);
        Host.GuiClick = new Vector2(10, 130);
        Host.Step();
        Assert.True(java.GetActiveAdMob());
        Host.GuiClick = new Vector2(10, 10);
        Host.Step();
        Assert.False(java.GetActiveAdam());

        // Pressing Escape is expected to stop the application.
        Host.SetInput(false, KeyCode.Escape);
        Host.Step();
        Assert.True(Host.Stopped);
    }
}

public class PathTests : EngineTest
{
    [Fact]
    public void PlatformPathsFollowTheModeAndAWrongDeviceGivesTheFirstEntry()
    {
        WWWPATH path = new GameObject("GoFrameWork").AddComponent<WWWPATH>();
        path.url_emulation = "/srv/emulation";
        path.url_ftp = "http://files.invalid/";
        path.SetPlatformPath();
        Assert.Equal(Application.streamingAssetsPath + "/assetbundles_android/", path.PATH_STREAM);
        Assert.Equal("/srv/emulation/assetbundles_android/", path.PATH_FTP);
        Assert.Equal("file://" + Application.persistentDataPath + "/", path.PATH_SAVE);

        path.wwwMODE = WWWPATH.WWW_MODE.FTP_ON;
        // Switching to FTP_ON with SetPlatformPath makes url_ftp the FTP root.
        path.SetPlatformPath();
        Assert.Equal("http://files.invalid/", path.ROOT_FTP);
        Assert.Equal("http://files.invalid/assetbundles_android/", path.PATH_FTP);

        Assert.Equal("not support platform", path.GetDeviceLocalPath(WWWPATH.EnumBuildDevice.DEVICE_NONE));
        Assert.Equal("not support platform", path.GetDeviceLocalPath((WWWPATH.EnumBuildDevice)9));
        // DEVICE_NONE and the out-of-range value 9 both return "not support platform", and each is
        // logged once.
        Assert.Equal(2, Host.Logs.Count(l => l.Contains("Out of Bound GetPlatforminfo")));
        Assert.Equal("assetbundles_iphone/", path.GetDeviceLocalPath(WWWPATH.EnumBuildDevice.DEVICE_IPHONE));
    }

    [Fact]
    public void EncryptAndDecryptRoundTrip()
    {
        string key = "12345678901234567890123456789012";
        // A 32-character key and text with a non-ASCII character must survive the round trip
        // unchanged.
        string secret = WWWPATH.Encrypt("<_ROOT>키</_ROOT>", key);
        Assert.NotEqual("<_ROOT>키</_ROOT>", secret);
        Assert.Equal("<_ROOT>키</_ROOT>", WWWPATH.Decrypt(secret, key));
    }
}
