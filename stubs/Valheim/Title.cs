// Stand-in for the game's own code (not the real game): plain behaviour, only what Skald and the example call.
// The title screen, built in code by TitleScreen.Build; its handlers print what the game would do.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

// Host: builds the title screen (call it inside Engine.LoadScene).
public static class TitleScreen
{
    // The game folder: saves, server lists and servers.txt live here.
    internal static string Folder = ".";

    static readonly string[] Armour =
    {
        "ArmorRagsChest", "ArmorLeatherChest", "ArmorTrollLeatherChest", "ArmorBronzeChest", "ArmorIronChest", "ArmorFenringChest",
        "ArmorRagsLegs", "ArmorLeatherLegs", "ArmorTrollLeatherLegs", "ArmorBronzeLegs", "ArmorIronLegs", "ArmorFenringLegs",
        "HelmetLeather", "HelmetBronze", "HelmetTrollLeather", "HelmetDverger", "HelmetFenring", "HelmetOdin",
        "CapeDeerHide", "CapeTrollHide", "CapeWolf", "CapeLinen", "CapeOdin",
    };

    // A new object under parent; its components are added once it is in place.
    static GameObject Make(string name, Transform parent, bool active = true, params Type[] parts)
    {
        var go = new GameObject(name);
        go.SetActive(active);
        if (parent != null) go.transform.SetParent(parent, false);
        foreach (var part in parts) go.AddComponent(part);
        return go;
    }

    static T Add<T>(string name, Transform parent) where T : Component => Make(name, parent).AddComponent<T>();

    static void Picture(string name, Transform parent, float width, float height)
    {
        var image = Add<Image>(name, parent);
        image.sprite = Sprite.Create(new Texture2D(4, 4), new Rect(0, 0, 4, 4), new Vector2(0.5f, 0.5f));
        image.sprite.name = name.ToLowerInvariant();
        image.rectTransform.sizeDelta = new Vector2(width, height);
    }

