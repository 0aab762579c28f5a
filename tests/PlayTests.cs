/*
 * Plays rounds reached through the game's own scene change and checks what a player would see:
 * taps raising energy that picks the run state, speed and effects, the timer and distance, rival
 * spawning, overtakes and rank, the round's end with saving, revival and win, the dash cooldown,
 * the UFO's entrance and camera letterboxing. RoundTest starts each round and offers taps, clicks
 * and rivals placed on the runner, while tests read state through singleton instances and UI
 * labels.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>A round of the play scene, reached as the game reaches it.</summary>
public abstract class RoundTest : EngineTest
{
    protected MainCharCtrl Runner { get { return iGoSingleTone<MainCharCtrl>.Instance; } }
    protected float Speed { get { return iGoSingleTone<StageCtrl>.Instance.GetScrollSpeed(); } }
    /// <summary>
    /// A full slider reads as 100.
    /// </summary>
    protected float Energy { get { return GUIEventHUD.Instance.slider.value * 100f; } }
    protected static string Label(string name) { return GameObject.Find(name).GetComponent<UILabel>().text; }

    protected void StartRound()
    {
        Boot();
        iSceneMaster.Instance.ChangeScene("scene_play", null);
        // Three frames let the scene change finish so the runner exists.
        Host.Step(3);
        Assert.NotNull(Runner);
    }

    protected void Tap(int frames)
    {
        // Input is set before every stepped frame, one tap per frame.
        for (int i = 0; i < frames; i++) { Host.SetInput(true); Host.Step(); }
    }

    protected static void Click(string name)
    {
        GameObject.Find(name).SendMessage("OnClick");
        Host.Step();
    }

    /// <summary>A rival from the spawner's prefab, standing on the runner.</summary>
    protected GameObject RivalOnRunner()
    {
        // Placed on the runner, the rival overlaps it, which the overtake tests use to cause a
        // hit.
        GameObject rival = (GameObject)Object.Instantiate(iGoSingleTone<SpwanCtrl>.Instance.npc);
        rival.transform.position = Runner.transform.position;
        return rival;
    }
}

public class RunnerTests : RoundTest
{
    [Fact]
    public void TapsRaiseTheEnergyWhichPicksStateClipEffectsAndSpeed()
    {
        StartRound();
        Host.Step();
        Assert.Equal(MainCharCtrl.ACT_STATE.run01, Runner.cur_actionstate);
        Assert.Equal(0.2f, Speed, 3);

        // Seven taps pass the run02 threshold; the extra step lets speed, clip and effects follow
        // the new state.
        Tap(7);
        Host.Step();
        Assert.Equal(MainCharCtrl.ACT_STATE.run02, Runner.cur_actionstate);
        Assert.Equal(0.6f, Speed, 3);
        Assert.Equal("run02", Runner.GetComponentInChildren<tk2dSpriteAnimator>().CurrentClipName);
        Assert.True(Runner.fxSmokes[0].activeSelf);
        Assert.False(Runner.fxWater[0].activeSelf);

        Tap(10);
        Assert.Equal(MainCharCtrl.ACT_STATE.run03, Runner.cur_actionstate);
        Tap(14);
        Assert.Equal(MainCharCtrl.ACT_STATE.run04, Runner.cur_actionstate);
        Host.Step();
        Assert.Equal(1.4f, Speed, 3);
        Assert.True(Runner.fxWater[1].activeSelf && Runner.fxSmokes[2].activeSelf);

        Tap(5);
        Host.Step(0);
        // Five more taps would pass 100, but the energy is expected to stop there with the state
        // still run04.
        Assert.Equal(100f, Energy, 2);
        Assert.Equal(MainCharCtrl.ACT_STATE.run04, Runner.cur_actionstate);

        // without taps the energy falls 14 a second
        Host.Step(60);
        // 100 minus 14 after 60 frames, one second, gives 86, which is low enough to drop back to
        // run03.
        Assert.Equal(86f, Energy, 0);
        Assert.Equal(MainCharCtrl.ACT_STATE.run03, Runner.cur_actionstate);

        // no taps and no fall during a dash
        Host.SetInput(false, KeyCode.Alpha1);
        Host.Step();
        Tap(30);
        Host.Step();
        Assert.Equal(MainCharCtrl.ACT_STATE.dash, Runner.cur_actionstate);
        Assert.Equal(100f, Energy, 2);
        // Thirty taps during the dash leave the energy at 100, and the speed is expected at 8.4.
        Assert.Equal(8.4f, Speed, 3);
        Assert.True(Runner.fxSmokes[3].activeSelf);
    }

    [Fact]
    public void TheDistanceGrowsWithTheScrollAndTheTimerCountsDown()
    {
        StartRound();
        Assert.Equal("2:29", Label("Timer"));
        Host.Step(120);
        // 120 frames is two seconds, taking 2:29 to 2:27, and two seconds at 2 a second give a
        // distance of 4.
        Assert.Equal("2:27", Label("Timer"));
        // speed 0.2 adds 2 a second
        Assert.Equal("4", Label("Distance"));
    }

    [Fact]
    public void RivalsSpawnAtTheStateIntervalUpToTheCap()
    {
        StartRound();
        Transform spawner = iGoSingleTone<SpwanCtrl>.Instance.transform;
        // 29 seconds pass with no rival; 62 more frames, just past 30 seconds, bring the first.
        Host.Step(29 * 60);
        Assert.Equal(0, spawner.childCount);
        Host.Step(62);
        Assert.Equal(1, spawner.childCount);

        SpwanCtrl.MaxSpwanCount = 4;
        // Every distinct rival ever under the spawner is kept, so rivals that leave before the
        // loop ends still count.
        HashSet<GameObject> seen = new HashSet<GameObject>();
        Host.SetInput(false, KeyCode.Alpha1);
        for (int i = 0; i < 180; i++)
        {
            Host.Step();
            foreach (Transform t in spawner) seen.Add(t.gameObject);
        }
        // the count reached 1 at run01; the dash adds two more before the cap of 4
        Assert.Equal(3, seen.Count);
    }

    [Fact]
    public void AnOvertakeLowersTheRankAndRivalsLeave()
    {
        StartRound();
        GameObject rival = RivalOnRunner();
        Host.Step(2);

        Assert.Equal("29", Label("Rank"));
        Assert.Equal("end", rival.GetComponentInChildren<tk2dSpriteAnimator>().CurrentClipName);
        Assert.True(AudioController.IsPlaying("hit"));
        Assert.NotNull(Find("fxHit(Clone)"));
        Host.Step(60);
        Assert.Null(Find("fxHit(Clone)"));

        // a hit rival slides away and leaves the world off screen
        Host.Step(600);
        Assert.True(rival == null);

        // From rank 0 an overtake still plays the hit clip, but the label stays 0 and does not go
        // below zero.
        Runner.curRnak = 0;
        GameObject last = RivalOnRunner();
        Host.Step(2);
        Assert.Equal("0", Label("Rank"));
        Assert.Equal("end", last.GetComponentInChildren<tk2dSpriteAnimator>().CurrentClipName);

        GameObject waiting = (GameObject)Object.Instantiate(iGoSingleTone<SpwanCtrl>.Instance.npc);
        // Ending the game removes rivals still in the world within two frames, even one that never
        // hit.
        Runner.IsEndGame = true;
        Host.Step(2);
        Assert.True(waiting == null);
    }

    [Fact]
    public void TheRoundEndsWithTheSavedDistanceAndRevivalResumes()
    {
        StartRound();
        // At 0.5 s a frame, 301 frames cover 150.5 seconds, enough to end the round by its timer.
        Host.TimeStep = 0.5f;
        Host.Step(301);

        GameObject revival = GameObject.Find("Image Button(Revival)");
        Assert.NotNull(revival);
        Assert.Equal(MainCharCtrl.ACT_STATE.end, Runner.cur_actionstate);
        Assert.True(GlobalUserDefine.IsPauseMapScroll);
        string saved = File.ReadAllText(Path.Combine(Application.persistentDataPath, "saveusertable.xml"));
        // The file must hold the same distance the user table reports, so the end of the round
        // saved it.
        Assert.Contains("Cur_Distance=\"" + SaveUserTable.GetUser().Cur_Distance + "\"", saved);
        Assert.True(SaveUserTable.GetUser().ToCurDistance > 290f);

        Host.TimeStep = 1f / 60f;
        Host.Step();
        Click("Image Button(Revival)");
        Assert.Null(GameObject.Find("Image Button(Revival)"));
        // Revival restarts the timer at 2:29; a frame later the rank reads 30 and the scroll is no
        // longer paused.
        Assert.Equal("2:29", Label("Timer"));
        Host.Step();
        Assert.Equal("30", Label("Rank"));
        Assert.False(GlobalUserDefine.IsPauseMapScroll);
        Assert.False(Runner.IsEndGame);
    }

    [Fact]
    public void RankOneWinsAndWinStartsANewRound()
    {
        StartRound();
        // From rank 2, one overtake reaches rank 1, which ends the round with the Win button.
        Runner.curRnak = 2;
        RivalOnRunner();
        Host.Step(3);
        Assert.True(Runner.IsEndGame);
        Assert.NotNull(GameObject.Find("Image Button(Win)"));

        Click("Image Button(Win)");
        Host.Step();
        Assert.Null(GameObject.Find("Image Button(Win)"));
        Assert.False(Runner.IsEndGame);
        // Win starts a fresh round, with the distance at 0 and the rank field at 60.
        Assert.Equal("0", Label("Distance"));
        Assert.Equal(60, Runner.curRnak);
    }

    [Fact]
    public void TheDashLastsThreeSecondsAndItsButtonHidesForTen()
    {
        StartRound();
        GameObject dash = GameObject.Find("Image Button(Dash)");
        dash.SendMessage("OnPress", true);
        Host.Step();
        dash.SendMessage("OnPress", false);
        Assert.False(dash.activeSelf);
        Assert.Equal(MainCharCtrl.ACT_STATE.dash, Runner.cur_actionstate);

        // 181 frames is just over three seconds, after which the runner falls back to run04.
        Host.Step(181);
        Assert.Equal(MainCharCtrl.ACT_STATE.run04, Runner.cur_actionstate);
        // At 581 frames, about 9.7 seconds, the button is still hidden; by 601 frames, just past
        // 10 seconds, it is back.
        Host.Step(400);
        Assert.False(dash.activeSelf);
        Host.Step(20);
        Assert.True(dash.activeSelf);
    }

    [Fact]
    public void TheUfoMovesBackFromItsStartOverFifteenSeconds()
    {
        StartRound();
        Transform ufo = GameObject.Find("UFO").transform;
        Vector3 placed = new Vector3(0f, 3f, 9f);
        // The UFO starts beyond x 9.9 and below y -3.3. After 450 frames, 7.5 seconds, it is still
        // moving, and after 902 frames, just over 15 seconds, it sits exactly on (0, 3, 9).
        Assert.True(ufo.position.x > 9.9f && ufo.position.y < -3.3f);
        Host.Step(450);
        Assert.NotEqual(placed, ufo.position);
        Host.Step(452);
        Assert.Equal(placed, ufo.position);
    }

    /// <summary>
    /// An 800x600 window fits a 16:9 view 800 wide and 450 tall, which is 0.75 of the height and
    /// leaves 0.125 above and below. A 1600x450 window fits a view 800 wide, which is 0.5 of the
    /// width and leaves 0.25 at each side.
    /// </summary>
    [Theory]
    [InlineData(800, 600, 0f, 0.125f, 1f, 0.75f)]
    [InlineData(1600, 450, 0.25f, 0f, 0.5f, 1f)]
    public void TheCameraLetterboxesAWindowThatIsNotSixteenByNine(int width, int height, float x, float y, float w, float h)
    {
        // Set before the round starts, so the camera is set up against this size.
        Host.SetScreen(width, height);
        StartRound();
        Rect rect = GameObject.Find("Camera").GetComponent<Camera>().rect;
        Assert.Equal(new[] { x, y, w, h }, new[] { rect.x, rect.y, rect.width, rect.height });
    }
}
