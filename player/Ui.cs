/*
 * Builds the game's UI hierarchy in code. Build makes a 1080 by 1920 canvas, a hidden black fader
 * and an inactive metronome marker, then a SafeArea object that holds the Menu and InGame views
 * and the navigation controller. Each helper creates objects through Kit, adds the game's
 * components and fills their fields with child objects, sound event paths and button callbacks.
 * Menu and InGame return their controllers. Build then registers those controllers' UIView
 * components with the navigation controller, which switches between the views by name. The only
 * prefabs used are the letterbox and the epic icon taken from Prefabs.
 */
using System.Collections.Generic;
using CUL.UI;
using FMODUnity;
using UnityEngine;
using UnityEngine.UI;

namespace Player
{
    // The canvas: fader, safe area, the Menu and InGame views and the navigation controller.
    // Every clickable object has its own name; the buttons call the script methods they stand for.
    public class Ui
    {
        public GameObject canvas;
        /// <summary>
        /// A full-screen black group. It starts at alpha 0 with raycast blocking off, so it is
        /// invisible and lets taps through until something raises it.
        /// </summary>
        public CanvasGroup fader;
        /// <summary>
        /// Kept as a RectTransform of an object built inactive, so it stays hidden until code
        /// holding this reference activates it.
        /// </summary>
        public RectTransform metronome;
        public MenuController menu;
        public InGameViewController inGame;

        /// <summary>
        /// The menu and in-game controllers are built before the navigation object, so their UIView
        /// components exist when its views list is filled.
        /// </summary>
        public static Ui Build(Prefabs prefabs, GameManager gm)
        {
            var ui = new Ui();
            ui.canvas = Kit.Root("Canvas");
            // The canvas size is fixed at 1080 by 1920, and every full-screen child below uses the
            // same size.
            ui.canvas.AddComponent<RectTransform>().sizeDelta = new Vector2(1080f, 1920f);
            Transform c = ui.canvas.transform;

            ui.fader = Kit.Group("Fader", c, 1080f, 1920f);
            Kit.Img(ui.fader.gameObject, Color.black);
            ui.fader.alpha = 0f;
            ui.fader.blocksRaycasts = false;

            GameObject metronome = Kit.Ui("Metronome", c, 20f, 10f, 0f, 900f);
            Kit.Img(metronome, Color.magenta);
            // Deactivated straight after creation; only the reference in ui.metronome can bring it
            // back.
            metronome.SetActive(false);
            ui.metronome = metronome.GetComponent<RectTransform>();

            // The menu, the in-game view and the navigation object all sit under SafeArea, so the
            // resize component on it adjusts them together. The fader and metronome stay outside
            // it and keep the full canvas.
            GameObject safeArea = Kit.Ui("SafeArea", c, 1080f, 1920f);
            safeArea.AddComponent<ResizeUIForiPhoneX>();

            ui.menu = Menu(safeArea.transform, prefabs);
            ui.inGame = InGame(safeArea.transform);

            var nav = Kit.Ui("Navigation", safeArea.transform, 1080f, 1920f).AddComponent<UINavigationController>();
            // The menu view's viewName is "Menu" and the in-game one's is "InGame". These match
            // GameManager's default menuViewName and inGameViewName, which it passes to ShowView.
            nav.views = new List<UIView> { ui.menu.GetComponent<UIView>(), ui.inGame.GetComponent<UIView>() };
            // The letterbox prefab is given as a persistent view rather than as one of the
            // switchable views.
            nav.persistentViewPrefabs = new List<UIView> { prefabs.letterbox };
            return ui;
        }

        /// <summary>
        /// Makes a full-screen view with a CanvasGroup and a ScreenFadeUIView. viewName is the key
        /// the navigation controller is asked for, so it has to match the names passed to ShowView.
        /// </summary>
        static GameObject View(string name, string viewName, Transform parent)
        {
            GameObject go = Kit.Ui(name, parent, 1080f, 1920f);
            go.AddComponent<CanvasGroup>();
            go.AddComponent<ScreenFadeUIView>().viewName = viewName;
            return go;
        }

        /// <summary>
        /// Returns a 600 by 200 group. A null text adds no label; any other text adds a label named
        /// after the group plus "Text".
        /// </summary>
        static CanvasGroup Faded(string name, Transform parent, string text = null)
        {
            CanvasGroup cg = Kit.Group(name, parent, 600f, 200f);
            if (text != null)
            {
                Kit.Label(name + "Text", cg.transform, text);
            }
            return cg;
        }