    public static void Build(string gameFolder)
    {
        Folder = Path.GetFullPath(gameFolder);
        SaveSystem.InvalidateCache(SaveDataType.World);

        // Prefabs sit under an inactive root: they never wake and are not found as scene objects.
        var prefabs = Make("Prefabs", null, false).transform;
        var items = new List<GameObject>();
        void Item(string name, ItemDrop.ItemData.ItemType type)
        {
            var drop = Add<ItemDrop>(name, prefabs);
            drop.m_itemData.m_shared.m_name = name;
            drop.m_itemData.m_shared.m_itemType = type;
            items.Add(drop.gameObject);
        }
        for (int i = 1; i <= 3; i++) { Item("Hair" + i, ItemDrop.ItemData.ItemType.Customization); Item("Beard" + i, ItemDrop.ItemData.ItemType.Customization); }
        foreach (string a in Armour)
            Item(a, a.EndsWith("Chest") ? ItemDrop.ItemData.ItemType.Chest : a.EndsWith("Legs") ? ItemDrop.ItemData.ItemType.Legs
                : a.StartsWith("Helmet") ? ItemDrop.ItemData.ItemType.Helmet : ItemDrop.ItemData.ItemType.Shoulder);
        Item("Hammer", ItemDrop.ItemData.ItemType.Tool);
        var tub = Make("piece_bathtub", prefabs, true, typeof(ZNetView), typeof(BoxCollider));
        items.Last().GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces = new PieceTable { m_pieces = { tub } };

        var player = Make("Player", prefabs, true, typeof(Player), typeof(VisEquipment), typeof(Animator), typeof(Rigidbody), typeof(BoxCollider));
        var hand = player.GetComponent<VisEquipment>().m_rightHand = Make("RightHand", player.transform).transform;
        hand.localPosition = new Vector3(0.35f, 1.1f, 0.1f);
        Make("EyePos", player.transform).transform.localPosition = new Vector3(0f, 1.6f, 0f);

        // The item database wakes with its items in place, so mods can add theirs in its Awake.
        var db = Make("ObjectDB", null, false);
        db.AddComponent<ObjectDB>().m_items.AddRange(items);
        db.SetActive(true);

        var music = Make("MusicMan", null, false);
        music.AddComponent<MusicMan>().m_music.Add(new MusicMan.NamedMusic { m_name = "menu", m_clips = new[] { new AudioClip { name = "menu_theme" } }, m_volume = 0.8f, m_resume = true });
        music.SetActive(true);

        // The campfire scene around the character preview.
        var ground = new Vector3(0f, 54.44f, 0f);
        var scene = Make("Static", null).transform;
        Make("MenuFire", scene).transform.position = ground + new Vector3(0.15f, 0.04f, -2.12f);
        foreach (var (name, at, size) in new[]
        {
            ("RockBig", new Vector3(4f, 0f, 3f), new Vector3(2.4f, 1.6f, 2f)),
            ("rock_moss", new Vector3(-3.5f, 0f, 2.5f), new Vector3(1.2f, 0.8f, 1.4f)),
            ("stone_pile", new Vector3(-1f, 0f, -6f), new Vector3(0.9f, 0.4f, 0.9f)),
        })
        {
            var rock = Add<MeshRenderer>(name, scene);
            rock.transform.position = ground + at;
            rock.bounds = new Bounds(ground + at, size);
        }

        var startup = Make("StartGui", null).AddComponent<FejdStartup>();
        var gui = startup.transform;
        startup.m_mainMenu = Make("Menu", gui);
        Picture("Logo", startup.m_mainMenu.transform, 600f, 200f);
        Picture("LogoGlow", startup.m_mainMenu.transform, 300f, 100f);
        Picture("Background", startup.m_mainMenu.transform, 1920f, 1080f);

        startup.m_startGamePanel = Make("StartGame", gui, false);
        var start = startup.m_startGamePanel.transform;
        startup.m_openServerToggle = Add<Toggle>("OpenServer", start);
        startup.m_publicServerToggle = Add<Toggle>("PublicServer", start);
        startup.m_crossplayServerToggle = Add<Toggle>("Crossplay", start);
        startup.m_serverPassword = Add<TMP_InputField>("Password", start);
        startup.m_createWorldPanel = Make("CreateWorld", gui, false);
        startup.m_newWorldName = Add<TMP_InputField>("WorldName", startup.m_createWorldPanel.transform);
        startup.m_newWorldSeed = Add<TMP_InputField>("WorldSeed", startup.m_createWorldPanel.transform);
        startup.m_removeWorldDialog = Make("RemoveWorld", gui, false);
        // The options panel builds its controls as it wakes, then is hidden.
        startup.m_serverOptions = Add<ServerOptionsGUI>("ServerOptions", gui);
        startup.m_serverOptions.gameObject.SetActive(false);
        startup.m_manageSavesMenu = Make("ManageSaves", gui, false).AddComponent<ManageSavesMenu>();
        Make("CharacterCreator", gui, false, typeof(PlayerCustomizaton));
        Make("ServerList", gui, false, typeof(ServerListGui));

        startup.m_characterPreviewPoint = Make("CharacterPreviewPoint", gui).transform;
        startup.m_characterPreviewPoint.position = ground;
        startup.m_cameraMarkerCharacter = Make("CameraMarkerCharacter", gui).transform;
        var camera = ground + new Vector3(4.94f, 1.6f, -0.76f);
        startup.m_cameraMarkerCharacter.position = camera;
        startup.m_cameraMarkerCharacter.rotation = Quaternion.LookRotation(ground + Vector3.up - camera);
        startup.m_playerPrefab = player;

        Make("Terminal", null, true, typeof(Terminal));
        Console.WriteLine("[game] title screen built, game folder " + Folder);
    }
}

public class FejdStartup : MonoBehaviour
{
    public static FejdStartup instance;

    public GameObject m_mainMenu, m_startGamePanel, m_createWorldPanel, m_removeWorldDialog;
    public ServerOptionsGUI m_serverOptions;
    public ManageSavesMenu m_manageSavesMenu;
    public Toggle m_openServerToggle, m_publicServerToggle, m_crossplayServerToggle;
    public TMP_InputField m_serverPassword, m_newWorldName, m_newWorldSeed;
    public Transform m_characterPreviewPoint, m_cameraMarkerCharacter;
    public GameObject m_playerPrefab;

    private World m_world;
#pragma warning disable 0649 // chosen from outside this stand-in
    private ServerJoinData m_joinServer;
#pragma warning restore 0649

    static string s_serverPassword = "";

    // The password the game sends when a server asks for one.
    public static string ServerPassword
    {
        [MethodImpl(MethodImplOptions.NoInlining)] get { return s_serverPassword; }
        private set { s_serverPassword = value; }
    }

    static void Say(string text) => Console.WriteLine("[game] " + text);
    static string YesNo(Toggle t) => t != null && t.isOn ? "yes" : "no";
    string WorldName => m_world != null ? "'" + m_world.m_name + "'" : "(no world)";

    void Awake() => instance = this;

