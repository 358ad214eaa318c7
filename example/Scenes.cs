// The start: scenes 0, 1 and 2 as the editor would hold them, registered for SceneManager.LoadScene,
// and the engine set going from scene 0, or from the scene whose index is the first argument.
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using TMPro;

/// <summary>
/// Every scene is built by code from GameObjects named here, and those names are the path segments
/// that Engine.Find and the test paths match.
/// </summary>
public static class Scenes
{
    /// <summary>
    /// With no argument, scene 0 plays. A first argument that is not an integer makes int.Parse
    /// throw before the engine starts. An index past 2 fails when Engine.Load indexes the scene
    /// array.
    /// </summary>
    public static void Main(string[] args)
    {
        Register();
        Engine.Run(args.Length > 0 ? int.Parse(args[0]) : 0);
    }

    public static void Register()
    {
        // The array position is the index that LoadScene takes: 0 is the splash, 1 the player and
        // 2 the port tools. PlayerScene returns its MusikPlayer, so it is wrapped in a lambda to
        // fit Action.
        SceneManager.scenes = new System.Action[] { SplashScene, () => PlayerScene(), PortScene };
    }

    static T Add<T>(string name, Transform parent = null) where T : Component, new()
    {
        // Each call makes a fresh GameObject that holds only its transform and T, so each
        // component sits on its own named object.
        return new GameObject(name, parent).AddComponent<T>();
    }

    static Sprite Blank(string name)
    {
        // The sprite carries only a name, and the tests compare that name to tell which icon is
        // shown.
        return new Sprite { name = name };
    }

    static void SplashScene()
    {
        Splash splash = Add<Splash>("Splash");
        splash.logo = Add<Image>("logo");
        splash.bayang = Add<Image>("bayang");
        splash.logoImage = new Splash.LogoImage { dravano = Blank("dravano"), robot = Blank("robot") };
        // sceen is 1, which is PlayerScene's index in Register.
        splash.sceen = 1;
    }

    static MusikPlayer PlayerScene()
    {
        Arduino arduino = Add<Arduino>("Arduino");
        MusikPlayer player = Add<MusikPlayer>("MusikPlayer");
        player.arduino = arduino;
        player.speedMode = MusikPlayer.SpeedMode.normal;

        TopMenu topMenu = Add<TopMenu>("TopMenu");
        topMenu.loopImage = new TopMenu.LoopImage { loop_one = Blank("loop_one"), loop_all = Blank("loop_all") };
        topMenu.speedImage = new TopMenu.SpeedImage { slow = Blank("slow"), normal = Blank("normal"), fast = Blank("fast") };
        topMenu.loopButton = Add<Image>("Loop", topMenu.transform);
        topMenu.speedButton = Add<Image>("Speed", topMenu.transform);
        player.topMenu = topMenu;
        // The Button goes on the same GameObject as the icon Image, so clicking the path Loop or
        // Speed reaches these listeners.
        player.buttonLoop = topMenu.loopButton.gameObject.AddComponent<Button>();
        player.buttonLoop.onClick.AddListener(player.ToggleLoop);
        player.buttonSpeed = topMenu.speedButton.gameObject.AddComponent<Button>();
        player.buttonSpeed.onClick.AddListener(player.ToggleSpeed);

        LaguManager manager = Add<LaguManager>("LaguManager");
        manager.player = player;
        player.manager = manager;
        manager.scrollView = Add<ScrollRect>("List");
        // The cast holds because every GameObject here gets a RectTransform as its transform. The
        // scroll test subtracts the 570 viewport height from the content height to get the scroll
        // range.
        manager.scrollView.viewport = (RectTransform)new GameObject("Viewport", manager.scrollView.transform).transform;
        manager.scrollView.viewport.sizeDelta = new Vector2(0, 570);
        manager.scrollView.content = (RectTransform)new GameObject("Content", manager.scrollView.viewport).transform;
        manager.rectContent = manager.scrollView.content;

        // Item is the template handed to the manager. When Object.Instantiate copies it, the
        // Select listener targets this ItemMusik and is rebound to the copy's ItemMusik. The Play
        // listener targets the player, which lies outside the copied objects, so every row keeps
        // that same player.
        ItemMusik item = Add<ItemMusik>("Item");
        item.textTitle = Add<TMP_Text>("Title", item.transform);
        item.textLaras = Add<TMP_Text>("Laras", item.transform);
        Button select = Add<Button>("Select", item.transform);
        select.onClick.AddListener(item.Select);
        item.buttonSetActive = select.gameObject;
        Button play = Add<Button>("Play", item.transform);
        play.onClick.AddListener(player.TogglePlay);
        item.buttonSetPlay = play.gameObject;
        item.outlineImage = Add<Image>("Outline", item.transform);
        manager.prefabItem = item;
        return player;
    }

    static void PortScene()
    {
        GameObject port = new GameObject("Port");
        // The port scene also holds the whole player scene, and it hands that scene's MusikPlayer
        // to the reader.
        MusikPlayer player = PlayerScene();
        InitPort initPort = port.AddComponent<InitPort>();
        initPort.read = port.AddComponent<wrmhlRead>();
        initPort.read.player = player;
        initPort.write = port.AddComponent<wrmhlWrite>();
        Button send = Add<Button>("Send");
        // The lambda reads dataToSend at click time, not when the scene is built.
        send.onClick.AddListener(() => initPort.write.SendData(initPort.write.dataToSend));
    }
}