        /// <summary>
        /// Children are added in the order below. In Unity UI later siblings draw over earlier ones
        /// and get taps first, so the input catchers and focus overlays at the end lie above the
        /// menu content.
        /// </summary>
        static MenuController Menu(Transform parent, Prefabs prefabs)
        {
            GameObject view = View("MenuView", "Menu", parent);
            Transform v = view.transform;
            var m = view.AddComponent<MenuController>();
            // The sound fields only hold event paths as strings; nothing here checks or plays
            // them.
            m.logoAppearEvent = "event:/UI/LogoAppear";
            m.epicIconAppearEvent = "event:/UI/EpicIconAppear";
            m.epicIconAllCollectedEvent = "event:/UI/EpicIconsAllCollected";
            m.birdHighlightEvent = "event:/UI/BirdHighlight";
            m.showRegretEvent = "event:/UI/ShowRegret";
            m.dismissRegretEvent = "event:/UI/DismissRegret";
            m.birdCounterIncrementEvent = "event:/UI/BirdCounterIncrement";
            m.birdCounterIncrementLastEvent = "event:/UI/BirdCounterIncrementLast";
            m.helpButtonAppear = "event:/UI/HelpButtonAppear";

            m.logoRoot = Kit.Ui("Logos", v, 1080f, 600f, 0f, 500f);
            m.logoSydaNex = Faded("StudioLogo", m.logoRoot.transform, "[studio logo]");
            m.logoFMOD = Faded("AudioLogo", m.logoRoot.transform, "[audio engine logo]");
            m.logo = Faded("GameLogo", m.logoRoot.transform, "[game logo]");

            m.birdCounterCG = Kit.Group("BirdCounter", v, 400f, 100f, 0f, 250f);
            m.birdCounterRoot = m.birdCounterCG.gameObject;
            // The counter text starts at "0"; the caption beside it is fixed text.
            m.birdCounter = Kit.Label("BirdCounterText", m.birdCounterRoot.transform, "0");
            Kit.Label("BirdCounterCaption", m.birdCounterRoot.transform, "birds set free");

            m.epicIconRef = prefabs.epicIcon;
            m.epicIconsRoot = Kit.Ui("EpicIcons", v, 300f, 300f, 0f, 0f);
            m.epicIconSpawnsPoints = new List<Transform>();
            // One list is shared by all five toys and filled as the loop runs. After the loop,
            // every toy's allToys holds all five toys, itself included.
            var toys = new List<EpicIconToyInteraction>();
            for (int i = 0; i < 5; i++)
            {
                GameObject spawn = Kit.Ui("EpicSpawn" + (i + 1), m.epicIconsRoot.transform, 120f, 120f);
                spawn.AddComponent<CanvasGroup>();
                var toy = spawn.AddComponent<EpicIconToyInteraction>();
                toy.epicToyInteractionEvent = "event:/UI/EpicToy";
                toy.epicToySpecialInteractionEvent = "event:/UI/EpicToySpecial";
                toy.scaleAnim = Kit.Bump(1f, 1.3f, 1f);
                toy.ps = Kit.Particles("EpicToyParticles", spawn.transform, false, 1f);
                toy.allToys = toys;
                toys.Add(toy);
                var button = spawn.AddComponent<Button>();
                // A zero-alpha image still gives the button a raycast target, so the icon spot is
                // clickable without drawing anything.
                button.targetGraphic = Kit.Img(spawn, new Color(1f, 1f, 1f, 0f));
                button.onClick.AddListener(toy.OnPress);
                // Index i in this list is the object named EpicSpawn followed by i + 1.
                m.epicIconSpawnsPoints.Add(spawn.transform);
            }

            // SideBar returns the controller and hands out its buttons. The help button and its
            // particles go straight into MenuController fields, and the credits and settings
            // buttons join buttonsToDisableHelp below.
            m.sideBarController = SideBar(v, out m.helpButton, out m.helpButtonParticles, out Button credits, out Button settings);
            m.sideBarRoot = m.sideBarController.gameObject;
            m.sideBarCG = m.sideBarRoot.GetComponent<CanvasGroup>();

            m.mainMenuButtonsCG = Kit.Group("MainMenuButtons", v, 600f, 300f, 0f, -500f);
            m.mainMenuButtonsRoot = m.mainMenuButtonsCG.gameObject;
            // The Story button calls MenuController.StartStoryMode directly; the Zen button is
            // wired to StartZenMode inside ZenButton.
            Button story = Kit.Btn("StoryButton", m.mainMenuButtonsRoot.transform, m.StartStoryMode, "Story");
            m.zenButton = ZenButton(m.mainMenuButtonsRoot.transform, m, out Button zen);
            // The list holds the story, zen, credits and settings buttons; the help button is kept
            // out of it.
            m.buttonsToDisableHelp = new List<Button> { story, zen, credits, settings };

            m.regretPopupCG = Kit.Group("RegretPopup", v, 800f, 500f);
            m.regretPopupRoot = m.regretPopupCG.gameObject;
            // The whole popup is one button, so a tap anywhere on it reaches RegisterTouch.
            var popupButton = m.regretPopupRoot.AddComponent<Button>();
            popupButton.targetGraphic = Kit.Img(m.regretPopupRoot, Kit.Rgb(0f, 0f, 0f, 0.6f));
            popupButton.onClick.AddListener(m.RegisterTouch);
            Transform popup = m.regretPopupRoot.transform;
            // The regret text and author labels start empty here.
            m.regretText = Kit.Label("RegretText", popup, "");
            m.regretAuthor = Kit.Label("RegretAuthor", popup, "");
            m.epicRoot = Kit.Ui("RegretEpic", popup, 150f, 150f, 0f, 200f);
            m.epicSpawnPoint = Kit.Ui("RegretEpicSpawn", m.epicRoot.transform, 120f, 120f).transform;
            m.readyIndicator = Kit.Ui("RegretReady", popup, 100f, 40f, 0f, -200f);
            Kit.Label("RegretReadyText", m.readyIndicator.transform, "tap to continue");

            m.disclaimerCG = Faded("Disclaimer", v, "The regrets shown are placeholders.");

            // InputCatchAll and InputCatchBehind are full-screen transparent images. While active
            // they take any tap on the area they cover, and both come after the menu content in
            // sibling order.
            m.inputCatchAll = Kit.Ui("InputCatchAll", v, 1080f, 1920f);
            Kit.Img(m.inputCatchAll, new Color(0f, 0f, 0f, 0f));
            m.inputCatchBehind = Kit.Ui("InputCatchBehind", v, 1080f, 1920f);
            Kit.Img(m.inputCatchBehind, new Color(0f, 0f, 0f, 0f));
            // The two focus overlays darken the view with 70 percent black. They are created last,
            // so they cover everything else in the menu view.
            m.focusOverlayZenCG = Kit.Group("FocusOverlayZen", v, 1080f, 1920f);
            m.focusOverlayZenGO = m.focusOverlayZenCG.gameObject;
            Kit.Img(m.focusOverlayZenGO, Kit.Rgb(0f, 0f, 0f, 0.7f));
            m.focusOverlayHelpCG = Kit.Group("FocusOverlayHelp", v, 1080f, 1920f);
            m.focusOverlayHelpGO = m.focusOverlayHelpCG.gameObject;
            Kit.Img(m.focusOverlayHelpGO, Kit.Rgb(0f, 0f, 0f, 0.7f));
            return m;
        }

