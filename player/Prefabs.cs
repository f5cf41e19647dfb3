/*
 * Builds every template that the game copies at runtime and gathers them in one Prefabs object,
 * which MainScene passes to the level builder, GameManager and UI. Build makes the inactive root
 * first, and every template is parented under it. Order matters where templates refer to each
 * other: the quote comes before the zen pickup that holds it, and both trails come before the bird
 * that takes them. Each template is a small tree of Kit objects, with colours, curves, timings and
 * sound event paths set in code.
 */
using CUL.UI;
using TMPro;
using UnityEngine;

namespace Player
{
    // The prefabs, kept under the inactive root "Prefabs" so only their copies ever wake.
    public class Prefabs
    {
        public GameObject root;
        public GameObject bird;
        public GameObject waypoint;
        public GameObject waypointChain;
        public GameObject zenPickup;
        public GameObject personSmall;
        public GameObject personMedium;
        public GameObject personLarge;
        public GameObject quote;
        public GameObject epicIcon;
        public UIView letterbox;

        /// <summary>
        /// Seven colours with red at both ends, so the gradient closes on itself; Kit.Grad spaces
        /// them 1/6 apart.
        /// </summary>
        static readonly Color[] Rainbow =
        {
            Color.red, Color.yellow, Color.green, Color.cyan, Color.blue, Color.magenta, Color.red
        };

        public static Prefabs Build()
        {
            var p = new Prefabs();
            p.root = Kit.Root("Prefabs");
            Transform r = p.root.transform;
            p.quote = Quote(r);
            // The epic and wisp trails are their own templates under the root, and the bird keeps
            // only their transforms.
            p.bird = Bird(r, EpicTrail(r), WispTrail(r));
            p.waypoint = Kit.Go("Waypoint", r);
            p.waypoint.AddComponent<Waypoint>().lifeMax = 3f;
            p.waypointChain = WaypointChain(r);
            p.zenPickup = ZenPickup(r, p.quote);
            // Sizes rise together: radius 0.4, 0.55 and 0.7, with hit points and birds of 3, 5 and
            // 8. Only the large person can spawn an epic bird.
            p.personSmall = Person(r, "PersonSmall", 0.4f, 3, 3, false);
            p.personMedium = Person(r, "PersonMedium", 0.55f, 5, 5, false);
            p.personLarge = Person(r, "PersonLarge", 0.7f, 8, 8, true);
            p.epicIcon = EpicIcon(r);
            p.letterbox = Letterbox(r);
            return p;
        }

        static Sprite[] Frames(int n)
        {
            // n separate blank sprites, one per frame slot.
            var frames = new Sprite[n];
            for (int i = 0; i < n; i++)
            {
                frames[i] = new Sprite();
            }
            return frames;
        }

