// The host's part, played for the example and the tests: it builds the game's scene as the Unity
// scene holds it (objects, components, serialized references and scene values), runs the player
// loop of the Unity stand-in and delivers input (button taps, map taps, drags on the field, keys).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using net.priririx.words;
using net.priririx.words.WWWRequest;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Example
{
    /// <summary>
    /// Holds one built scene: Build creates its objects and fills their serialized references by
    /// reflection, BindButtons gives each public screen handler a Button, and the public methods
    /// drive and read it. Start is the way to get a built scene, since a GameScene made with new
    /// has no Root until the private Build runs.
    /// </summary>
    public class GameScene
    {
        /// <summary>
        /// Instance fields of any visibility declared on the type itself; because DeclaredOnly
        /// skips inherited members, SerializedFields and FindField step through the base types one
        /// level at a time.
        /// </summary>
        private const BindingFlags DeclaredFields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// Sizes of the serialized arrays that the scene fills with new objects.
        /// </summary>
        private static readonly Dictionary<string, int> ArrayCounts = new Dictionary<string, int>
        {
            { "UIActiveGame.topAlphabetList", 12 }, { "UIActiveGame.starsImage", 3 }, { "UICardWord.scoreImages", 3 },
            { "UIMapElement.starImages", 3 }, { "UIFinishGame.starImages", 3 }, { "UISmallRating.uiBotRateValues", 3 }, { "AudioManager.soundEffects", 12 },
        };

        /// <summary>
        /// Objects that the scene holds switched off until the game shows them.
        /// </summary>
        private static readonly string[] InactiveAtStart =
        {
            "UIController.gameField", "UIController.map", "UIController.uiMap", "UIController.activeGame", "UIController.loadingPanel",
            "UIController.vkPanel", "UIController.fbPanel", "UIController.vkFriends", "UIController.gdpr",
            "UIDeveloperCanvas.developerPanel", "UIPause.animEnergyPanel", "UICardWord.animEnergyPanel",
            "UIMainMenu.uiParticleSystem", "UISuperOffer.superOfferPanel", "UIActiveGame.bgLineUpFillImage",
            "UIVkFriends.NotGameLoadingPanel", "UIVkFriends.InGameLoadingPanel", "UIVkFriends.popupWindow",
        };

        /// <summary>
        /// One component per type, the last registered wins: Add&lt;T&gt; and MakeValue write here,
        /// and Get&lt;T&gt; and MakeValue read it. A serialized reference of a type found here gets
        /// this object instead of a new child, so every screen that refers to, say, UIController
        /// shares the one on the canvas.
        /// </summary>
        private readonly Dictionary<Type, Component> shared = new Dictionary<Type, Component>();
        /// <summary>
        /// Every component from Add and every shared one made by MakeValue, in creation order;
        /// Build fills them, SetInactive and Argument take the first one whose type name matches,
        /// and Show and TapMap scan it for shown screens and popups.
        /// </summary>
        private readonly List<Component> created = new List<Component>();
        /// <summary>
        /// One entry per bound handler, named TypeName.MethodName; Tap scans it in order and
        /// presses the first entry whose button is active in the hierarchy, so when two components
        /// of one type are bound, the earlier shown one takes the tap.
        /// </summary>
        private readonly List<(string Name, Button Button, MethodInfo Method)> buttons = new List<(string, Button, MethodInfo)>();
        /// <summary>
        /// Written by Tap just before Press and read by the listener closures made in Bind, so a
        /// handler with one parameter receives the value converted for that tap; buttons pressed
        /// through a row's field do not change it.
        /// </summary>
        private object buttonArgument;
        /// <summary>
        /// Inactive holder for prefab-like objects: nothing beneath it is active in the hierarchy,
        /// and BindButtons skips components under it.
        /// </summary>
        private GameObject templates;

        /// <summary>
        /// Top object of the scene; Build keeps it inactive while references are set and Start
        /// switches it on once everything is in place.
        /// </summary>
        public GameObject Root { get; private set; }
        public ResourceManager Resources { get; private set; }
        public GameField Field { get; private set; }
        public UIController UI { get; private set; }

        /// <summary>
        /// Exact-type lookup in shared: a component registered under a subclass is not found by its
        /// base type, and a type never registered throws KeyNotFoundException.
        /// </summary>
        public T Get<T>() where T : Component
        {
            return (T)shared[typeof(T)];
        }

        /// <summary>
        /// Builds the scene with the player's saved data at prefsPath and starts it.
        /// </summary>
        public static GameScene Start(string prefsPath, string serverUrl = null, int seed = 1)
        {
            // Global state is prepared before any object exists: the engine is reset,
            // UnityEngine.Random starts from the given seed (1 by default), and the prefs file,
            // screen size and store prices are set before Build.
            Engine.Reset();
            UnityEngine.Random.InitState(seed);
            PlayerPrefs.FilePath = prefsPath;
            // A portrait screen of 1080 by 1920 pixels; with the orthographic camera below it
            // fixes how TapMap and Drag turn world points into screen points.
            Screen.width = 1080;
            Screen.height = 1920;
            // Prices are keyed by the same ids as the five products given to InAppManager in
            // Build, three coin packs and the two offers.
            StandInStore.Prices["coins_500"] = "0.99 $";
            StandInStore.Prices["coins_1500"] = "2.99 $";
            StandInStore.Prices["coins_5000"] = "7.99 $";
            StandInStore.Prices[InAppManager.BONUS_MONEY_OFFER] = "1.99 $";
            StandInStore.Prices[InAppManager.FIRST_DAY_OFFER] = "0.99 $";
            GameScene scene = new GameScene();
            // Build leaves Root inactive; switching it on afterwards wakes the whole scene at once
            // with every reference already set, and the player loop then runs for one second
            // before the caller gets the scene.
            scene.Build(serverUrl);
            scene.Root.SetActive(true);
            Engine.Run(1f);
            return scene;
        }

        /// <summary>
        /// Order matters: managers, particles and the field are added first, so they are in shared
        /// when the canvas's components are filled, and a screen field of a manager type then gets
        /// that manager rather than a new child. Screen parts, hidden objects and buttons come
        /// after filling, because each of them reads fields that Fill sets.
        /// </summary>
        private void Build(string serverUrl)
        {
            Root = new GameObject("Scene");
            // Unity does not wake components on an inactive object, so nothing starts while
            // references are still empty.
            Root.SetActive(false);
            templates = Child(Root, "Templates");
            templates.SetActive(false);

            GameObject cameraObject = Child(Root, "Main Camera");
            // The MainCamera tag is what Camera.main finds, and TapMap and Drag use it to convert
            // world points.
            cameraObject.tag = "MainCamera";
            cameraObject.transform.position = new Vector3(0f, 0f, -10f);
            Camera camera = cameraObject.AddComponent<Camera>();
            // Orthographic size 5 shows 10 world units over 1920 pixels, 192 pixels per unit; with
            // the camera at x 0 and y 0, world (0, 0) lands at screen (540, 960) and world (0, 1)
            // at (540, 1152).
            camera.orthographic = true;
            camera.orthographicSize = 5f;

            GameObject managers = Child(Root, "Managers");
            // Kept as a property because Show, TapMap and TileChar read the process, tutorial step
            // and level data from it.
            Resources = Add<ResourceManager>(managers);
            Add<net.priririx.Lang.LanguageManager>(managers);
            Add<LevelManager>(managers);
            Add<Energy>(managers);
            Add<AudioManager>(managers).gameObject.AddComponent<AudioSource>();
            // The two boosters are made with AddComponent, not Add: both are of type Booster and
            // Add would leave only the second in shared. They are in neither shared nor created,
            // so the fill pass skips them and ResourceManager reaches them only through
            // bFreezeTime and bCastTopLetter.
            Booster freeze = Child(managers, "BoosterFreezeTime").AddComponent<Booster>();
            Set(freeze, "saveKey", "BOOSTER_FREEZE_TIME");
            Set(freeze, "countWordsToOpen", 6);
            Booster castTop = Child(managers, "BoosterCastTopLetter").AddComponent<Booster>();
            Set(castTop, "saveKey", "BOOSTER_CAST_TOP_LETTER");
            Set(castTop, "countWordsToOpen", 10);
            Set(Resources, "bFreezeTime", freeze);
            Set(Resources, "bCastTopLetter", castTop);
            Add<BonusMoneyOffer>(managers);
            // Gift gets four entries with ids 0 to 3: money amounts of 50 and 100, and one of each
            // booster.
            Set(Add<Gift>(managers), "giftElements", new[]
            {
                new GiftElement { id = 0, type = GiftType.Money, v = 50, text = "GiftMoney" },
                new GiftElement { id = 1, type = GiftType.Money, v = 100, text = "GiftMoney" },
                new GiftElement { id = 2, type = GiftType.FreezeTimeBooster, v = 1, text = "GiftFreeze" },
                new GiftElement { id = 3, type = GiftType.CastTopLetterBooster, v = 1, text = "GiftTopLetter" },
            });
            Add<FirstDaySpecialOffer>(managers);
            // Three consumable coin packs whose ids match the prices set in Start, and the two
            // offers as non-consumables with no coin amount.
            Set(Add<InAppManager>(managers), "products", new[]
            {
                new InAppManager.InAppProduct { id = "coins_500", type = ProductType.Consumable, coins = 500 },
                new InAppManager.InAppProduct { id = "coins_1500", type = ProductType.Consumable, coins = 1500 },
                new InAppManager.InAppProduct { id = "coins_5000", type = ProductType.Consumable, coins = 5000 },
                new InAppManager.InAppProduct { id = InAppManager.BONUS_MONEY_OFFER, type = ProductType.NonConsumable },
                new InAppManager.InAppProduct { id = InAppManager.FIRST_DAY_OFFER, type = ProductType.NonConsumable },
            });
            Add<net.priririx.ads.AdsManager>(managers);
            Add<GameServicesIntegration>(managers);
            IDFACollector collector = Add<IDFACollector>(managers);
            GameObject social = Child(managers, "Social");
            Add<SocialNetworkManager>(social);
            Add<VkController>(social);
            Add<net.priririx.socialnetwork.FB.FbController>(social);
            Requester requester = Add<Requester>(social);
            // Without a server URL both fields keep the values they already hold; with one, each
            // path is appended to it as is, so the base needs a trailing slash to give base +
            // "games/abcat/".
            if (serverUrl != null)
            {
                Set(requester, "requestPath", serverUrl + "games/abcat/");
                Set(collector, "trackUrl", serverUrl + "analytics/data.php?action=track");
            }
            Add<iCloudBehaviour>(managers);
            Add<EditorHelper>(managers);

            BuildParticles();
            BuildField();

            GameObject canvas = Child(Root, "Canvas");
            canvas.AddComponent<Canvas>();
            UI = Add<UIController>(canvas);
            // Filling over a snapshot: Fill makes new shared components and adds them to created
            // while this loop runs, and MakeValue fills each of those itself.
            foreach (Component component in created.ToArray())
            {
                Fill(component, component.gameObject);
            }
            // Runs after the fill pass because it reads filled fields such as lineUp, uiMap and
            // the map's scroll content.
            PlaceScreenParts();
            // Hidden after PlaceScreenParts, so the children just placed under these objects are
            // hidden with them; a path whose owner or value is missing is passed over.
            foreach (string path in InactiveAtStart)
            {
                SetInactive(path);
            }
            // Every popup made so far starts hidden; TapMap treats any shown popup as covering the
            // map.
            foreach (Component component in created.Where(c => c is UIPopup))
            {
                component.gameObject.SetActive(false);
            }
            // Each CanvasGroup field declared on UITutorial holds one tutorial overlay, and all of
            // them start hidden; Show lists the ones later shown.
            foreach (FieldInfo field in typeof(UITutorial).GetFields(DeclaredFields).Where(f => f.FieldType == typeof(CanvasGroup)))
            {
                ((Component)field.GetValue(Get<UITutorial>())).gameObject.SetActive(false);
            }
            // Last, so every object exists, including inactive ones and the templates that are
            // skipped.
            BindButtons();
        }

        #region Scene parts
        /// <summary>
        /// Pools of 12 boom and 12 moved particle objects and 20 match effects, all inactive
        /// children of one Particles object.
        /// </summary>
        private void BuildParticles()
        {
            GameParticles particles = Add<GameParticles>(Child(Root, "Particles"));
            Set(particles, "boomParticles", Pool(particles.gameObject, "Boom", 12));
            Set(particles, "movedParticles", Pool(particles.gameObject, "Moved", 12));
            MatchEffectController[] effects = new MatchEffectController[20];
            for (int i = 0; i < effects.Length; i++)
            {
                GameObject effect = Child(particles.gameObject, "MatchEffect_" + i);
                effects[i] = effect.AddComponent<MatchEffectController>();
                Animator animator = effect.AddComponent<Animator>();
                foreach (string state in new[] { "ScoreEffect", "ChestOpen", "StoneDestroy", "FreezeTime", "CastTop" })
                {
                    // Each of the five states is registered with the method name "OnCompleted"
                    // plus the state, for example OnCompletedChestOpen.
                    animator.AddState(state, 1f, "OnCompleted" + state);
                }
                // The cached references are set before Fill, so Fill sees them as set and creates
                // only what is still empty.
                Set(effects[i], "_animator", animator);
                Set(effects[i], "_transform", effect.transform);
                Set(effects[i], "_gameObject", effect);
                Fill(effects[i], effect);
                // Hidden after Fill, so the children Fill created under the effect are hidden with
                // it.
                effect.SetActive(false);
            }
            Set(particles, "matchEffects", effects);
        }

        /// <summary>
        /// Makes count inactive children named name_0 up to name_(count-1), each with a
        /// ParticleSystem; Pool(parent, "Boom", 12) gives Boom_0 to Boom_11.
        /// </summary>
        private GameObject[] Pool(GameObject parent, string name, int count)
        {
            GameObject[] pool = new GameObject[count];
            for (int i = 0; i < count; i++)
            {
                pool[i] = Child(parent, name + "_" + i);
                pool[i].AddComponent<ParticleSystem>();
                pool[i].SetActive(false);
            }
            return pool;
        }

        /// <summary>
        /// The field of 7 x 10 cells of 0.78, its tile templates and the top border trigger.
        /// </summary>
        private void BuildField()
        {
            // Field is kept as a property because Drag and ShowField use it directly.
            Field = Add<GameField>(Child(Root, "GameField"));
            GameObject renderObject = Child(templates, "RenderLetter");
            RenderLetterElement render = renderObject.AddComponent<RenderLetterElement>();
            Set(render, "_spriteRenderer", renderObject.AddComponent<SpriteRenderer>());
            GameObject colliderObject = Child(renderObject, "Collider");
            // Tile colliders sit on layer 9, the only layer in dragLayerMask set below (1 << 9 =
            // 512).
            colliderObject.layer = 9;
            BoxCollider2D box = colliderObject.AddComponent<BoxCollider2D>();
            box.size = new Vector2(0.7f, 0.7f);
            // The box covers 0.7 of a 0.78 cell; the circle of radius 0.3 is created switched off.
            CircleCollider2D circle = colliderObject.AddComponent<CircleCollider2D>();
            circle.radius = 0.3f;
            circle.enabled = false;
            // ColliderLetter points back to the render element, which in turn holds the collider
            // object and both colliders.
            Set(colliderObject.AddComponent<ColliderLetter>(), "letter", render);
            Set(render, "_colliderGameObject", colliderObject);
            Set(render, "_boxCollider", box);
            Set(render, "_circleCollider", circle);
            // Filled after the manual sets, so the sprite renderer and colliders are kept and only
            // empty references are created.
            Fill(render, renderObject);

            GameObject motionObject = Child(templates, "MotionLetter");
            motionObject.tag = GameField.TAG_STATIC_LETTER;
            MotionLetterElement motion = motionObject.AddComponent<MotionLetterElement>();
            motionObject.AddComponent<Rigidbody2D>().isKinematic = true;
            // The motion template is never passed to Fill, so its list is created here.
            motion.renderLetters = new List<RenderLetterElement>();

            // Cell centres are startPos + index * offset: columns run from -2.34 through 0.00
            // (index 3) to 2.34 (index 6), rows from -4.20 to 2.82 (index 9).
            FieldValue value = new FieldValue
            {
                startPosX = -2.34f, startPosY = -4.2f, sizeX = 7, sizeY = 10, offset = 0.78f,
                renderLetterTemplate = render, motionLetterTemplate = motion,
            };
            Set(Field, "fieldValue", value);
            CustomLetterData custom = new CustomLetterData
            {
                matchChestKeyColor = Color.white,
                matchKeyChestBonus = new[]
                {
                    new SpecialMatchBonus { type = SpecialMatchType.None },
                    new SpecialMatchBonus { type = SpecialMatchType.TotalMoney_1 },
                    new SpecialMatchBonus { type = SpecialMatchType.TotalMoney_2 },
                },
            };
            // FillStruct fills the struct inside its box, and that box is what Set writes to the
            // field.
            Set(Field, "customLetterData", FillStruct(custom, Field.gameObject));
            LayerMask mask = new LayerMask();
            mask.value = 1 << 9;
            Set(Field, "dragLayerMask", mask);
            // The project's layer matrix: a dragged weight's layer (10 and up) passes its equal tiles.
            for (int layer = 10; layer < 32; layer++)
            {
                // Only pairs on the same layer are ignored; layers 10 to 31 still collide with
                // every other layer.
                Physics2D.IgnoreLayerCollision(layer, layer);
            }

            GameObject border = Child(Field.gameObject, "BorderTop");
            border.tag = GameField.TAG_GAME_BORDER_TOP;
            // -4.2 + 10 * 0.78 = 3.6, one offset above the top row's centre at 2.82.
            border.transform.position = new Vector3(0f, value.startPosY + value.sizeY * value.offset, 0f);
            BoxCollider2D borderCollider = border.AddComponent<BoxCollider2D>();
            borderCollider.isTrigger = true;
            borderCollider.size = new Vector2(7f, 0.4f);
        }

        /// <summary>
        /// Parts of the screens that no serialized field creates: the booster panel, the line-up
        /// slider's fill, the rating, the money labels, the language button, the developer panel,
        /// the map's markers, the shop's price labels, the booster shop's rows, the friend tabs'
        /// scroll content and the gift's panels.
        /// </summary>
        private void PlaceScreenParts()
        {
            GameObject activeGame = Get<UIActiveGame>().gameObject;
            // Set returns its target, so the panel is created, given its Game type and filled in
            // one expression; Fill puts its new parts under activeGame rather than under the
            // panel.
            UIBoosterPanel boosters = Fill(Set(Add<UIBoosterPanel>(Child(activeGame, "BoosterPanel")), "panelType", UIBoosterPanel.PanelType.Game), activeGame);
            // Each count text is moved under the object it shows with, so hiding that object hides
            // the count too.
            Under(boosters, "frCount", "frActive");
            Under(boosters, "topCastCount", "topCastActive");
            Fill(Add<UITotalMoney>(Child(activeGame, "TotalMoney")), activeGame);
            ((Slider)Field_(Get<UIActiveGame>(), "lineUp")).fillRect = ((Image)Field_(Get<UIActiveGame>(), "mainLineUpFillImage")).rectTransform;

            // The rating is given ten bots named Bot_1 to Bot_10 before Fill, which keeps a
            // non-empty array and only fills its items.
            UISmallRating rating = Add<UISmallRating>(Child(Get<UIFinishGame>().gameObject, "Rating"));
            AIRate[] bots = new AIRate[10];
            for (int i = 0; i < bots.Length; i++)
            {
                bots[i] = new AIRate { name = "Bot_" + (i + 1), avatar = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero) };
            }
            Set(rating, "bots", bots);
            Fill(rating, rating.gameObject);

            GameObject mainMenu = Get<UIMainMenu>().gameObject;
            Fill(Add<UISmallLangChange>(Child(mainMenu, "LangChange")), mainMenu);
            // The tester's panel sits over every screen, so its tools reach a game in play.
            GameObject developer = Child(UI.gameObject, "DeveloperCanvas");
            Fill(Add<UIDeveloperCanvas>(developer), developer);
            // uiMap is the GameObject that Fill created for UIController; these parts are added
            // under it.
            GameObject uiMap = (GameObject)Field_(UI, "uiMap");
            Fill(Add<UITotalMoney>(Child(uiMap, "TotalMoney")), uiMap);
            Fill(Add<UISmallLangChange>(Child(uiMap, "LangChange")), uiMap);
            Fill(Add<UISuperOffer>(Child(uiMap, "SuperOffer")), uiMap);

            UIMap map = Get<UIMap>();
            // Four parents at y 0, 3700, 7400 and 11100, each with 37 markers 100 apart, give 148
            // markers indexed p * 37 + m; marker 79 is m 5 of parent 2, at 7400 + 500.
            RectTransform[] parents = new RectTransform[4];
            RectTransform[] markers = new RectTransform[148];
            for (int p = 0; p < parents.Length; p++)
            {
                parents[p] = Child(((RectTransform)Field_(map, "map")).gameObject, "Markers_" + p).GetComponent<RectTransform>();
                parents[p].anchoredPosition = new Vector2(0f, p * 3700f);
                for (int m = 0; m < 37; m++)
                {
                    markers[p * 37 + m] = Child(parents[p].gameObject, "Marker_" + m).GetComponent<RectTransform>();
                    markers[p * 37 + m].anchoredPosition = new Vector2(0f, m * 100f);
                }
            }
            Set(map, "parentMarkers", parents);
            Set(map, "mapElementMarkers", markers);
            // The map's scroll content: the 14335 units that UIMap scrolls over.
            map.Scroll.content = (RectTransform)Field_(map, "map");
            map.Scroll.content.sizeDelta = new Vector2(0f, 14335f);
            // The field name contains "template", so MakeValue placed this element under the
            // inactive holder; its level texts are moved under their state objects.
            UIMapElement element = (UIMapElement)Field_(map, "templateMapElement");
            Under(element, "closedNumLevelText", "closedState");
            Under(element, "currNumLevelText", "currentState");
            // The hand animation sits on the tutorial's active-game hand overlay and gets an Image
            // to work on.
            HandTweenAnimation hand = ((CanvasGroup)Field_(Get<UITutorial>(), "tActiveGameHand")).gameObject.AddComponent<HandTweenAnimation>();
            hand.gameObject.AddComponent<Image>();
            Set(hand, "animType", HandTweenAnimation.AnimType.ActiveGameTutorial_1);
            UITutorialLocalizationLetter tutorialLetter = Child(Get<UITutorial>().gameObject, "TutorialLetter").AddComponent<UITutorialLocalizationLetter>();
            tutorialLetter.gameObject.AddComponent<Image>();
            Fill(tutorialLetter, tutorialLetter.gameObject);
            Fill(Add<UIParallax>(Child(map.gameObject, "Parallax")), map.gameObject);

            // Price labels for the three coin packs only. They are added after the fill pass, so
            // only productId is set, and shared ends up holding the last one, coins_5000.
            foreach (string productId in new[] { "coins_500", "coins_1500", "coins_5000" })
            {
                GameObject label = Child(Get<UIShopMoney>().gameObject, "Price_" + productId);
                label.AddComponent<Text>();
                Set(Add<UIIAPPriceValue>(label), "productId", productId);
            }
            // Each friend tab's rows go under its first child, the scroll content; a tab button
            // is an image with its label as first child.
            foreach (string tab in new[] { "NotGame", "InGame" })
            {
                // Makes the scroll content that each tab's rows go under.
                Child((GameObject)Field_(Get<UIVkFriends>(), tab + "FriendsPanel"), "Content");
                Button button = (Button)Field_(Get<UIVkFriends>(), tab + "FriendsButton");
                button.gameObject.AddComponent<Image>();
                Child(button.gameObject, "Label").AddComponent<Text>();
            }
            UIGiftPopup gift = Get<UIGiftPopup>();
            Under(gift, "amountText", "rewardPanel");
            Under(gift, "rewardText", "rewardPanel");
            Under(gift, "timeText", "timerPanel");
            // The card's score and energy parts show and hide with their panels; the screenshot's
            // markers sit at the card's corners.
            UICardWord card = Get<UICardWord>();
            Under(card, "scoreText", "scorePanel");
            Under(card, "scoreImages", "scorePanel");
            Under(card, "animEnergyText", "animEnergyPanel");
            ((RectTransform)Field_(card, "screenshotBottomLeft")).anchoredPosition = new Vector2(-2f, -3f);
            ((RectTransform)Field_(card, "screenshotTopRight")).anchoredPosition = new Vector2(2f, 3f);
            // One inactive icon under the templates serves as the small and big prefab of both
            // shop rows.
            GameObject boosterIcon = Child(templates, "BoosterIcon");
            Set(Get<UIShopBoosters>(), "boosterShopElements", new[]
            {
                new BoosterShopElement { id = 0, title = "FreezeTitle", smallPrefab = boosterIcon, bigPrefab = boosterIcon, cost = 100, mainDesc = "FreezeMainDesc", otherDesc = "FreezeOtherDesc" },
                new BoosterShopElement { id = 1, title = "TopLetterTitle", smallPrefab = boosterIcon, bigPrefab = boosterIcon, cost = 150, mainDesc = "TopLetterMainDesc", otherDesc = "TopLetterOtherDesc" },
            });
        }
        #endregion

        #region Filling serialized fields
        /// <summary>
        /// Puts the owner's part (or parts) in the field child under the object in the field panel.
        /// </summary>
        private static void Under(object owner, string child, string panel)
        {
            // The panel may be a GameObject or a component, and the child field one component or
            // an array of them; a typed array such as Image[] also matches Component[] by array
            // covariance.
            object parent = Field_(owner, panel);
            Transform target = parent is GameObject holder ? holder.transform : ((Component)parent).transform;
            object parts = Field_(owner, child);
            foreach (Component part in parts as Component[] ?? new[] { (Component)parts })
            {
                // With worldPositionStays false each part keeps its local position, scale and
                // rotation under the new parent.
                part.transform.SetParent(target, false);
            }
        }

        /// <summary>
        /// Every child gets a RectTransform, which code that asks for one with
        /// GetComponent&lt;RectTransform&gt; relies on.
        /// </summary>
        private GameObject Child(GameObject parent, string name)
        {
            GameObject child = new GameObject(name);
            child.AddComponent<RectTransform>();
            child.transform.SetParent(parent.transform, false);
            return child;
        }

        /// <summary>
        /// Registers the component for Get&lt;T&gt; and for Build's fill pass; a second Add of the
        /// same type replaces the first in shared but both stay in created.
        /// </summary>
        private T Add<T>(GameObject owner) where T : Component
        {
            T component = owner.AddComponent<T>();
            shared[typeof(T)] = component;
            created.Add(component);
            return component;
        }

        /// <summary>
        /// Game types come from the assembly that holds GameField; Unity and system types are not
        /// recursed into when filling.
        /// </summary>
        private static bool IsGameType(Type type)
        {
            return type.Assembly == typeof(GameField).Assembly;
        }

        /// <summary>
        /// Walks from the type up to, but not into, MonoBehaviour, object or ValueType, yielding
        /// fields that are writable, not NonSerialized, and public or marked SerializeField;
        /// private fields of base classes are reached through each level's own query.
        /// </summary>
        private static IEnumerable<FieldInfo> SerializedFields(Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(DeclaredFields))
                {
                    if (!field.IsInitOnly && !field.IsDefined(typeof(NonSerializedAttribute), false) && (field.IsPublic || field.IsDefined(typeof(SerializeField), false)))
                    {
                        yield return field;
                    }
                }
            }
        }

        /// <summary>
        /// Gives every empty serialized reference of the component what the scene holds: a shared
        /// scene object of that type, else a new child object (filled the same way), a blank
        /// sprite or asset, or an array of them.
        /// </summary>
        private T Fill<T>(T component, GameObject owner) where T : Component
        {
            foreach (FieldInfo field in SerializedFields(component.GetType()))
            {
                object value = Make(field, field.GetValue(component), owner, component.GetType().Name);
                // Make returns null to mean keep the current value, so a reference set before Fill
                // is never overwritten.
                if (value != null)
                {
                    field.SetValue(component, value);
                }
            }
            return component;
        }

        /// <summary>
        /// Works on the boxed copy; the caller must use the returned box, since the fields are
        /// written into it and not into any original struct.
        /// </summary>
        private object FillStruct(object boxed, GameObject owner)
        {
            foreach (FieldInfo field in SerializedFields(boxed.GetType()))
            {
                object value = Make(field, field.GetValue(boxed), owner, boxed.GetType().Name);
                if (value != null)
                {
                    field.SetValue(boxed, value);
                }
            }
            return boxed;
        }

        /// <summary>
        /// Cases in order: a set reference is kept; an array that is null or empty gets a new one
        /// sized from ArrayCounts by "OwnerType.field", and then each item is made as field_i; a
        /// null List becomes an empty one; anything else goes to MakeValue.
        /// </summary>
        private object Make(FieldInfo field, object current, GameObject owner, string ownerType)
        {
            Type type = field.FieldType;
            if (current is Object asset && asset != null)
            {
                return null;
            }
            if (type.IsArray)
            {
                Array array = current as Array;
                if (array == null || array.Length == 0)
                {
                    int count;
                    // TryGetValue leaves count at 0 for a field not listed, which makes an empty
                    // array; UIFinishGame.starImages gets 3 items, starImages_0 to starImages_2.
                    ArrayCounts.TryGetValue(ownerType + "." + field.Name, out count);
                    array = Array.CreateInstance(type.GetElementType(), count);
                }
                // Items of an array that already existed are also passed through, so set items are
                // kept and empty ones are made.
                for (int i = 0; i < array.Length; i++)
                {
                    object item = MakeValue(type.GetElementType(), array.GetValue(i), field.Name + "_" + i, owner);
                    if (item != null)
                    {
                        array.SetValue(item, i);
                    }
                }
                return array;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return current ?? Activator.CreateInstance(type);
            }
            return MakeValue(type, current, field.Name, owner);
        }

        /// <summary>
        /// The type decides the value: a new child object, a 1x1 sprite, a blank material or clip,
        /// a shared or new component, or a filled game struct; null for anything else, which leaves
        /// the field as it is.
        /// </summary>
        private object MakeValue(Type type, object current, string name, GameObject owner)
        {
            if (current is Object asset && asset != null)
            {
                return null;
            }
            if (type == typeof(GameObject))
            {
                return Child(owner, name);
            }
            if (type == typeof(Sprite))
            {
                Sprite sprite = Sprite.Create(null, new Rect(0, 0, 1, 1), Vector2.zero);
                sprite.name = name;
                return sprite;
            }
            if (type == typeof(Material) || type == typeof(AudioClip))
            {
                Object made = (Object)Activator.CreateInstance(type);
                made.name = name;
                return made;
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                Component existing;
                // A shared component of the exact type wins over making a new one.
                if (shared.TryGetValue(type, out existing))
                {
                    return existing;
                }
                // Templates (prefabs) stay under the inactive holder, so only their clones run.
                GameObject child = Child(name.ToLowerInvariant().Contains("template") ? templates : owner, name);
                // A GameObject already carries its transform, so a Transform or RectTransform
                // field gets that one instead of a new component.
                Component component = type == typeof(RectTransform) || type == typeof(Transform) ? child.transform : child.AddComponent(type);
                if (IsGameType(type))
                {
                    // Popups and components referenced from the canvas object become the shared
                    // instance of their type and join created; then the new component is filled
                    // with its own child as owner, so its references become grandchildren.
                    if (component is UIPopup || component is MonoBehaviour && owner.GetComponent<UIController>() != null)
                    {
                        shared[type] = component;
                        created.Add(component);
                    }
                    Fill(component, child);
                }
                return component;
            }
            if (type.IsValueType && IsGameType(type) && !type.IsEnum)
            {
                // Game structs other than enums are filled field by field, starting from the
                // current value or a default one.
                return FillStruct(current ?? Activator.CreateInstance(type), owner);
            }
            return null;
        }

        /// <summary>
        /// Searches the type and then each base type for a field of any visibility; a name found
        /// nowhere throws MissingFieldException, so a misspelled name in Set, Field_ or Under fails
        /// at once.
        /// </summary>
        private static FieldInfo FindField(object target, string name)
        {
            for (Type t = target.GetType(); t != null; t = t.BaseType)
            {
                FieldInfo field = t.GetField(name, DeclaredFields);
                if (field != null)
                {
                    return field;
                }
            }
            throw new MissingFieldException(target.GetType().Name, name);
        }

        private static object Field_(object target, string name)
        {
            return FindField(target, name).GetValue(target);
        }

        /// <summary>
        /// Sets a serialized field, as the scene file does.
        /// </summary>
        public static T Set<T>(T target, string name, object value)
        {
            // Returns the target so that a create, set and fill can be chained in one expression.
            FindField(target, name).SetValue(target, value);
            return target;
        }

        private void SetInactive(string path)
        {
            // The path is "Type.field", as in "UIPause.animEnergyPanel": the first created
            // component of that type name owns it, and a component value is turned into its
            // GameObject.
            string[] parts = path.Split('.');
            Component owner = created.FirstOrDefault(c => c.GetType().Name == parts[0]);
            object value = owner == null ? null : Field_(owner, parts[1]);
            GameObject target = value is Component component ? component.gameObject : value as GameObject;
            if (target != null)
            {
                target.SetActive(false);
            }
        }
        #endregion

        #region Input
        /// <summary>
        /// Every public handler of UIController and of the UI* screens gets a button on its object, as
        /// the scene's buttons call them; the developer tools' buttons sit on its hidden panel, and the
        /// settings screen holds the cloud switch, a toggle bound to iCloudBehaviour.IsCloudEnable. A
        /// tap passes its argument like a button's set argument.
        /// </summary>
        private void BindButtons()
        {
            // Includes inactive objects; skipped are types outside the game, type names not
            // starting with "UI", and anything under the templates (GetComponentsInParent includes
            // the component's own transform).
            foreach (Component component in Root.GetComponentsInChildren<MonoBehaviour>(true))
            {
                if (!IsGameType(component.GetType()) || !component.GetType().Name.StartsWith("UI") || component.GetComponentsInParent<Transform>(true).Contains(templates.transform))
                {
                    continue;
                }
                foreach (MethodInfo method in component.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
                {
                    // Only public methods declared on the type itself, returning void with zero or
                    // one parameter; property accessors and other special names are left out.
                    if (method.IsSpecialName || method.ReturnType != typeof(void) || method.GetParameters().Length > 1)
                    {
                        continue;
                    }
                    // The developer tools sit on the panel that starts hidden, so they can be
                    // tapped only after ClickForOpenDeveloperPanel, the one handler bound on the
                    // canvas object, has opened it.
                    bool tool = component is UIDeveloperCanvas && method.Name != nameof(UIDeveloperCanvas.ClickForOpenDeveloperPanel);
                    Bind(tool ? ((Component)Field_(component, "developerPanel")).gameObject : component.gameObject, component, method, method.Name);
                }
            }
            // Binds the setter of IsCloudEnable on the settings screen under the name
            // "iCloudBehaviour.IsCloudEnable"; Tap("iCloudBehaviour.IsCloudEnable", "true") passes
            // true through Convert.ChangeType.
            Bind(Get<UISettings>().gameObject, Get<iCloudBehaviour>(), typeof(iCloudBehaviour).GetProperty(nameof(iCloudBehaviour.IsCloudEnable)).SetMethod, nameof(iCloudBehaviour.IsCloudEnable));
        }

        private void Bind(GameObject holder, Component target, MethodInfo method, string name)
        {
            // Each handler gets its own Button, so an object with several handlers carries several
            // Button components.
            Button button = holder.AddComponent<Button>();
            // The handler runs through reflection, so its exceptions arrive wrapped in
            // TargetInvocationException, which Press unwraps.
            button.onClick.AddListener(() => method.Invoke(target, method.GetParameters().Length == 0 ? null : new[] { buttonArgument }));
            buttons.Add((target.GetType().Name + "." + name, button, method));
        }

        /// <summary>
        /// Taps the button bound to Component.Method, or the button in the field Component.buttonField
        /// of the shown row (counted from 0), on an active object; false when none is shown.
        /// </summary>
        public bool Tap(string handler, string argument = null)
        {
            // Bound handler names are tried first, in binding order, and a hidden button is passed
            // over.
            foreach ((string name, Button button, MethodInfo method) in buttons)
            {
                if (name == handler && button.gameObject.activeInHierarchy)
                {
                    ParameterInfo[] parameters = method.GetParameters();
                    // The argument is converted only when the handler takes one, to that
                    // parameter's type.
                    buttonArgument = parameters.Length == 0 ? null : Argument(parameters[0].ParameterType, argument);
                    Press(button);
                    return true;
                }
            }
            // Otherwise the name is read as "UIType.buttonField": rows are the active components
            // of that type in hierarchy order, and the argument is the row index, so "1" presses
            // the field's button on the second shown row and no argument means the first.
            string[] parts = handler.Split('.');
            MonoBehaviour[] rows = Root.GetComponentsInChildren<MonoBehaviour>(false).Where(c => c.GetType().Name == parts[0] && parts[0].StartsWith("UI")).ToArray();
            int row = argument == null || rows.Length == 0 ? 0 : int.Parse(argument);
            FieldInfo field = rows.Length > row ? rows[row].GetType().GetField(parts.Last(), DeclaredFields) : null;
            // The field must hold a Button that is shown; anything else leaves the tap unhandled.
            if (field != null && field.GetValue(rows[row]) is Button wired && wired.gameObject.activeInHierarchy)
            {
                Press(wired);
                return true;
            }
            return false;
        }

        /// <summary>
        /// A handler's exception is logged and the game goes on, as Unity's event system does.
        /// </summary>
        private static void Press(Button button)
        {
            try
            {
                button.onClick.Invoke();
            }
            catch (Exception e)
            {
                // The inner exception is recorded, so the log and Engine.Exceptions name the
                // handler's own error.
                Exception thrown = e is TargetInvocationException && e.InnerException != null ? e.InnerException : e;
                Engine.Exceptions.Add(thrown);
                Debug.LogException(thrown);
            }
            // A frame runs after every press, failed or not.
            Engine.Frame();
        }

        /// <summary>
        /// Strings pass as they are; a Vector2 is written "x,y" with a point as decimal mark, so
        /// "1.5,-2" gives (1.5, -2); a component is the first created one with that type name;
        /// other types go through Convert.ChangeType with the invariant culture.
        /// </summary>
        private object Argument(Type type, string argument)
        {
            if (type == typeof(string))
            {
                return argument;
            }
            if (type == typeof(Vector2))
            {
                string[] xy = argument.Split(',');
                return new Vector2(float.Parse(xy[0], CultureInfo.InvariantCulture), float.Parse(xy[1], CultureInfo.InvariantCulture));
            }
            if (typeof(Component).IsAssignableFrom(type))
            {
                return created.First(c => c.GetType().Name == argument);
            }
            return Convert.ChangeType(argument, type, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// A tap on the map element of the level (counted from 1), while the map is the open screen
        /// (a card or popup over it takes the touch).
        /// </summary>
        public bool TapMap(int level)
        {
            // The tap is refused unless the game is on the map and no popup is shown.
            if (Resources.Process != GameProcess.Map || created.Any(c => c is UIPopup && c.gameObject.activeInHierarchy))
            {
                return false;
            }
            // Levels count from 1, so level 1 is Words[0]; the tapped element is the active map
            // element showing that word.
            Word word = Resources.LevelManager.Words[level - 1];
            UIMapElement element = Object.FindObjectsOfType<UIMapElement>().FirstOrDefault(e => e.Word == word);
            if (element == null)
            {
                return false;
            }
            // The pointer goes down and up at the element's screen point, followed by one frame.
            PointerEventData data = new PointerEventData(null) { position = Camera.main.WorldToScreenPoint(element.transform.position) };
            element.OnPointerDown(data);
            element.OnPointerUp(data);
            Engine.Frame();
            return true;
        }

        /// <summary>
        /// A touch drag on the field through the world points x1, y1, x2, y2, ..., as a finger goes
        /// round the unequal tiles that stop the dragged one.
        /// </summary>
        public void Drag(params float[] xy)
        {
            // Begins at the first point, then moves to each next point in 10 equal steps with two
            // frames per step, waits 0.2 seconds, ends the drag and runs one second; Drag(0, 0,
            // 0.78, 0) moves 0.078 per step over 20 frames.
            PointerEventData data = new PointerEventData(null);
            Vector3 from = new Vector3(xy[0], xy[1], 0f);
            Input.mousePosition = Camera.main.WorldToScreenPoint(from);
            // Input.mousePosition and the event's position are kept the same at every step.
            data.position = Input.mousePosition;
            Field.OnBeginDrag(data);
            Engine.Frame();
            for (int i = 2; i + 1 < xy.Length; i += 2)
            {
                Vector3 to = new Vector3(xy[i], xy[i + 1], 0f);
                for (int step = 1; step <= 10; step++)
                {
                    Input.mousePosition = Camera.main.WorldToScreenPoint(Vector3.Lerp(from, to, step / 10f));
                    data.position = Input.mousePosition;
                    Field.OnDrag(data);
                    Engine.Frame();
                    Engine.Frame();
                }
                from = to;
            }
            Engine.Run(0.2f);
            Field.OnEndDrag(data);
            Engine.Run(1f);
        }

        /// <summary>
        /// The application goes to the background and ends, as on a phone.
        /// </summary>
        public void Quit()
        {
            // Only the pause with true is sent.
            Engine.ApplicationPause(true);
        }

        public void Key(string key)
        {
            // The key is a KeyCode name such as "Escape"; Enum.Parse is case-sensitive here and
            // throws ArgumentException for an unknown name.
            Input.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), key));
            Engine.Frame();
        }

        public void Wait(float seconds)
        {
            // Runs the player loop for the given seconds.
            Engine.Run(seconds);
        }

        /// <summary>
        /// The current process and every text shown.
        /// </summary>
        public string Show()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("process: " + Resources.Process);
            // Distinct names of shown UI components other than UIController, in creation order.
            sb.AppendLine("screens: " + string.Join(" ", created.Where(c => c.GetType().Name.StartsWith("UI") && c.gameObject.activeInHierarchy && !(c is UIController)).Select(c => c.GetType().Name).Distinct()));
            UITutorial tutorial = Get<UITutorial>();
            // The tutorial step followed by the names of the UITutorial overlays that are shown.
            sb.AppendLine("tutorial: " + Resources.StepTutorial + string.Concat(typeof(UITutorial).GetFields(DeclaredFields)
                .Where(f => f.FieldType == typeof(CanvasGroup) && ((CanvasGroup)f.GetValue(tutorial)).gameObject.activeInHierarchy).Select(f => " " + f.Name)));
            foreach (Text text in Root.GetComponentsInChildren<Text>(false))
            {
                // Texts inside map elements are left out here; they appear in the map line below.
                if (!string.IsNullOrEmpty(text.text) && text.GetComponentsInParent<UIMapElement>(true).Length == 0)
                {
                    sb.AppendLine(Path(text.transform) + ": " + text.text);
                }
            }
            // The map's elements, one per level: open ones with the stars they show (their texts are the level numbers).
            UIMapElement[] elements = Object.FindObjectsOfType<UIMapElement>();
            if (elements.Length > 0)
            {
                sb.Append("map:");
                foreach (UIMapElement element in elements)
                {
                    // The level is the element's word index plus 1, so an element whose word is
                    // not in the list gives 0.
                    int level = Array.IndexOf(Resources.LevelManager.Words, element.Word) + 1;
                    if (element.State != UIMapElement.MapElementState.Closed)
                    {
                        // Stars are the active star images whose sprite is the active-star sprite,
                        // so a line reads like "map: 1 open 3*, 2 current, others closed".
                        sb.Append(' ').Append(level).Append(element.State == UIMapElement.MapElementState.Current ? " current," : " open " + ((Image[])Field_(element, "starImages")).Count(i => i.gameObject.activeInHierarchy && i.sprite == (Sprite)Field_(element, "activeStarSprite")) + "*,");
                    }
                }
                sb.AppendLine(" others closed");
            }
            return sb.ToString() + ShowField();
        }

        /// <summary>
        /// The tiles on the field, top line first: a letter, or # rock, $ chest, k key, * freeze,
        /// ^ top letter; x and y are the cell centres in world units.
        /// </summary>
        public string ShowField()
        {
            // Empty when the field is hidden or has no tile list yet.
            if (!Field.gameObject.activeInHierarchy || Field.RenderLettersOnField == null)
            {
                return string.Empty;
            }
            FieldValue value = Field.Value;
            // One row more than the field, so tiles up at the border line (y 3.60) are shown too;
            // a tile at (0.78, 2.82) maps to x (0.78 + 2.34) / 0.78 = 4 and y (2.82 + 4.2) / 0.78
            // = 9.
            char[,] cells = new char[value.sizeY + 1, value.sizeX];
            foreach (RenderLetterElement letter in Field.RenderLettersOnField)
            {
                int x = Mathf.RoundToInt((letter.tr.position.x - value.startPosX) / value.offset);
                int y = Mathf.RoundToInt((letter.tr.position.y - value.startPosY) / value.offset);
                // Tiles outside the grid are dropped, and when two round to one cell the later one
                // is shown.
                if (x >= 0 && x < value.sizeX && y >= 0 && y <= value.sizeY)
                {
                    cells[y, x] = TileChar(letter);
                }
            }
            StringBuilder sb = new StringBuilder("word:");
            foreach (WordLetter letter in Field.CurrentWord.Letters)
            {
                sb.Append(' ').Append(letter.isOpen ? char.ToUpperInvariant(letter.letterValue) : char.ToLowerInvariant(letter.letterValue));
            }
            sb.AppendLine(" (upper case: open)");
            for (int y = value.sizeY; y >= 0; y--)
            {
                // Rows are labelled with their centre's y padded to 6 characters, so row 10 reads
                // "  3.60 |" and row 0 " -4.20 |".
                sb.Append((value.startPosY + y * value.offset).ToString("0.00", CultureInfo.InvariantCulture).PadLeft(6)).Append(" |");
                for (int x = 0; x < value.sizeX; x++)
                {
                    sb.Append(' ').Append(cells[y, x] == '\0' ? '.' : cells[y, x]);
                }
                sb.AppendLine();
            }
            // The last line gives each column's centre x, from -2.34 up to 2.34.
            sb.Append("x:").AppendLine(string.Concat(Enumerable.Range(0, value.sizeX).Select(x => " " + (value.startPosX + x * value.offset).ToString("0.00", CultureInfo.InvariantCulture))));
            return sb.ToString();
        }

        private char TileChar(RenderLetterElement letter)
        {
            // Special tiles are recognised by weight before any letter lookup.
            switch (letter.Weight)
            {
                case RenderLetterElement.RockWeight: return '#';
                case RenderLetterElement.ChestWeight: return '$';
                case RenderLetterElement.KeyWeight: return 'k';
                case RenderLetterElement.FreezeTimeWeight: return '*';
                case RenderLetterElement.CastTopWeight: return '^';
            }
            AlphabeatLetter[] alphabet = Resources.LevelManager.CurrLevelData.Alphabet;
            // A letter tile shows the first character of its alphabet entry in the current level,
            // and '?' when its local weight is outside the alphabet.
            return letter.WeightLocal >= 0 && letter.WeightLocal < alphabet.Length ? alphabet[letter.WeightLocal].letters[0] : '?';
        }

        private static string Path(Transform transform)
        {
            // The root's name is left out: Scene/Canvas/X/Y gives "Canvas/X/Y".
            return transform.parent == null || transform.parent.parent == null ? transform.name : Path(transform.parent) + "/" + transform.name;
        }
        #endregion
    }
}