        /// <summary>
        /// Creates the Zen button with StartZenMode as its callback. It wraps the button in an
        /// UnlockableButton with locked and unlocked labels, a progress bar and particles, then
        /// adds a ZenButton that points at that wrapper. The raw Button goes back through the out
        /// parameter so the caller can list it.
        /// </summary>
        static ZenButton ZenButton(Transform parent, MenuController m, out Button button)
        {
            button = Kit.Btn("ZenButton", parent, m.StartZenMode);
            Transform z = button.transform;
            var unlockable = button.gameObject.AddComponent<UnlockableButton>();
            unlockable.button = button;
            unlockable.progressEvent = "event:/UI/ZenUnlockProgress";
            unlockable.progressCompleteEvent = "event:/UI/ZenUnlocked";
            unlockable.labelUnlocked = Faded("ZenLabelUnlocked", z, "Zen").gameObject;
            unlockable.labelLocked = Faded("ZenLabelLocked", z, "Zen (locked)").gameObject;
            unlockable.unlockProgressBar = Kit.Group("ZenProgressBar", z, 200f, 20f).gameObject;
            // The fill image is a child with the bar's full size, and its Image is stored as
            // unlockProgressImg.
            unlockable.unlockProgressImg = Kit.Img(Kit.Ui("ZenProgressFill", unlockable.unlockProgressBar.transform, 200f, 20f), Color.white);
            unlockable.particles = Kit.Particles("ZenUnlockParticles", z, false, 1f);
            var zen = button.gameObject.AddComponent<ZenButton>();
            zen.unlockableButton = unlockable;
            return zen;
        }