        static GameObject Bird(Transform r, GameObject epicTrail, GameObject wispTrail)
        {
            var go = Kit.Go("Bird", r);
            var body = go.AddComponent<Rigidbody2D>();
            // The bird's steering force equals its speed; this mass and drag make it the velocity it settles at.
            body.mass = 0.25f;
            // For example, a steering force of 3 settles at 3 / (0.25 × 4) = 3 units a second.
            body.drag = 4f;
            var col = go.AddComponent<CircleCollider2D>();
            // A trigger collider of radius 0.2, so birds pass through other colliders and only
            // report overlaps.
            col.isTrigger = true;
            col.radius = 0.2f;

            var b = go.AddComponent<Bird>();
            b.bird1 = Kit.Sprite("Bird1", go.transform, Color.white);
            // Bird2 is a child of Bird1, and Bird2Shadow a child of Bird1Shadow, so each pair
            // moves as one.
            b.bird2 = Kit.Sprite("Bird2", b.bird1.transform, Color.white);
            b.bird1Shadow = Kit.Sprite("Bird1Shadow", go.transform, Kit.Rgb(0f, 0f, 0f, 0.3f));
            b.bird2Shadow = Kit.Sprite("Bird2Shadow", b.bird1Shadow.transform, Kit.Rgb(0f, 0f, 0f, 0.3f));
            b.birdReflection = Kit.Sprite("BirdReflection", go.transform, Kit.Rgb(1f, 1f, 1f, 0.2f));
            b.bird1Sprites = Frames(4);
            b.bird2Sprites = Frames(4);
            b.epicTrailRef = epicTrail.transform;
            b.wispTrailRef = wispTrail.transform;
            b.colDefault = Color.white;
            b.colDefaultLrp = 0.05f;
            b.colSwoop = Kit.Rgb(0.7f, 0.9f, 1f);
            b.colSwoopLrp = 0.05f;
            b.colUnleashed = Kit.Rgb(1f, 0.85f, 0.4f);
            b.colUnleashedLrp = 0.02f;
            // Shadow alpha runs from 0.15 for high to 0.4 for low, and reflection alpha from 0.1
            // to 0.3.
            b.colShadowHigh = Kit.Rgb(0f, 0f, 0f, 0.15f);
            b.colShadowLow = Kit.Rgb(0f, 0f, 0f, 0.4f);
            b.colReflectionHigh = Kit.Rgb(1f, 1f, 1f, 0.1f);
            b.colReflectionLow = Kit.Rgb(1f, 1f, 1f, 0.3f);
            b.epicGrad = Kit.Grad(Rainbow);
            b.epicCycleSpeed = 2f;
            b.unleashedSpeedTween = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
            // Turn inputs pile up in the angular velocity (about 20 steps' worth), so they are scaled
            // down: the largest turn, 40, settles near 8 degrees a physics step.
            b.rotMulti = 0.01f;

            var audio = go.AddComponent<BirdAudio>();
            audio.bird = b;
            audio.onScreenEvent = "event:/Bird/OnScreen";
            audio.onToWaypointEvent = "event:/Bird/ToWaypoint";
            audio.epicLoopEvent = "event:/Bird/EpicLoop";
            return go;
        }

        static TrailRenderer Trail(GameObject go, float time, Gradient grad)
        {
            var trail = go.AddComponent<TrailRenderer>();
            trail.time = time;
            trail.colorGradient = grad;
            // Every trail gets its own new white material named Trail.
            trail.sharedMaterial = Kit.Mat("Trail", Color.white);
            return trail;
        }

        static GameObject EpicTrail(Transform r)
        {
            var go = Kit.Go("EpicTrail", r);
            // The epic trail lasts 1.5 s; a cycler recolours the trail's gradient, and
            // TrailIgnoreTimeScale is given the trail.
            var trail = Trail(go, 1.5f, Kit.Grad(Rainbow));
            go.AddComponent<TrailDespawner>();
            go.AddComponent<TrailIgnoreTimeScale>().trail = trail;
            var cycler = go.AddComponent<ColourCycler>();
            cycler.applyTo = ColourCycler.ApplyTo.TrailRendererGradient;
            cycler.grad = Kit.Grad(Rainbow);
            return go;
        }

