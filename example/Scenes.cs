// The host's part: the scenes as Unity's scene files would hold them, built in code.
using UnityEngine;

public static class Scenes
{
    /// <summary>Registers the boot scene (level 0) and the game's scenes.</summary>
    public static void Register()
    {
        // The order fixes the level numbers: boot is level 0, which Program loads, and the game
        // scenes are loaded by name; ScreenLine leaves the first name out of its scene list.
        Host.RegisterScene("boot", Boot);
        Host.RegisterScene("scene_intro", Intro);
        Host.RegisterScene("scene_mainmenu", MainMenu);
        Host.RegisterScene("scene_play", Play);
    }

    /// <summary>
    /// The new object starts at the world origin, and setting the parent keeps that world position,
    /// so under a parent placed away from the origin its local position is the parent's position
    /// negated.
    /// </summary>
    static GameObject Child(string name, Transform parent)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent;
        return go;
    }

    static void Boot()
    {
        // Every builder here runs inside Host.Build, so no Awake runs until the builder returns,
        // and values set below, such as VersionSaveXML and path_type, are in place when the
        // components awake.
        GameObject framework = new GameObject("GoFrameWork");
        WWWPATH path = framework.AddComponent<WWWPATH>();
        path.VersionSaveXML = "1";
        framework.AddComponent<iUtil>();
        framework.AddComponent<iSceneMaster>();
        framework.AddComponent<AudioToolkitEx>();
        GameObject download = Child("iDownloadMaster", framework.transform);
        download.AddComponent<iDownloadMaster>();
        GameObject save = Child("SaveUserTable", download.transform);
        save.AddComponent<SaveUserTable>().path_type = XML_Hader.PATH_TYPE.SAVE;
        new GameObject("main").AddComponent<main>();
    }

    static void Intro()
    {
        // Each game scene hangs under one root named after the scene: iSceneMaster destroys that
        // root to leave the scene and waits for GameObject.Find of that name to see the next one
        // arrive.
        GameObject root = new GameObject("scene_intro");
        Child("GUI@scene_intro", root.transform).AddComponent<UIEventIntro>();
    }

    static void MainMenu()
    {
        GameObject root = new GameObject("scene_mainmenu");
        Child("GUI@scene_mainmenu", root.transform).AddComponent<UIEventMainMenu>();
        // The ClickEventReceiver is what makes ScreenLine list this object as a button that click
        // and press can reach by name.
        Child("Image Button(Start)", root.transform).AddComponent<ClickEventReceiver>();
    }

    static GameObject Sprite(Transform parent)
    {
        GameObject sprite = Child("sprite", parent);
        sprite.AddComponent<tk2dSpriteAnimator>();
        return sprite;
    }

    static void Play()
    {
        GameObject root = new GameObject("scene_play");

        GameObject gui = Child("GUI@scene_play", root.transform);
        GUIEventHUD hud = gui.AddComponent<GUIEventHUD>();
        // The HUD's labels and slider are children named Distance, Rank, Timer and Energy, the
        // names ScreenLine prints them under.
        hud.label_CurDistance = Child("Distance", gui.transform).AddComponent<UILabel>();
        hud.label_CurRand = Child("Rank", gui.transform).AddComponent<UILabel>();
        hud.label_CurGameTimer = Child("Timer", gui.transform).AddComponent<UILabel>();
        hud.slider = Child("Energy", gui.transform).AddComponent<UISlider>();

        Child("Image Button(Dash)", root.transform).AddComponent<ClickEventReceiver>();
        GameObject revival = Child("Image Button(Revival)", root.transform);
        revival.AddComponent<ClickEventReceiver>();
        // Deactivated while Build still holds Awake back, so its receiver does not awake with the
        // scene; it awakes, and shows as a button, only once the object is set active.
        revival.SetActive(false);
        GameObject win = Child("Image Button(Win)", root.transform);
        win.AddComponent<ClickEventReceiver>();
        // Like the revival button, hidden and not awake until activated.
        win.SetActive(false);

        GameObject runner = Child("MainCharCtrl", root.transform);
        MainCharCtrl main = runner.AddComponent<MainCharCtrl>();
        // A 2 by 2 by 2 collider; Host's physics sends OnCollisionEnter to both objects the first
        // frame it overlaps another collider, such as the NPC's.
        runner.AddComponent<Collider>().size = new Vector3(2f, 2f, 2f);
        Sprite(runner.transform);
        main.UIRevivalButton = revival;
        main.UIWinButton = win;
        main.fxSmokes = new GameObject[4];
        // i + 1 gives the names fxSmoke01 to fxSmoke04, and fxWater01 and fxWater02 below.
        for (int i = 0; i < main.fxSmokes.Length; i++) main.fxSmokes[i] = Child("fxSmoke0" + (i + 1), runner.transform);
        main.fxWater = new GameObject[2];
        for (int i = 0; i < main.fxWater.Length; i++) main.fxWater[i] = Child("fxWater0" + (i + 1), runner.transform);

        GameObject stage = Child("StageCtrl", root.transform);
        StageCtrl stageCtrl = stage.AddComponent<StageCtrl>();
        stageCtrl.scritpScroll = stage.AddComponent<UVScrolling>();
        // Registered so that Shader.Find("Unlit/Texture") finds this shader.
        stage.AddComponent<Renderer>().material = new Material(Host.MakeShader("Unlit/Texture", true)) { name = "map" };

        GameObject spawn = Child("SpwanCtrl", root.transform);
        // The NPC is a prefab: it stays out of the world, so it gets no Awake or Update and Find
        // cannot see it. Host.Clone places a copy at the position it is given, and since fxHit is
        // a separate prefab outside the NPC's tree, each clone's fxHit still points at that same
        // prefab.
        GameObject npc = Host.Prefab("npc");
        npc.transform.position = new Vector3(12f, 0f, 0f);
        npc.AddComponent<Collider>().size = new Vector3(2f, 2f, 2f);
        Sprite(npc.transform);
        npc.AddComponent<NpcCtrl>().fxHit = Host.Prefab("fxHit");
        spawn.AddComponent<SpwanCtrl>().npc = npc;

        GameObject ufo = Child("UFO", root.transform);
        ufo.transform.position = new Vector3(0f, 3f, 9f);
        ufo.AddComponent<UFOCtrl>();

        GameObject camera = Child("Camera", root.transform);
        camera.AddComponent<Camera>();
        camera.AddComponent<PixedCamera>();
    }
}