    void OnDestroy() { if (instance == this) instance = null; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start() => SetupGui();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void SetupGui()
    {
        m_mainMenu.SetActive(true);
        m_startGamePanel.SetActive(false);
        m_createWorldPanel.SetActive(false);
        m_removeWorldDialog.SetActive(false);
        Say("main menu shown");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnCinematicsStop() => Say("opening cinematic stopped");

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowStartGame()
    {
        m_startGamePanel.SetActive(true);
        Say("Start Game panel shown");
    }

    public void OnStartGameBack()
    {
        m_startGamePanel.SetActive(false);
        Say("Start Game panel closed");
    }

    public void OnWorldStart()
    {
        if (m_world == null) { Say("no world chosen, nothing to start"); return; }
        Say("starting world " + WorldName + " (seed " + m_world.m_seedName + ", " + m_world.m_fileSource + "): open server " + YesNo(m_openServerToggle)
            + ", community " + YesNo(m_publicServerToggle) + ", crossplay " + YesNo(m_crossplayServerToggle)
            + ", password '" + (m_serverPassword != null ? m_serverPassword.text : "") + "'");
    }

    public void JoinServer()
    {
        if (m_joinServer == null) { Say("no server chosen, nothing to join"); return; }
        string password = ServerPassword;
        Say("joining " + m_joinServer + (string.IsNullOrEmpty(password) ? " with no password" : " with password '" + password + "'"));
    }

    public void OnServerOptions() => Say("would show the world modifiers of " + WorldName);
    public void OnManageSaves(int index) => Say("would show Manage Saves (tab " + index + ") at " + WorldName);
    public void OnWorldRemove() => Say("would ask whether to remove world " + WorldName);
    public void OnWorldNew() => Say("would show the new world panel");

    public void ResetStartupMusic()
    {
        Say("restarting the title music");
        if (MusicMan.instance != null) MusicMan.instance.Play("menu");
    }

    // Creates the world named and seeded in the new-world inputs (a random seed when empty), saved locally.
    public void OnNewWorldDone(bool forceLocal)
    {
        string name = m_newWorldName.text.Trim();
        string seed = string.IsNullOrEmpty(m_newWorldSeed.text) ? World.GenerateSeed() : m_newWorldSeed.text;
        if (SaveSystem.GetWorldList().Any(w => w.m_name == name)) { Say("a world named '" + name + "' already exists"); return; }
        var world = new World { m_name = name, m_worldName = name, m_seedName = seed, m_fileSource = FileHelpers.FileSource.Local };
        world.Save();
        SaveSystem.InvalidateCache(SaveDataType.World);
        m_world = world;
        m_createWorldPanel.SetActive(false);
        Say("created world '" + name + "' with seed '" + seed + "'");
    }
}

public class MusicMan : MonoBehaviour
{
    public class NamedMusic
    {
        public string m_name;
        public AudioClip[] m_clips;
        public float m_volume = 1f;
        public bool m_loop, m_resume, m_enabled = true;
    }

    public static MusicMan instance;
    public List<NamedMusic> m_music = new List<NamedMusic>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Awake() => instance = this;

    void Start() => Play("menu");

    void OnDestroy() { if (instance == this) instance = null; }

    /// <summary>
    /// This stub only prints the chosen entry's clip names, volume and loop flag, where the game's
    /// music manager plays the clips as audio.
    /// </summary>
    internal void Play(string name)
    {
        var entry = m_music.FirstOrDefault(m => m.m_name == name);
        if (entry == null || !entry.m_enabled || entry.m_clips == null || entry.m_clips.Length == 0) { Console.WriteLine("[game] music: nothing to play for '" + name + "'"); return; }
        Console.WriteLine("[game] music: playing '" + name + "': clip " + string.Join(", ", entry.m_clips.Select(c => c != null ? c.name : "(none)"))
            + ", volume " + entry.m_volume.ToString("0.00", CultureInfo.InvariantCulture) + ", loop " + (entry.m_loop ? "yes" : "no"));
    }
}

// Turns the game's $ tokens into words; an unknown token stays as it is.
public class Localization
{
    static Localization s_instance;
    public static Localization instance => s_instance ?? (s_instance = new Localization());

    static readonly Dictionary<string, string> Words = new Dictionary<string, string>
    {
        { "menu_favorite", "Favorites" }, { "menu_recent", "Recent" }, { "menu_friends", "Friends" }, { "menu_community", "Community" }, { "modifier_default", "Normal" },
    };

    static Localization()
    {
        // $modifier_veryeasy is "Very Easy": each slider option's name, in words.
        foreach (string o in Enum.GetNames(typeof(WorldModifierOption)))
            if (!Words.ContainsKey("modifier_" + o.ToLowerInvariant())) Words["modifier_" + o.ToLowerInvariant()] = Regex.Replace(o, "(?<=[a-z])(?=[A-Z])", " ");
    }

    /// <summary>
    /// The stub knows only the few tokens in Words plus the slider option names; the game
    /// translates from its full word table for the chosen language.
    /// </summary>
    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$(\w+)", m => Words.TryGetValue(m.Groups[1].Value, out string word) ? word : m.Value);
}

public static class UnifiedPopup
{
    // The stand-in never shows a popup.
    public static bool IsVisible() => false;
}

public class ManageSavesMenu : MonoBehaviour
{
    public bool IsVisible() => gameObject.activeInHierarchy;
}