        static GameObject WispTrail(Transform r)
        {
            var go = Kit.Go("WispTrail", r);
            var grad = new Gradient();
            // White throughout, fading from alpha 0.6 at the head to 0 at the tail over 0.8 s.
            grad.SetKeys(new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) },
                new[] { new GradientAlphaKey(0.6f, 0f), new GradientAlphaKey(0f, 1f) });
            Trail(go, 0.8f, grad);
            go.AddComponent<WispTrail>();
            return go;
        }

        static GameObject WaypointChain(Transform r)
        {
            var go = Kit.Go("WaypointChain", r);
            var chain = go.AddComponent<WaypointChain>();
            chain.waypointSpacing = 0.2f;
            chain.mat = Kit.Mat("PathLine", Color.white);
            // The line gradient goes white, pale blue, white, so its ends match.
            chain.grad = Kit.Grad(Color.white, Kit.Rgb(0.6f, 0.85f, 1f), Color.white);
            chain.gradSpeed = 0.25f;
            chain.width = 0.12f;
            chain.scale = 1f;
            chain.scrollSpeed = 1f;
            var audio = go.AddComponent<WaypointChainAudio>();
            audio.chain = chain;
            audio.drawingAudioEvent = "event:/Path/Drawing";
            audio.chainAudioEvent = "event:/Path/Chain";
            return go;
        }

        static GameObject ZenPickup(Transform r, GameObject quote)
        {
            var go = Kit.Go("ZenPickup", r);
            var col = go.AddComponent<CircleCollider2D>();
            col.isTrigger = true;
            col.radius = 0.5f;
            // The Animator's Disappear state is given the same particle system that the pickup
            // holds, so both refer to one object.
            var animator = go.AddComponent<Animator>();
            Kit.Sprite("PickupSprite", go.transform, Kit.Rgb(1f, 0.9f, 0.5f));
            var pickup = go.AddComponent<ZenPickup>();
            pickup.quoteRef = quote;
            // Particles that do not loop and last 1.5 s.
            pickup.disappearParticles = Kit.Particles("DisappearParticles", go.transform, false, 1.5f);
            animator.clips.Add(new Animator.Clip { state = "Disappear", particles = new[] { pickup.disappearParticles } });
            pickup.appearEvent = "event:/Zen/PickupAppear";
            pickup.disappearEvent = "event:/Zen/PickupDisappear";
            return go;
        }

        static GameObject Person(Transform r, string name, float radius, int hitPoints, int birds, bool epic)
        {
            var go = Kit.Go(name, r);
            var col = go.AddComponent<CircleCollider2D>();
            col.isTrigger = true;
            col.radius = radius;
            var person = go.AddComponent<Person>();
            person.animator = go.AddComponent<Animator>();
            person.sprite = Kit.Sprite(name + "Sprite", go.transform, Color.white);
            person.collider = col;
            // The gauge sits 0.3 above the collider's edge, at y 0.7 for the small person of
            // radius 0.4, in a 1 by 0.2 box.
            var gauge = Kit.Ui("Gauge", go.transform, 1f, 0.2f, 0f, radius + 0.3f);
            person.gaugeRoot = gauge.transform;
            // Outline and fill have the same 1 by 0.2 size and the same white colour.
            person.gaugeOutline = Kit.Img(Kit.Ui("GaugeOutline", gauge.transform, 1f, 0.2f), Color.white);
            person.gaugeFill = Kit.Img(Kit.Ui("GaugeFill", gauge.transform, 1f, 0.2f), Color.white);
            person.particles = Kit.Particles("GiggleParticles", go.transform, false, 1f);
            // hitPoints and birdsToSpawn get equal values for every size in Build.
            person.hitPoints = hitPoints;
            person.birdsToSpawn = birds;
            person.canSpawnEpic = epic;
            person.gaugeCol = Kit.Rgb(1f, 1f, 1f, 0.8f);
            person.gaugeColFlash = Kit.Rgb(1f, 0.9f, 0.3f);
            // Hit feedback peaks at 1.3 at the middle of the curve.
            person.hitFeedbackCurve = Kit.Bump(1f, 1.3f, 1f);
            person.sadCol = Kit.Rgb(0.45f, 0.5f, 0.6f);
            person.hitCol = Kit.Rgb(0.9f, 0.9f, 1f);
            person.releasedCol = Kit.Rgb(1f, 1f, 0.8f);
            person.happyCol = Kit.Rgb(1f, 0.85f, 0.6f);
            person.hitEvent = "event:/Person/Hit";
            person.releaseEvent = "event:/Person/Release";
            person.giggleEvent = "event:/Person/Giggle";
            return go;
        }

        static GameObject Quote(Transform r)
        {
            var go = Kit.Go("Quote", r);
            var quote = go.AddComponent<QuoteController>();
            var textGo = Kit.Go("QuoteText", go.transform);
            textGo.AddComponent<RectTransform>();
            quote.text = textGo.AddComponent<TextMeshPro>();
            // The text starts empty, and both fade colours are fully transparent white.
            quote.text.text = "";
            quote.textFadeColZen = Kit.Rgb(1f, 1f, 1f, 0f);
            quote.textFadeColStory = Kit.Rgb(1f, 1f, 1f, 0f);
            quote.quoteAudioEvent = "event:/Quote";
            return go;
        }

        static GameObject EpicIcon(Transform r)
        {
            // A 120 by 120 UI box holding 100 by 100 icons and a 160 by 160 glow.
            var go = Kit.Ui("EpicIcon", r, 120f, 120f);
            var icon = go.AddComponent<EpicIcon>();
            icon.menuBacking = Kit.Ui("MenuBacking", go.transform, 120f, 120f);
            Kit.Img(icon.menuBacking, Kit.Rgb(0f, 0f, 0f, 0.5f));
            icon.iconEmpty = Kit.Ui("IconEmpty", go.transform, 100f, 100f);
            Kit.Img(icon.iconEmpty, Kit.Rgb(1f, 1f, 1f, 0.3f));
            icon.iconCollected = Kit.Ui("IconCollected", go.transform, 100f, 100f);
            Kit.Img(icon.iconCollected, Color.white);
            // The colour overlay is a child of the collected icon, so changing this group's alpha
            // fades the overlay too.
            icon.iconCollectedCG = icon.iconCollected.AddComponent<CanvasGroup>();
            var overlay = Kit.Ui("ColourOverlay", icon.iconCollected.transform, 100f, 100f);
            Kit.Img(overlay, Color.white);
            icon.colorOverlayCycler = overlay.AddComponent<ColourCycler>();
            icon.colorOverlayCycler.applyTo = ColourCycler.ApplyTo.Image;
            icon.colorOverlayCycler.grad = Kit.Grad(Rainbow);
            icon.colorOverlayCycler.playbackSpeed = 0.2f;
            icon.glowRoot = Kit.Ui("IconGlow", go.transform, 160f, 160f);
            Kit.Img(icon.glowRoot, Kit.Rgb(1f, 1f, 0.8f, 0.6f));
            icon.glowRoot.AddComponent<CanvasGroup>();
            var particles = Kit.Particles("IconParticles", go.transform, false, 1.5f);
            // PFXIgnoreTimeScale is given the icon's own particle system.
            particles.gameObject.AddComponent<PFXIgnoreTimeScale>().ps = particles;
            icon.particlesRoot = particles.gameObject;
            // The scale curve eases from 0.5 to 1.
            icon.scaleAnim = AnimationCurve.EaseInOut(0f, 0.5f, 1f, 1f);
            icon.awardEpicEvent = "event:/UI/EpicAward";
            icon.awardEpicRepeatEvent = "event:/UI/EpicAwardRepeat";
            icon.awardEpicOnMainMenuEvent = "event:/UI/EpicAwardMenu";
            return go;
        }

        static UIView Letterbox(Transform r)
        {
            var go = Kit.Ui("Letterbox", r, 1080f, 1920f);
            go.AddComponent<CanvasGroup>();
            var view = go.AddComponent<ScreenFadeUIView>();
            view.viewName = "Letterbox";
            var controller = go.AddComponent<LetterboxController>();
            // Each bar is 200 tall and centred at ±860, so it reaches the edge of the 1920-tall
            // box: 860 + 100 = 960, half of 1920.
            var top = Kit.Ui("LetterboxTop", go.transform, 1080f, 200f, 0f, 860f);
            Kit.Img(top, Color.black);
            var bottom = Kit.Ui("LetterboxBottom", go.transform, 1080f, 200f, 0f, -860f);
            Kit.Img(bottom, Color.black);
            // Kit.Ui gave both bars a RectTransform, which the controller takes here.
            controller.top = top.GetComponent<RectTransform>();
            controller.bottom = bottom.GetComponent<RectTransform>();
            // Returned as the UIView whose viewName is Letterbox.
            return view;
        }
    }
}