        /// <summary>
        /// Builds the side bar on a full-screen group: an input catch button, a backing panel that
        /// holds the button column and the three content groups, and a sound toggle inside the
        /// settings content.
        /// </summary>
        static SideBarController SideBar(Transform parent, out GameObject helpButton, out ParticleSystem helpParticles,
            out Button credits, out Button settings)
        {
            CanvasGroup root = Kit.Group("SideBar", parent, 1080f, 1920f);
            var bar = root.gameObject.AddComponent<SideBarController>();
            bar.sideBarExpandEvent = "event:/UI/SideBarExpand";
            bar.sideBarCollapseEvent = "event:/UI/SideBarCollapse";
            // The collapsed backing colour is fully transparent and the expanded one is 80 percent
            // black. The backing image starts with the collapsed colour and is the only entry in
            // applyBackingList.
            bar.backingCollapsedCol = Kit.Rgb(0f, 0f, 0f, 0f);
            bar.backingExpandedCol = Kit.Rgb(0f, 0f, 0f, 0.8f);

            // The catch button is the first child of the side bar group, so the backing and its
            // buttons created after it sit above it. Taps on it go to RegisterSideBarInputCatch.
            bar.sideBarInputCatch = Kit.Btn("SideBarInputCatch", root.transform, bar.RegisterSideBarInputCatch).gameObject;

            GameObject backing = Kit.Ui("SideBarBacking", root.transform, 400f, 1920f, 340f, 0f);
            bar.sideBarBacking = backing.GetComponent<RectTransform>();
            bar.applyBackingList = new List<Image> { Kit.Img(backing, bar.backingCollapsedCol) };
            GameObject column = Kit.Ui("ButtonColumn", backing.transform, 80f, 1920f, -160f, 0f);
            bar.buttonColumn = column.GetComponent<RectTransform>();

            Button help = Kit.Btn("HelpButton", column.transform, bar.ButtonCallbackHelp, "?");
            // Each side bar button gets a Selected child of its own size, stored on the controller
            // next to that button's callback.
            bar.buttonHelpSelected = Kit.Ui("HelpSelected", help.transform, 80f, 80f);
            helpButton = help.gameObject;
            helpParticles = Kit.Particles("HelpButtonParticles", help.transform, false, 1f);
            credits = Kit.Btn("CreditsButton", column.transform, bar.ButtonCallbackCredits, "i");
            bar.buttonCreditsSelected = Kit.Ui("CreditsSelected", credits.transform, 80f, 80f);
            settings = Kit.Btn("SettingsButton", column.transform, bar.ButtonCallbackSettings, "*");
            bar.buttonSettingsSelected = Kit.Ui("SettingsSelected", settings.transform, 80f, 80f);

            // The help, credits and settings contents are siblings on the backing, each a Faded
            // group with a text label.
            bar.contentHelp = Faded("HelpContent", backing.transform,
                "Draw lines on the water. Birds follow them and free the people they touch.");
            bar.contentCredits = Faded("CreditsContent", backing.transform, "Credits");
            // Each credits link is a button inside the credits content.
            Link("CreditsLink1", bar.contentCredits.transform, "https://example.com/credits/design");
            Link("CreditsLink2", bar.contentCredits.transform, "https://example.com/credits/music");
            bar.contentSettings = Faded("SettingsContent", backing.transform, "Settings");

            GameObject toggleGo = Kit.Ui("AudioToggle", bar.contentSettings.transform, 200f, 60f);
            var toggle = toggleGo.AddComponent<Toggle>();
            toggle.targetGraphic = Kit.Img(toggleGo, Color.white);
            Kit.Label("AudioToggleLabel", toggleGo.transform, "Sound");
            // ToggleAudio gets the Toggle and a StudioEventEmitter on the same object, and every
            // change of the toggle's value goes to ToggleAudio.Toggle.
            var toggleAudio = toggleGo.AddComponent<ToggleAudio>();
            toggleAudio.toggle = toggle;
            toggleAudio.emitter = toggleGo.AddComponent<StudioEventEmitter>();
            toggleAudio.emitter.Event = "event:/UI/AudioToggle";
            toggle.onValueChanged.AddListener(toggleAudio.Toggle);
            return bar;
        }

