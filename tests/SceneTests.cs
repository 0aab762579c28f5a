/*
 * Boots the game as level 0 and checks the scene flow: the intro with the preload complete and the
 * save table loaded, input leading to the main menu, and Start leading to the play scene. It also
 * checks when the ChangeScene callback runs, that an unknown scene is refused, and that a missing
 * version table fails the preload.
 */
using UnityEngine;
using Xunit;

public class SceneTests : EngineTest
{
    [Fact]
    public void TheStartShowsTheIntroWithTheSaveTableLoaded()
    {
        Boot();
        Host.Step();

        Assert.NotNull(GameObject.Find("scene_intro"));
        Assert.Equal("scene_intro", GameObject.Find("GUI@scene_intro").transform.root.name);
        Assert.Equal("scene_intro", iSceneMaster.Instance.GetCurSceneName());
        Assert.Equal(iPreDownloading.PreDownloadState.COMPLETE, iDownloadMaster.preDownloadState);
        Assert.Equal("my", SaveUserTable.GetUser().nickname);
        Assert.True(System.IO.File.Exists(System.IO.Path.Combine(Application.persistentDataPath, "saveusertable.xml")));
    }

    [Fact]
    public void ClickingStartInTheMainMenuShowsThePlaySceneAndRemovesTheMenu()
    {
        Boot();
        // Input held for three frames takes the intro on to the main menu.
        Host.SetInput(true);
        Host.Step(3);
        Assert.NotNull(GameObject.Find("scene_mainmenu"));
        Assert.Null(GameObject.Find("scene_intro"));

        GameObject.Find("Image Button(Start)").SendMessage("OnClick");
        Host.Step(3);

        Assert.NotNull(GameObject.Find("scene_play"));
        Assert.Null(GameObject.Find("scene_mainmenu"));
        Assert.Equal("scene_play", iSceneMaster.Instance.GetCurSceneName());
    }

    [Fact]
    public void TheCallbackComesOnceTheNewRootIsInPlace()
    {
        Boot();
        Host.Step();
        string called = null;
        bool rootThere = false;
        iSceneMaster.Instance.ChangeScene("scene_mainmenu", name => { called = name; rootThere = GameObject.Find("scene_mainmenu") != null; });
        // A second request while the first is pending; called must end as scene_mainmenu, not
        // "twice", so it is the first callback that runs.
        iSceneMaster.Instance.ChangeScene("scene_mainmenu", name => called = "twice");
        // Neither callback runs during the calls themselves.
        Assert.Null(called);

        Host.Step(2);
        Assert.Equal("scene_mainmenu", called);
        Assert.True(rootThere);
    }

    [Fact]
    public void AnUnknownSceneIsRefusedAndTheShownSceneStays()
    {
        Boot();
        Host.Step();
        iSceneMaster.Instance.ChangeScene("scene_nowhere", null);
        Host.Step(2);

        // The unknown name must appear in the log while the intro remains current.
        Assert.True(Logged("scene_nowhere"));
        Assert.NotNull(GameObject.Find("scene_intro"));
        Assert.Equal("scene_intro", iSceneMaster.Instance.GetCurSceneName());
    }

    [Fact]
    public void AMissingVersionTableReportsAFailedPreload()
    {
        Boot(withVersionTable: false);
        // Three frames let the preload reach its failure.
        Host.Step(3);

        Assert.Equal(iPreDownloading.PreDownloadState.FAILED, iDownloadMaster.preDownloadState);
        Assert.True(Logged("Failed PreDownloadXML:iDownloadMaster"));
    }
}
