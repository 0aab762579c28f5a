/*
 * Drives three small behaviours frame by frame on the shared Host clock: the stage's texture
 * scroll and its global pause flag, a singleton component whose duplicate removes itself, and a
 * demo button turned by messages. Each test builds its objects, steps frames and reads the state
 * back.
 */
using UnityEngine;
using Xunit;

public class MapScrollTests : EngineTest
{
    [Fact]
    public void StageSpeedScrollsTheTextureFrameByFrameAndThePauseHoldsIt()
    {
        StageCtrl stage = null;
        Renderer renderer = null;
        Host.Build(() =>
        {
            GameObject go = new GameObject("StageCtrl");
            stage = go.AddComponent<StageCtrl>();
            stage.scritpScroll = go.AddComponent<UVScrolling>();
            renderer = go.AddComponent<Renderer>();
            renderer.material = new Material(Host.MakeShader("s", true));
        });
        stage.SetScrollSpeed(1.5f);
        Assert.Equal(1.5f, stage.GetScrollSpeed());

        // At 1/60 s a frame, 60 frames is one second, so speed 1.5 moves the x offset by 1.5.
        Host.Step(60);
        Assert.Equal(1.5f, renderer.material.mainTextureOffset.x, 3);

        GlobalUserDefine.IsPauseMapScroll = true;
        Host.Step(30);
        Assert.Equal(1.5f, renderer.material.mainTextureOffset.x, 3);

        GlobalUserDefine.IsPauseMapScroll = false;
        stage.scritpScroll.isVertical = true;
        Host.Step(30);
        // 2.25 is the 1.5 held through the pause plus 30 frames at 1.5 a second, 0.75, so the y
        // offset is expected to continue from the amount already scrolled rather than start at 0.
        Assert.Equal(2.25f, renderer.material.mainTextureOffset.y, 3);
    }
}

public class SingletonTests : EngineTest
{
    [Fact]
    public void ASecondCopyDestroysItselfAndTheInstanceReadsNullOnceTheFirstIsGone()
    {
        GameObject first = new GameObject("first");
        AudioToolkitEx kept = first.AddComponent<AudioToolkitEx>();
        GameObject second = new GameObject("second");
        second.AddComponent<AudioToolkitEx>();
        Host.Step();

        // Compared with == rather than Assert.Null because a destroyed engine object keeps its C#
        // reference; only the engine's equality reports it as null.
        Assert.True(second == null);
        Assert.Same(kept, iGoSingleTone<AudioToolkitEx>.Instance);

        Object.Destroy(first);
        Host.Step();
        Assert.True(iGoSingleTone<AudioToolkitEx>.Instance == null);
    }
}

public class DemoButtonTests : EngineTest
{
    static float TurnedDegrees(Transform t)
    {
        // For a turn about one axis, y and w are sin(θ/2) and cos(θ/2), so twice their atan2 gives
        // the signed angle θ, here converted to degrees.
        return (float)(2 * System.Math.Atan2(t.rotation.y, t.rotation.w) * 180 / System.Math.PI);
    }

    [Fact]
    public void SpinMessagesTurnTheButtonAtFourDegreesASecond()
    {
        GameObject button = new GameObject("button");
        button.AddComponent<tk2dDemoButtonController>();

        button.SendMessage("SpinLeft");
        Host.Step(60);
        Assert.Equal(4f, TurnedDegrees(button.transform), 2);

        button.SendMessage("SpinRight");
        Host.Step(120);
        // Two seconds the other way take the +4 back through 0 to -4.
        Assert.Equal(-4f, TurnedDegrees(button.transform), 2);

        button.SendMessage("StopSpinning");
        Host.Step(60);
        Assert.Equal(-4f, TurnedDegrees(button.transform), 2);
    }
}
