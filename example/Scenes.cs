/*
 * Builds, in code, the objects and inspector values of each scene. Every Build method wraps its
 * work between EngineLoop.BeginLoading and EndLoading. Common gives the client and the server the
 * game manager, levels, equipment, thrower and web APIs, and Network adds the network manager and
 * its registered prefabs. Fields the code does not set are filled by Fill: it reflects over
 * serialized fields that are still empty, and Make creates child objects, prefabs, sized arrays
 * and blank sprites, clips and textures for them. Explicit values set after a Fill call overwrite
 * what it made, while values set before Fill are kept.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using ElriNex;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Host
{
    /// <summary>Where the scene's web service is, as the inspector would hold it.</summary>
    public class Settings
    {
        /// <summary>
        /// Defaults for a local web service; --webservice and --appkey in Program.Main replace
        /// them.
        /// </summary>
        public string WebService = "http://127.0.0.1:8090/";
        public string AppKey = "my-app-key";
    }

    /// <summary>
    /// Builds what the game's scene files would hold: objects, components, prefabs and the
    /// inspector values the code reads. Art is blank. Component and GameObject fields the scene
    /// leaves to the art are filled by one generic helper with new child objects.
    /// </summary>
    public static class Scenes
    {
        /// <summary>
        /// Common makes one JavelinLevel per id; the level arrays in arraySizes are sized 2 to
        /// match.
        /// </summary>
        public static readonly string[] LevelIds = { "stadium", "beach" };

        /// <summary>Array fields get the sizes the code indexes.</summary>
        static readonly Dictionary<string, int> arraySizes = new Dictionary<string, int>
        {
            { "levelItems", 2 }, { "levelTopScores", 2 }, { "levelScores", 2 },
            { "languageSelectors", 3 }, { "podiumVisus", 3 }, { "podiumTexts", 3 }
        };

        /// <summary>
        /// Fill recurses only into components from these two assemblies; engine components get no
        /// filling.
        /// </summary>
        static readonly Assembly gameAssembly = typeof(GameManager).Assembly;
        static readonly Assembly libraryAssembly = typeof(WebApi).Assembly;

        public static void BuildClient(Settings settings)
        {
            EngineLoop.BeginLoading();
            GameObject game = Common(settings);
            game.AddComponent<EventSystem>();
            game.AddComponent<LanguageManager>();
            // One ThrowTarget child per TargetType value, in enum order.
            game.AddComponent<HighScoreManager>().throwTargets = Enum.GetValues(typeof(ThrowTarget.TargetType)).Cast<ThrowTarget.TargetType>().Select(type =>
            {
                var target = Child(game, "Target_" + type, Vector3.zero).AddComponent<ThrowTarget>();
                target.targetType = type;
                return target;
            }).ToArray();
            game.AddComponent<MusicManager>().backgroundMusic = game.AddComponent<AudioSource>();
            game.AddComponent<AdsManager>();
            PurchaseManager purchases = game.AddComponent<PurchaseManager>();
            purchases.coinPacks.Add(new PurchaseManager.CoinPack { productId = "coins_1000", coins = 1000 });
            purchases.coinPacks.Add(new PurchaseManager.CoinPack { productId = "coins_10000", coins = 10000 });
            game.AddComponent<AchievementsManager>();
            // Three achievement children, with targets of 100, 1000 and 5000.
            foreach (float target in new[] { 100f, 1000f, 5000f })
                Child(game, "SuperSkillAchievement" + target, Vector3.zero).AddComponent<SuperSkillAchievement>().superSkillTarget = target;
            game.AddComponent<JavelinRules>();
            game.AddComponent<WebScores>();
            // Given the same endpoint and key as the web APIs that Common configures.
            Configure(game.GetComponent<WebScores>(), settings);
            Fill(game.AddComponent<OnlineGameController>());
            Fill(game.AddComponent<Share>());
            game.AddComponent<TouchScreenGestureReader>();
            MenuManager menus = game.AddComponent<MenuManager>();
            // Fill must come first, because startMenuPrefab, its texts and the other menu prefabs
            // used below exist only once it has created them.
            Fill(menus);
            menus.whiteGradient = new TMPro.VertexGradient(Color.white);
            menus.greenGradient = new TMPro.VertexGradient(Color.green);
            menus.goldGradient = new TMPro.VertexGradient(Color.yellow);
            menus.whiteGoldGradient = new TMPro.VertexGradient(Color.white, Color.white, Color.yellow, Color.yellow);
            menus.silverGradient = new TMPro.VertexGradient(new Color(0.75f, 0.75f, 0.75f));
            menus.redGradient = new TMPro.VertexGradient(Color.red);
            menus.startMenuPrefab.welcomeText.text = "Welcome to the javelin stadium!";
            menus.startMenuPrefab.totalText.text = "Today's total";
            // The coins show in the start menus and in the menu that pays a buy-in.
            foreach (MenuController menu in new MenuController[] { menus.startMenuPrefab, menus.onlineStartMenuPrefab, menus.enterOnlineCompetitionMenuPrefab })
                Fill(Child(menu.gameObject, "Coins", Vector3.zero).AddComponent<PlayerCoinsCounterField>());
            // A gain is announced by the earnings text's animation and a clink (the start menu plays its own).
            menus.startMenuPrefab.earningsText.gameObject.AddComponent<Animator>();
            menus.onlineStartMenuPrefab.earningsText.gameObject.AddComponent<Animator>();
            menus.startMenuPrefab.gameObject.AddComponent<AudioSource>();
            LanguageMenuController languages = menus.languageMenuPrefab;
            (languages.langFrench, languages.langSpanish, languages.langRussian, languages.langPortuguese) = ("Français", "Español", "Русский", "Português");
            // With "F2", a factor of 1.5 shows as "1.50".
            menus.superSkillInfoMenuPrefab.calculationRowPrefab.factor.format = "F2";
            menus.playerInfoMenuPrefab.calculationRowPrefab.factor.format = "F2";
            HUDController hud = game.AddComponent<HUDController>();
            Fill(hud);
            hud.chatInputField.gameObject.SetActive(false);
            // The step buttons send only a pointer-down message; the throw button sends both down
            // and up.
            Trigger(hud.leftStepButton, "OnLeftStepButtonDown", null);
            Trigger(hud.rightStepButton, "OnRightStepButtonDown", null);
            Trigger(hud.throwButton, "OnThrowButtonDown", "OnThrowButtonReleased");
            Fill(Child(game, "ThrowHand", Vector3.zero).AddComponent<ThrowHandController>());
            var mirror = Child(menus.reportAbuseMenuPrefab.gameObject, "textInputMirror", Vector3.zero).AddComponent<SyncTMProText>();
            // sourceText is set before Fill, which skips non-null fields and so keeps it.
            mirror.sourceText = menus.reportAbuseMenuPrefab.textInput;
            Fill(mirror);
            // Replaces what Fill put in topsRowPrefab with a prefab named
            // "OnlineStandingsTopsRow".
            menus.onlineStandingsMenuPrefab.topsRowPrefab = Prefab<OnlineStandingsTopsRowController>("OnlineStandingsTopsRow");
            Network(game);
            EngineLoop.EndLoading();
        }

        /// <summary>The splash scene: its controller stops time and saves a screenshot on a click.</summary>
        public static void BuildSplash()
        {
            EngineLoop.BeginLoading();
            new GameObject("Splash").AddComponent<SplashScreenSceneController>();
            EngineLoop.EndLoading();
        }

        /// <summary>The effects test scene: the main camera carries both effects, off; the controller cycles them.</summary>
        public static void BuildEffects()
        {
            EngineLoop.BeginLoading();
            var camera = new GameObject("Main Camera").AddComponent<Camera>();
            camera.gameObject.AddComponent<FastBloom>().enabled = false;
            camera.gameObject.AddComponent<Vignetting>().enabled = false;
            new GameObject("Effects").AddComponent<TMProTestSceneController>();
            EngineLoop.EndLoading();
        }

        /// <summary>The account manager test: the client scene with the tester, which copies and destroys the account manager prefab.</summary>
        public static void BuildAccountTest(Settings settings)
        {
            // BuildClient does its own BeginLoading and EndLoading, so the tester is added after
            // the client scene has finished loading.
            BuildClient(settings);
            new GameObject("AccountManagementTester").AddComponent<AccountManagementTester>();
        }

        public static void BuildServer(Settings settings)
        {
            EngineLoop.BeginLoading();
            GameObject game = Common(settings);
            game.AddComponent<ServerConfSave>();
            var server = game.AddComponent<ServerController>();
            // These are separate objects from the Competition and Room prefabs that Network
            // creates and registers below.
            server.competitionPrefab = Networked(Prefab<NetworkCompetitionState>("Competition"));
            server.roomPrefab = Networked(Prefab<NetworkRoom>("Room"));
            Network(game);
            EngineLoop.EndLoading();
        }

        /// <summary>The parts both scenes have: the game manager with the game data, the account manager and the web APIs.</summary>
        static GameObject Common(Settings settings)
        {
            var game = new GameObject("Game");
            game.AddComponent<AudioSource>();
            GameManager gm = game.AddComponent<GameManager>();
            // A named clip with no audio data.
            gm.equipSound = new AudioClip { name = "equip" };
            // The levels are parented under the game object.
            foreach (string id in LevelIds) gm.levels.Add(Level(id, game.transform));
            gm.defaultJavelin = Equipment("javelin_basic", EquipmentType.Javelin, 0);
            // Costs are in coins, and each setup action sets the item's bonuses after the shared
            // fields.
            gm.shopEquipment.Add(Equipment("javelin_carbon", EquipmentType.Javelin, 400, e => e.throwForceAdd = 0.05f));
            gm.shopEquipment.Add(Equipment("shoes_spikes", EquipmentType.Shoes, 300, e => { e.runForceAdd = 0.05f; e.shoeColor = Color.red; }));
            gm.shopEquipment.Add(Equipment("energy_drink", EquipmentType.Consumable, 50, e => { e.lastsDays = 1; e.immediateSuperSkillAdd = 10f; e.maxConcurrentActive = 3; }));
            gm.incentiveEquipment.Add(Equipment("golden_javelin", EquipmentType.Javelin, 2000, e => { e.throwForceAdd = 0.1f; e.superSkillGrowthIncrease = 0.1f; e.offerAudioIsMusic = true; }));
            gm.throwers.Add(ThrowerPrefab("thrower_rookie"));
            game.AddComponent<OurAccountManager>();
            // The account manager lives both on the game object and as a separate filled prefab.
            gm.accountManagerPrefab = Prefab<OurAccountManager>("AccountManager");
            Configure(game.AddComponent<WebAccounts>(), settings);
            Configure(game.AddComponent<WebObjects>(), settings);
            return game;
        }

        static void Configure(WebApi api, Settings settings)
        {
            // Every WebApi configured here shares the endpoint and app key; the app id, version
            // and OS text are fixed.
            api.serverEndPoint = settings.WebService;
            api.appKey = settings.AppKey;
            api.appId = "javelin";
            api.appVersion = "3.0.0";
            api.osInfo = "host";
        }

        static void Network(GameObject game)
        {
            var nm = game.AddComponent<JavelinNetworkManager>();
            // Each registered prefab gets a NetworkIdentity first, through Networked.
            nm.playerPrefab = Networked(Prefab<JavelinNetworkPlayer>("Player")).gameObject;
            nm.spawnPrefabs.Add(Networked(Prefab<NetworkCompetitionState>("Competition")).gameObject);
            nm.spawnPrefabs.Add(Networked(Prefab<NetworkRoom>("Room")).gameObject);
        }

        /// <summary>The event trigger of a HUD button: pressing and releasing it send the thrower its messages.</summary>
        static void Trigger(UnityEngine.UI.Button button, string down, string up)
        {
            var trigger = button.gameObject.AddComponent<EventTrigger>();
            foreach (var (type, message) in new[] { (EventTriggerType.PointerDown, down), (EventTriggerType.PointerUp, up) })
            {
                // A null message leaves out that event, as with the step buttons' release.
                if (message == null) continue;
                var entry = new EventTrigger.Entry { eventID = type };
                // Dir.thrower is read when the event fires, not at build time; when it is null the
                // event does nothing.
                entry.callback.AddListener(_ => { if (Dir.thrower != null) Dir.thrower.SendMessage(message); });
                trigger.triggers.Add(entry);
            }
        }

        static T Networked<T>(T behaviour) where T : Component
        {
            behaviour.gameObject.AddComponent<UnityEngine.Networking.NetworkIdentity>();
            return behaviour;
        }

        static JavelinLevel Level(string id, Transform parent)
        {
            var go = new GameObject(id);
            go.transform.SetParent(parent);
            var level = go.AddComponent<JavelinLevel>();
            level.levelId = id;
            // The run starts at (0, 1, 0) and the throw line is 30 units further along x.
            level.RunStartLine = Child(go, "RunStartLine", new Vector3(0, 1, 0));
            level.ThrowStartLine = Child(go, "ThrowStartLine", new Vector3(30, 0, 0));
            GameObject ground = Child(go, "Ground", new Vector3(0, -0.5f, 0));
            ground.layer = LayerMask.NameToLayer("Ground");
            // A box 2000 wide and 1 high, centred at y = -0.5, so its top lies at y = 0.
            ground.AddComponent<BoxCollider2D>().size = new Vector2(2000, 1);
            // Only the stadium gets a grand stand.
            if (id != "stadium") return level;
            var stand = Child(go, "GrandStand", new Vector3(15, 3, 0)).AddComponent<GrandStandController>();
            stand.gameObject.AddComponent<AudioSource>();
            (stand.minSpectators, stand.maxSpectators) = (100, 1000);
            stand.spectatorPrefabs = new[] { Prefab<Animator>("Spectator").gameObject };
            Fill(stand);
            // Cleared after Fill, because Fill would otherwise have given the field an object.
            stand.activeBgAudio = null;
            return level;
        }

        static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform);
            go.transform.localPosition = localPosition;
            return go;
        }

        static JavelinEquipment Equipment(string id, EquipmentType type, int cost, Action<JavelinEquipment> setup = null)
        {
            var eq = Prefab<JavelinEquipment>(id);
            eq.equipmentId = id;
            eq.equipmentType = type;
            eq.costCoins = cost;
            // Non-javelin items drop the javelin prefab that Fill made. Javelins keep it and move
            // its filled tip 1.2 along x.
            if (type != EquipmentType.Javelin) eq.javelinPrefab = null;
            else eq.javelinPrefab.tip.localPosition = new Vector3(1.2f, 0, 0);
            // Runs last, so a setup action can override the values above.
            setup?.Invoke(eq);
            return eq;
        }

        static Thrower ThrowerPrefab(string id)
        {
            var thrower = Prefab<Thrower>(id);
            thrower.throwerId = id;
            thrower.gameObject.AddComponent<Rigidbody2D>();
            thrower.gameObject.AddComponent<AudioSource>();
            thrower.gameObject.AddComponent<BoxCollider2D>().size = new Vector2(0.5f, 2f);
            Child(thrower.gameObject, "groundCheck", new Vector3(0, -1.05f, 0));
            // Sets the run animator's speed to 0.
            thrower.runAnimator.speed = 0;
            thrower.shoesRunAnimator.gameObject.AddComponent<SpriteRenderer>();
            thrower.aimShoesVisualization.AddComponent<SpriteRenderer>();
            thrower.throwShoesVisualization.AddComponent<SpriteRenderer>();
            GameObject particles = Child(thrower.gameObject, "SuperSkillParticles", new Vector3(0, 2, 0));
            // The particle system is started at build time.
            particles.AddComponent<ParticleSystem>().Play();
            particles.AddComponent<SuperSkillParticleController>();
            return thrower;
        }

        /// <summary>A prefab: an asset outside the scene (it does not run) holding a filled T.</summary>
        public static T Prefab<T>(string name) where T : Component => (T)Prefab(typeof(T), name);

        static Component Prefab(Type type, string name)
        {
            var go = new GameObject(name);
            // The object is marked before the component is added, so the component is created on
            // an object that is already a prefab.
            EngineLoop.MakePrefab(go);
            Component c = go.AddComponent(type);
            Fill(c);
            return c;
        }

        /// <summary>Fills the empty component and GameObject fields of c (and of the project's own components it gets).</summary>
        public static void Fill(Component c) => Fill(c, 0);

        static void Fill(Component c, int depth)
        {
            // The depth cap ends nesting; fields deeper than depth 6 stay empty.
            if (depth > 6) return;
            // DeclaredOnly returns each type's own fields, so the walk up the base types also
            // fills inherited fields, stopping at MonoBehaviour or Component.
            for (Type t = c.GetType(); t != null && t != typeof(MonoBehaviour) && t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Only public or [SerializeField] fields that are not readonly and not
                    // [HideInInspector] are filled.
                    if (!(f.IsPublic || f.IsDefined(typeof(SerializeField), false)) || f.IsInitOnly || f.IsDefined(typeof(HideInInspector), false)) continue;
                    if (f.Name.StartsWith("srv") || f.Name.StartsWith("cli")) continue; // the network state's run-time fields
                    object value = f.GetValue(c);
                    // Only null fields and empty arrays are filled; values set by initializers or
                    // earlier code are kept.
                    if (value != null && !(value is Array a && a.Length == 0)) continue;
                    object filled = Make(f.FieldType, f.Name, c, depth);
                    // When Make returns null for an unsupported type, the field is left as it was.
                    if (filled != null) f.SetValue(c, filled);
                }
            }
        }

        static object Make(Type type, string name, Component owner, int depth)
        {
            if (type.IsArray)
            {
                Type element = type.GetElementType();
                // Sized by field name, with 1 as the default. For example, podiumTexts gets 3
                // elements, made under the names podiumTexts0 to podiumTexts2.
                int size = arraySizes.TryGetValue(name, out int n) ? n : 1;
                var array = Array.CreateInstance(element, size);
                for (int i = 0; i < size; i++) array.SetValue(Make(element, name + i, owner, depth), i);
                return array;
            }
            if (type == typeof(GameObject))
                return name.EndsWith("Prefab") || name.EndsWith("Prefabs") ? Prefab(typeof(Transform), name).gameObject : Child(owner.gameObject, name, Vector3.zero);
            if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters)
            {
                // Component prefab fields get a prefab only while depth is below 4, and stay null
                // deeper down.
                if (name.EndsWith("Prefab")) return depth < 4 ? Prefab(type, name) : null;
                GameObject child = Child(owner.gameObject, name, Vector3.zero);
                // A Transform cannot be added as a component, so the child's own transform is
                // used.
                Component component = type == typeof(Transform) ? child.transform : child.AddComponent(type);
                if (type.Assembly == gameAssembly || type.Assembly == libraryAssembly) Fill(component, depth + 1);
                return component;
            }
            // A blank 4 × 4 texture wrapped as a sprite.
            if (type == typeof(Sprite)) return Sprite.Create(new Texture2D(4, 4) { name = name }, new Rect(0, 0, 4, 4), Vector2.zero);
            if (type == typeof(AudioClip)) return new AudioClip { name = name };
            if (type == typeof(Texture2D)) return new Texture2D(4, 4) { name = name };
            // Any other type, such as a string, number or list, is left unfilled.
            return null;
        }
    }
}