        /// <summary>
        /// Makes a button labelled with the URL itself and no callback of its own; OpenURL.Open is
        /// added afterwards as its click listener.
        /// </summary>
        static void Link(string name, Transform parent, string url)
        {
            Button button = Kit.Btn(name, parent, null, url);
            var open = button.gameObject.AddComponent<OpenURL>();
            open.URL = url;
            button.onClick.AddListener(open.Open);
        }

        /// <summary>
        /// Builds the in-game view: a pause snapshot emitter, the on-screen button strip, the
        /// full-screen bird input, the pause menu, the Zen prompt and the tutorial pages.
        /// </summary>
        static InGameViewController InGame(Transform parent)
        {
            GameObject view = View("InGameView", "InGame", parent);
            Transform v = view.transform;
            var c = view.AddComponent<InGameViewController>();
            c.pauseEvent = "event:/UI/Pause";
            c.unpauseEvent = "event:/UI/Unpause";
            // The emitter sits on its own child object and holds a snapshot path, unlike the event
            // paths used elsewhere.
            c.pauseEmitter = Kit.Go("PauseSnapshot", v).AddComponent<StudioEventEmitter>();
            c.pauseEmitter.Event = "snapshot:/Pause";

            CanvasGroup buttons = Kit.Group("InGameButtons", v, 1080f, 200f, 0f, 860f);
            c.buttons = buttons.gameObject;
            Kit.Btn("PauseButton", buttons.transform, c.PauseGame, "||");

            c.birdInput = Kit.Ui("BirdInput", v, 1080f, 1920f);
            Kit.Img(c.birdInput, new Color(0f, 0f, 0f, 0f));
            // BirdInput covers the whole view with a transparent image, so touches anywhere on it
            // reach BirdInput. It gets the controller and the button strip's CanvasGroup.
            var input = c.birdInput.AddComponent<BirdInput>();
            input.controller = c;
            input.onscreenButtonsCG = buttons;

            c.PauseMenu = Kit.Ui("PauseMenu", v, 800f, 600f);
            Kit.Img(c.PauseMenu, Kit.Rgb(0f, 0f, 0f, 0.6f));
            Kit.Label("PauseMenuTitle", c.PauseMenu.transform, "Paused");
            // Resume is wired to the same PauseGame method as the pause button.
            Kit.Btn("ResumeButton", c.PauseMenu.transform, c.PauseGame, "Resume");
            Kit.Btn("QuitButton", c.PauseMenu.transform, c.QuitGame, "Quit");

            c.ZenPrompt = Kit.Ui("ZenPrompt", v, 800f, 600f);
            Kit.Label("ZenPromptText", c.ZenPrompt.transform, "Zen: no finish line. Free birds at your own pace.");
            Kit.Btn("ZenPromptDismiss", c.ZenPrompt.transform, c.DismissZenModePopup, "OK");
            // The Zen prompt is built hidden, unlike the pause menu, which is left active here.
            c.ZenPrompt.SetActive(false);

            SpriteRenderer bg = Kit.Sprite("TutorialBackground", v, Kit.Rgb(0f, 0f, 0f, 0.5f));
            c.backgroundSprite = bg;

            c.tutorialPage1 = Faded("TutorialPage1", v, "Draw a line for the birds to follow.");
            GameObject progress = Kit.Ui("TutorialProgress", c.tutorialPage1.transform, 300f, 12f, 0f, -80f);
            Kit.Img(progress, Color.white);
            c.tutorial1Progress = progress.GetComponent<RectTransform>();
            GameObject draw = Kit.Go("DrawTutorial", c.tutorialPage1.transform);
            var trail = draw.AddComponent<TrailRenderer>();
            trail.sharedMaterial = Kit.Mat("DrawTutorialTrail", Kit.Rgb(1f, 1f, 1f, 0.8f));
            // DrawTutorialLogic and the controller share the same TrailRenderer, whose material is
            // made here with 80 percent white.
            draw.AddComponent<DrawTutorialLogic>().tr = trail;
            c.drawTutorialTrail = trail;
            // Pages two and three are text-only groups; only page one carries the progress bar and
            // the drawing trail.
            c.tutorialPage2 = Faded("TutorialPage2", v, "Fly the birds into the people to set more birds free.");
            c.tutorialPage3 = Faded("TutorialPage3", v, "Birds follow the lines you draw.");
            return c;
        }
    }
}
