// The app's start: does the engine's part as Unity would and nothing more. It builds each scene's objects from one
// table (Scenes), loads the first scene, runs the frame loop and takes typed lines as the touch input.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using feature.userTags;
using ObneTro.Lib.Unity.Services;
using ObneTro.Lib.Unity.Transform.Rotation;
using ObneTro.Lib.Unity.UI.Progress;
using ObneTro.Lib.Unity.UI.ViewController;
using ObneTro.Miverel;
using ObneTro.Miverel.Application.State;
using ObneTro.Miverel.Controller;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace ObneTro.Host
{
    public static class Program
    {
        /// <summary>The app reads its own command line (e.g. -code X); the host reads stdin.</summary>
        public static void Main()
        {
            Console.InputEncoding = Console.OutputEncoding = new UTF8Encoding(false);
            Host.Run(Console.In);
        }
    }

    /// <summary>
    /// The frame loop and the typed input: send &lt;object&gt; &lt;method&gt; [arg], click &lt;object&gt;,
    /// type &lt;object&gt; &lt;text&gt;, link &lt;url&gt;, pause, resume, quit. An object is a name or a path
    /// "a/b/c"; names with spaces go in double quotes. An empty line only shows the texts.
    /// </summary>
    public static class Host
    {
        public const string FirstScene = "001-Loading";
        const float FrameTime = 1 / 30f;
        static readonly Stopwatch clock = Stopwatch.StartNew();
        static double last;

        /// <summary>Starts the app, then runs frames until Application.Quit; each input line is one touch,
        /// the end of the input quits.</summary>
        public static void Run(TextReader input)
        {
            var lines = new ConcurrentQueue<string>();
            new Thread(() =>
            {
                string line;
                while ((line = input.ReadLine()) != null) lines.Enqueue(line);
                lines.Enqueue("quit");
            }) { IsBackground = true }.Start();
            Start();
            while (PlayerLoop.IsRunning)
            {
                if (lines.TryDequeue(out string line))
                    foreach (string text in Execute(line)) Console.WriteLine(text);
                else Tick();
            }
        }

        /// <summary>Installs the scene table and loads the first scene (its component runs the ApplicationLoader).</summary>
        public static void Start()
        {
            Scenes.Install();
            SceneManager.LoadScene(FirstScene);
        }

        /// <summary>One frame with the real time since the last one (at most 0.1 s), about 30 a second.</summary>
        public static void Tick()
        {
            double wait = FrameTime - (clock.Elapsed.TotalSeconds - last);
            if (wait > 0) Thread.Sleep(TimeSpan.FromSeconds(wait));
            double now = clock.Elapsed.TotalSeconds;
            PlayerLoop.Step((float)Math.Min(now - last, 0.1));
            last = now;
        }

        /// <summary>n frames of dt seconds each, at once (for tests).</summary>
        public static void Frames(int n, float dt)
        {
            for (int i = 0; i < n && PlayerLoop.IsRunning; i++) PlayerLoop.Step(dt);
        }

        /// <summary>Does one typed line, lets 10 frames pass so its effect shows, and gives the texts.</summary>
        public static List<string> Execute(string line)
        {
            string error;
            try { error = Apply(line); }
            catch (Exception e) { error = "Failed: " + e.Message; }
            for (int i = 0; i < 10 && PlayerLoop.IsRunning; i++) Tick();
            var texts = Texts();
            if (error != null) texts.Insert(0, error);
            return texts;
        }

        /// <summary>The loaded scenes, then "path: text" of every active, non-empty Text.</summary>
        public static List<string> Texts()
        {
            var texts = new List<string> { "scenes: " + string.Join(", ", Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name)) };
            foreach (var text in Object.FindObjectsOfType<Text>())
                if (text.isActiveAndEnabled && text.text.Trim() != "")
                    texts.Add(PathOf(text.transform) + ": " + text.text.Replace("\n", " | "));
            return texts;
        }

        static string PathOf(Transform t) => t.parent == null ? t.name : PathOf(t.parent) + "/" + t.name;

        static readonly Regex Word = new Regex("^\\s*(?:\"([^\"]*)\"|(\\S+))\\s*");

        static string Next(ref string rest)
        {
            var m = Word.Match(rest);
            if (!m.Success) return null;
            rest = rest.Substring(m.Length);
            return m.Groups[1].Success ? m.Groups[1].Value : m.Groups[2].Value;
        }

        static string Rest(string rest) => Regex.Replace(rest.Trim(), "^\"(.*)\"$", "$1");

        /// <summary>Does the command; gives a message when it cannot.</summary>
        static string Apply(string line)
        {
            string rest = line;
            string command = Next(ref rest);
            switch (command)
            {
                case null:
                    return null;
                case "link":
                    Application.RaiseDeepLink(Rest(rest));
                    return null;
                case "pause":
                case "resume":
                    PlayerLoop.Pause(command == "pause");
                    return null;
                case "quit":
                    Application.Quit();
                    return null;
                case "send":
                case "click":
                case "type":
                    break;
                default:
                    return "Unknown command: " + command;
            }
            string name = Next(ref rest);
            var target = name == null ? null : GameObject.Find(name);
            if (target == null) return "No active object " + name;
            if (command == "send")
            {
                string method = Next(ref rest), arg = Rest(rest);
                target.SendMessage(method, arg == "" ? null : int.TryParse(arg, out int number) ? (object)number : arg);
            }
            else if (command == "click")
            {
                var button = target.GetComponent<Button>();
                if (button == null) return "No button " + name;
                button.onClick.Invoke();
            }
            else
            {
                var field = target.GetComponent<InputField>();
                if (field == null) return "No input field " + name;
                field.text = Rest(rest);
            }
            return null;
        }
    }

    /// <summary>
    /// A listener as the inspector wires it: a press of the Button, or a new value of the Dropdown, sends method
    /// (with arg when set) to target. It is a field like any other, so the clone of a row template sends to itself.
    /// </summary>
    public class Listener : MonoBehaviour
    {
        public GameObject target;
        public string method, arg;

        void Awake()
        {
            GetComponent<Button>()?.onClick.AddListener(() => target.SendMessage(method, arg));
            GetComponent<Dropdown>()?.onValueChanged.AddListener(value => target.SendMessage(method, value));
        }
    }

    /// <summary>Builds one scene: objects by path, roots inactive until the scene is wired, templates as prefabs.</summary>
    public sealed class SceneBuilder
    {
        readonly Dictionary<string, GameObject> made = new Dictionary<string, GameObject>();
        internal readonly List<GameObject> roots = new List<GameObject>();

        /// <summary>The object at "root/child/...", made when missing.</summary>
        public GameObject Obj(string path)
        {
            if (made.TryGetValue(path, out var go)) return go;
            int cut = path.LastIndexOf('/');
            go = made[path] = new GameObject(path.Substring(cut + 1));
            if (cut < 0)
            {
                go.SetActive(false);
                roots.Add(go);
            }
            else go.transform.SetParent(Obj(path.Substring(0, cut)).transform, false);
            return go;
        }

        /// <summary>A row template: gets no messages; Instantiate gives live clones.</summary>
        public GameObject Prefab(string name)
        {
            var go = made[name] = new GameObject(name);
            go.isPrefab = true;
            return go;
        }

        public T Add<T>(string path) where T : Component => Obj(path).AddComponent<T>();

        /// <summary>A Button named after the method it sends to target.</summary>
        public GameObject Button(string path, Component target, string method, string arg = null)
        {
            Add<Button>(path);
            return On(path, target, method, arg);
        }

        public GameObject On(string path, Component target, string method, string arg = null)
        {
            var listener = Add<Listener>(path);
            listener.target = target.gameObject;
            listener.method = method;
            listener.arg = arg;
            return listener.gameObject;
        }

        /// <summary>The scene's controller T at root, with a Button root/method for each method.</summary>
        public T Controller<T>(string root, params string[] methods) where T : Component
        {
            var controller = Add<T>(root);
            foreach (string method in methods) Button(root + "/" + method, controller, method);
            return controller;
        }
    }

    /// <summary>
    /// The scene table: scene name → the objects, components, named children and wired fields its scripts use.
    /// Buttons are named after the handler they send to (e.g. "InitGroups/Skip").
    /// </summary>
    public static class Scenes
    {
        public static readonly Dictionary<string, Action<SceneBuilder>> Table = new Dictionary<string, Action<SceneBuilder>>
        {
            [Host.FirstScene] = s => s.Add<ApplicationStart>("ApplicationStart"),
            ["002"] = MainScreen,
            ["003-ScanQrCode"] = s =>
            {
                var c = s.Controller<ScanQRCodeController>("ScanQrCode", "Close");
                var scanner = s.Add<CodeScanner>("ScanQrCode");
                scanner.cameraController = s.Add<DeviceCameraController>("ScanQrCode");
                scanner.onCodeScanFinished = new CodeScanner.StringEvent();
                scanner.onCodeScanFinished.AddListener(c.CodeScanned);
            },
            ["004-UserSettings"] = s =>
            {
                const string r = "UserSettings/";
                var c = s.Controller<UserSettingsController>("UserSettings", "Close", "OpenGroupSettings", "OpenUserTagsSettings");
                c.nearbyOptionSlider = SliderAt(s, r + "NearbySlider");
                c.popularOptionSlider = SliderAt(s, r + "CurrentSlider");
                c.tagSearchOptionSlider = SliderAt(s, r + "TagSearchSlider");
                c.searchOptionSlider = SliderAt(s, r + "SearchSlider");
                c.twitterOptionSlider = SliderAt(s, r + "TwitterSlider");
                c.dorsNewsSlider = SliderAt(s, r + "NewsSlider");
                c.currentGroupsPreview = s.Add<Text>(r + "GroupsPreview");
                c.dropdown = s.Add<Dropdown>(r + "StartView");
                s.On(r + "StartView", c, "DropDownChanged");
                c.notificationSettings = s.Button(r + "OpenNotificationSettings", c, "OpenNotificationSettings");
            },
            ["005-GroupsSettings"] = s =>
            {
                var entry = s.Add<GroupEntry>(s.Prefab("GroupEntry").name);
                s.Add<Text>("GroupEntry/Text");
                entry.removeIcon = s.Add<Image>("GroupEntry/RemoveIcon");
                s.Button("GroupEntry/RemoveIcon", entry, "Remove");
                var c = s.Controller<GroupsSettingsController>("GroupsSettings", "AddGroup", "Close");
                c.groupEntry = entry.gameObject;
                c.groupsContent = s.Obj("GroupsSettings/Groups");
                c.groupCode = s.Add<InputField>("GroupsSettings/GroupCode");
            },
            ["006-UserTagsSettings"] = s => UserTags(s, "UserTagsSettings", "Next"),
            ["007-ShareApp"] = s => s.Controller<SceneController>("ShareApp", "Close"),
            ["008"] = s =>
            {
                var c = s.Controller<ApplicationHowTo>("HowTo", "Done", "Back");
                c.helpScreen = s.Add<Text>("HowTo/HelpScreen").gameObject;
                c.helpScreen.GetComponent<Text>().text = "Hilfe";
                c.helpScreen.SetActive(false);
            },
            ["009-InitGroups"] = s =>
            {
                var c = s.Controller<InitGroupsController>("InitGroups", "AddCode", "OpenScanner", "Skip", "Next");
                c.groupCode = s.Add<InputField>("InitGroups/GroupCode");
                c.skip = s.Obj("InitGroups/Skip");
                c.next = s.Obj("InitGroups/Next");
                c.next.SetActive(false);
            },
            ["010-SkipInitGroups"] = s => s.Controller<SkipInitGroupsController>("SkipInitGroups", "Next", "Back"),
            ["011-InitUserTags"] = s => UserTags(s, "InitUserTags", "Next", "Back", "OpenUserTagScreen"),
            ["012-SkipInitUserTags"] = s => s.Controller<SkipInitUserTagsController>("SkipInitUserTags", "Next", "Back"),
            ["013-NotificatioNSettings"] = s => s.Controller<SceneController>("NotificationSettings", "Close"),
        };

        /// <summary>Builds the objects of each scene in the table as it loads (idempotent).</summary>
        public static void Install()
        {
            SceneManager.sceneLoaded -= Build;
            SceneManager.sceneLoaded += Build;
        }

        static void Build(Scene scene, LoadSceneMode mode)
        {
            if (!Table.TryGetValue(scene.name, out var build)) return;
            var s = new SceneBuilder();
            build(s);
            foreach (var root in s.roots) root.SetActive(true);
        }

        /// <summary>"002": the main screen. View controller 3 holds the views 0 search, 1 tags, 2 nearby,
        /// 3 current, 4 my themes, 5 the event view with the Emoji and the results.</summary>
        static void MainScreen(SceneBuilder s)
        {
            const string r = "ApplicationController/", v = r + "Views/ViewController3/", e = v + "EventView/";
            var item = ItemTemplate(s);
            var row = RowTemplate(s);
            var c = s.Add<ApplicationController>("ApplicationController");
            c.navigationBar = s.Obj(r + "NavigationBar");
            s.Add<Text>(r + "NavigationBar/Main/TextBtn/Text");
            s.Button(r + "NavigationBar/Main/TextBtn", c, "ShowCurrentTheme");
            foreach (MenuAction action in Enum.GetValues(typeof(MenuAction)))
                s.Button(r + "Menu/" + action, c, "MenuBtnPressed", ((int)action).ToString());
            c.helpPopup = s.Obj(r + "HelpPopup");
            s.Add<Text>(r + "HelpPopup/Text").text = "Hilfe";
            s.Button(r + "HelpPopup/HideHelpPopUp", c, "HideHelpPopUp");
            c.helpPopup.SetActive(false);

            var manager = c.viewControllerManager = s.Add<ViewControllerManager>(r + "Views");
            foreach (int id in new[] { 2, 3, 4 })
            {
                var controller = s.Add<SwipeViewController>(r + "Views/ViewController" + id);
                controller.id = id;
                manager.viewControllers.Add(controller);
            }
            foreach (string view in new[] { "SearchView", "TagView", "NearbyView", "CurrentView", "ThemesView", "EventView" })
                manager.GetViewController(3).views.Add(s.Obj(v + view));
            Themes<SearchController>(s, v + "SearchView", ThemesList.My, item);
            Themes<ClusterListController>(s, v + "NearbyView", ThemesList.Nearby, item);
            Themes<ClusterListController>(s, v + "CurrentView", ThemesList.Current, item);
            c.clusterListController = Themes<ClusterListController>(s, v + "ThemesView", ThemesList.My, item);

            var ev = s.Add<EventViewController>(r + "Views/ViewController3");
            ev.nameText = s.Add<Text>(e + "Name");
            ev.descriptionText = s.Add<Text>(e + "Description");
            s.Add<Image>(e + "EmojiArea");
            var emoji = ev.emoji = s.Add<Emoji>(e + "EmojiArea/Emoji");
            var turn = s.Add<RotateAroundX>(e + "EmojiArea/Emoji");
            turn.degree = 360;
            turn.duration = 1;
            s.Add<Image>(e + "EmojiArea/Emoji/RadialProgressBar");
            s.Add<RadialProgressBar>(e + "EmojiArea/Emoji/RadialProgressBar");
            s.Add<Image>(e + "EmojiArea/Emoji/RadialProgressBar/LoadingBar");
            var marker = s.Add<EmojiMarker>(e + "MarkerLine");
            for (int i = 0; i < marker.markers.Length; i++) marker.markers[i] = s.Obj(e + "MarkerLine/Marker" + i);
            emoji.markerLine = marker.gameObject;
            emoji.cancelButton = s.Button(e + "CancelLog", emoji, "CancelLog");
            emoji.cancelButton.SetActive(false);
            emoji.shareButton = s.Button(e + "Share", emoji, "Share");
            c.resultController = s.Add<ResultController>(e + "Results");
            c.resultController.content = s.Obj(e + "Results");
            c.resultController.rowTemplate = row;
            s.Add<DevelopmentComponent>("DevelopmentComponent");
        }

        static T Themes<T>(SceneBuilder s, string path, ThemesList list, ClusterItem item) where T : ClusterListController
        {
            var controller = s.Add<T>(path);
            controller.themesList = list;
            controller.itemTemplate = item;
            controller.content = s.Obj(path + "/Content");
            return controller;
        }

        static ClusterItem ItemTemplate(SceneBuilder s)
        {
            var item = s.Add<ClusterItem>(s.Prefab("ClusterItem").name);
            item.headerText = s.Add<Text>("ClusterItem/Header");
            item.votesText = s.Add<Text>("ClusterItem/Votes");
            item.imageObj = s.Add<Image>("ClusterItem/Image");
            s.Button("ClusterItem/Pressed", item, "Pressed");
            item.voteBtnText = s.Add<Text>("ClusterItem/Pressed/Text");
            item.numberOfNews = s.Add<Text>("ClusterItem/News");
            item.newsIcon = s.Add<Image>("ClusterItem/NewsIcon");
            return item;
        }

        static GameObject RowTemplate(SceneBuilder s)
        {
            var row = s.Prefab("ResultRow");
            s.Add<Text>("ResultRow/Head");
            s.Add<Text>("ResultRow/Data");
            for (int i = 0; i < 6; i++)
            {
                s.Add<ResultEmoji>("ResultRow/Mood" + i).marker = s.Add<Image>("ResultRow/Mood" + i + "/Marker");
                s.Add<Text>("ResultRow/Mood" + i + "/Text");
            }
            return row;
        }

        static Slider SliderAt(SceneBuilder s, string path)
        {
            var slider = s.Add<Slider>(path);
            s.Add<SliderExtension>(path);
            return slider;
        }

        /// <summary>"011-InitUserTags" and "006-UserTagsSettings": free tags in a TagArea, collections of tags
        /// (one per collection, from the template "Collection"), tag rows from the template "Tag".</summary>
        static void UserTags(SceneBuilder s, string root, params string[] methods)
        {
            var tag = s.Add<TagGameObj>(s.Prefab("Tag").name);
            tag.text = s.Add<Text>("Tag");
            tag.lyElement = s.Add<LayoutElement>("Tag");
            s.Add<Button>("Tag");
            var collection = s.Add<UserTagCollectionController>(s.Prefab("Collection").name);
            collection.title = s.Add<Text>("Collection/Title");
            collection.tagArea = TagsAt(s, "Collection/Tags", tag);

            var c = s.Controller<InitUserTagsController>(root, methods);
            var tags = c.userTagController = s.Add<UserTagsController>(root + "/UserTags");
            tags.tagArea = TagsAt(s, root + "/UserTags/Tags", tag);
            var collections = tags.userTagsCollectionController = s.Add<UserTagsCollectionsController>(root + "/UserTags/Collections");
            collections.collectionsArea = s.Obj(root + "/UserTags/Collections/Area");
            collections.collectionTemplate = collection.gameObject;
            s.Button(root + "/UserTags/OpenDataProtectionPopup", tags, "OpenDataProtectionPopup");
        }

        static TagArea TagsAt(SceneBuilder s, string path, TagGameObj tag)
        {
            var area = s.Add<TagArea>(path);
            area.tagTemplate = tag;
            area.inactiveArea = s.Obj(path + "/Inactive");
            area.activeArea = s.Obj(path + "/Active");
            return area;
        }
    }
}
