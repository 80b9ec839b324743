// The start: does the engine's part for the first scene (scene 0, loading) and no more. It builds
// the objects the scene holds, steps frames, prints the log and stops when the scene asks for the
// next level.
using System;
using UnityEngine;
using UnityEngine.UI;

public static class FirstScene
{
    /// <summary>
    /// Creates the object, attaches it with worldPositionStays false so its local transform values
    /// stay as set, then adds the components in the order given; a null parent leaves it at the
    /// root. Returning the object lets calls nest: Add("Message", Add("RegenerateStamina",
    /// profile)) makes the inner child first, then a Message under it.
    /// </summary>
    public static GameObject Add(string name, GameObject parent, params Type[] components)
    {
        GameObject go = new GameObject(name);
        if (parent != null) go.transform.SetParent(parent.transform, false);
        foreach (Type type in components) go.AddComponent(type);
        return go;
    }

    /// <summary>
    /// One progress bar: a Value Text and a ProgressFiller holding a FillerBlock RectTransform,
    /// with ProgressController added on the bar once those children exist.
    /// </summary>
    static GameObject bar(string name, GameObject parent)
    {
        GameObject go = Add(name, parent);
        Add("Value", go, typeof(Text));
        Add("FillerBlock", Add("ProgressFiller", go), typeof(RectTransform));
        go.AddComponent<ProgressController>();
        return go;
    }

    /// <summary>Builds scene 0 with the servers at serverUrl, e.g. http://127.0.0.1:8080.</summary>
    public static void Build(string serverUrl)
    {
        // Main calls this directly through BuildScene and also registers it for level 0, and each
        // call adds a fresh copy of every object.
        GameObject profile = Add("UserProfile", null);
        Add("Message", Add("RegenerateStamina", profile), typeof(Text));
        Add("Message", Add("RegenerateMana", profile), typeof(Text));
        Add("Value", Add("GoldStorage", profile), typeof(Text));
        bar("ProgressStamina", profile);
        bar("ProgressMana", profile);
        GameObject level = Add("Profile", profile);
        Add("Level", level, typeof(Text));
        Add("LevelFiller", level, typeof(Image));
        profile.AddComponent<GameSystemControl>();

        // These fields are set during the build, so they are in place before any Start runs, since
        // Starts wait for the first Step.
        StatsClientUnity stats = Add("StatsClient", null).AddComponent<StatsClientUnity>();
        stats.devStatsServerURL = serverUrl;
        stats.appVersion = "1.0";
        Add("LoadingMusic", null, typeof(AudioSource), typeof(SingletonObject));

        GameObject camera = Add("Camera", null, typeof(Camera), typeof(GameController));
        // Tagged MainCamera so Camera.main finds it.
        camera.tag = "MainCamera";

        GameObject overlay = Add("Overlay", null, typeof(OverlayController));
        GameObject modal = Add("Modal", null);
        GameObject action = Add("ActionButton", modal, typeof(Button), typeof(RawImage));
        Add("ModalMessage", modal, typeof(Text));
        modal.AddComponent<ModalController>();

        GameObject layer = Add("LoadingLayer", null);
        Add("Filler", Add("BaseLoadingProgress", layer));
        LoadingSceneController loading = layer.AddComponent<LoadingSceneController>();
        loading.pingUrl = serverUrl + GameServerPath;
        loading.loadingTime = 3;
        loading.loadingMessage = Add("Message", layer, typeof(Text)).GetComponent<Text>();
        loading.modalText = Add("Text", action, typeof(Text)).GetComponent<Text>();
        loading.gameController = camera.GetComponent<GameController>();
        loading.modal = modal.GetComponent<ModalController>();

        GameObject background = Add("SceneBackground", null, typeof(Renderer));
        Add("Reflection", background, typeof(Renderer));
        GameObject plane = Add("LoadingPlane", null, typeof(Renderer));
        Add("Right", plane, typeof(Renderer));
        LoadingPlaneController planes = plane.AddComponent<LoadingPlaneController>();
        planes.loadingTime = 3;
        planes.material1 = new Material { name = "Background1" };
        planes.material2 = new Material { name = "Background2" };
        planes.material3 = new Material { name = "Background3" };

        GameObject info = Add("InfoCanvas", null);
        Add("Dots", info, typeof(Text));
        info.AddComponent<InfoCanvasController>().dotLagTime = 0.3f;
    }

    /// <summary>
    /// Must equal GameServer.PingPath, or the ping gets a 404 rather than the document.
    /// </summary>
    public const string GameServerPath = "/bins/382t2";

    public static int Main(string[] args)
    {
        string server = args.Length > 0 ? args[0] : "http://127.0.0.1:8080";
        // The engine's state is static, so Reset clears it first; it also sets loadedLevel to 0,
        // which the loop tests.
        EngineHost.Reset();
        EngineHost.echo = true;
        EngineHost.RegisterScene(0, () => Build(server));
        EngineHost.BuildScene(() => Build(server));
        // At most 600 frames of 1/30 s, 20 s of game time, ending once a level load inside Step
        // changes loadedLevel. The 33 ms sleep keeps game time near wall-clock time while server
        // replies arrive.
        for (int frame = 0; frame < 600 && Application.loadedLevel == 0; frame++)
        {
            EngineHost.Step(1f / 30f);
            System.Threading.Thread.Sleep(33);
        }
        Console.WriteLine(Application.loadedLevel == 0 ? "The scene stayed on the loading screen." : "The scene asks for level " + Application.loadedLevel + ".");
        return 0;
    }
}
