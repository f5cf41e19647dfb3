/*
 * Assembles the whole playable scene from code. Build makes the prefabs, creates each manager
 * under an inactive root, fills in its references and settings, builds the UI, and finally
 * activates the roots from one fixed list. The helpers EndSequence and TouchFx return their
 * component and hand back the root to wake later through an out parameter; Background returns its
 * root directly. Nothing they make wakes early. The Oracle's text data is read from CSV files in a
 * Data folder beside the program.
 */
using System;
using System.Collections.Generic;
using System.IO;
using EZ_Pooling;
using FMODUnity;
using UnityEngine;
using Utilities;

namespace Player
{
    // The main scene: managers, camera, pools, end sequence, touch effects, water and the UI.
    // Every root is filled in while inactive, then the roots are woken in an order that lets each
    // Awake find what it needs (GameManager before the pools, whose preloaded waypoints report to it).
    public static class MainScene
    {
        /// <summary>
        /// The orthographic size is the half-height, so the camera shows 10 units top to bottom and
        /// 10 × 1080 / 1920 = 5.625 units across on the fixed screen.
        /// </summary>
        public const float CameraSize = 5f;

        public static void Build()
        {
            // Prefabs come first because most of the roots below take references to them.
            Prefabs prefabs = Prefabs.Build();

            GameObject gmGo = Kit.Root("GameManager");
            var gm = gmGo.AddComponent<GameManager>();

            GameObject infoGo = Kit.Root("GameInfo");
            infoGo.AddComponent<GameInfo>();

            GameObject oracleGo = Kit.Root("Oracle");
            var oracle = oracleGo.AddComponent<Oracle>();
            oracle.regretsCSV = Csv("Regrets.csv");
            oracle.epicRegretsCSV = Csv("EpicRegrets.csv");
            oracle.quotesCSV = Csv("Quotes.csv");

            GameObject targetGo = Kit.Root("CameraTarget");
            var target = targetGo.AddComponent<Rigidbody2D>();
            // Force camSpeed settles at camSpeed / 4 (force / (mass * drag)), slower than the idle flock.
            target.mass = 1f;
            target.drag = 4f;

            GameObject camGo = Kit.Root("Main Camera");
            camGo.tag = "MainCamera";
            // A z of -10 puts the camera in front of the 2D scene, which sits at z 0.
            camGo.transform.position = new Vector3(0f, 0f, -10f);
            var cam = camGo.AddComponent<Camera>();
            cam.orthographic = true;
            cam.orthographicSize = CameraSize;
            var camController = camGo.AddComponent<CameraController>();
            camController.cam = cam;
            camController.cameraTarget = target;
            camController.defaultTransitionTime = 1f;
            camController.zenClearColor = Kit.Rgb(0.2f, 0.35f, 0.45f);
            camController.storyClearColor = Kit.Rgb(0.15f, 0.25f, 0.4f);
            // The camera starts with the story colour before its controller wakes.
            cam.backgroundColor = camController.storyClearColor;

            GameObject levelGo = Kit.Root("LevelBuilder");
            var level = levelGo.AddComponent<LevelBuilder>();
            // Two story layouts and one zen layout, taken from Layouts, which Game.Start registers
            // before Build runs.
            level.storyLayouts = new List<SceneField> { Layouts.Story1, Layouts.Story2 };
            level.zenLayout = Layouts.Zen;
            level.personSmallRef = prefabs.personSmall;
            level.personMediumRef = prefabs.personMedium;
            level.personLargeRef = prefabs.personLarge;
            level.quoteRef = prefabs.quote;

            GameObject poolGo = Kit.Root("PoolManager");
            var pool = poolGo.AddComponent<EZ_PoolManager>();
            pool.preloadedPools.Add(new EZ_PoolSettings { prefab = prefabs.waypoint.transform, preloadAmount = 300 });

            EndSequenceManager endSequence = EndSequence(out GameObject endGo);
            TouchFX touchFX = TouchFx(out GameObject touchGo);
            GameObject background = Background();

            GameObject audioGo = Kit.Root("GameManagerAudio");
            var audio = audioGo.AddComponent<GameManagerAudio>();
            audio.metronomeEvent = "event:/Music/Metronome";
            audio.endSequenceMusicEvent = "event:/Music/EndSequence";
            // The mute snapshot emitter is a child of the audio root, so it wakes with that root.
            audio.disableAudioEmitter = Kit.Go("MuteSnapshot", audioGo.transform).AddComponent<StudioEventEmitter>();
            audio.disableAudioEmitter.Event = "snapshot:/Mute";

            // The UI is built after the other roots so that its metronome and fader can be wired
            // into the audio and the camera controller.
            Ui ui = Ui.Build(prefabs, gm);
            audio.metronome = ui.metronome;
            camController.faderCG = ui.fader;

            // GameManager's references are filled in last, once everything it points to exists,
            // and still before any root wakes.
            gm.cam = cam;
            gm.levelBuilder = level;
            gm.menuController = ui.menu;
            gm.endSequenceManager = endSequence;
            gm.touchFX = touchFX;
            gm.birdRef = prefabs.bird.transform;
            gm.waypointRef = prefabs.waypoint.transform;
            gm.waypointChainRef = prefabs.waypointChain.transform;
            gm.zenPickupRef = prefabs.zenPickup.transform;

            // Each SetActive wakes that root's scripts at once, so the array order is the Awake
            // order. The Prefabs root is not in the list and stays inactive.
            foreach (GameObject go in new[]
            {
                gmGo, infoGo, oracleGo, audioGo, targetGo, camGo, levelGo, poolGo, endGo, touchGo, background, ui.canvas
            })
            {
                go.SetActive(true);
            }
        }

        static TextAsset Csv(string file)
        {
            // Files are read from Data under the program's base directory, not the working
            // directory; a missing file throws during Build.
            return new TextAsset(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Data", file)));
        }

        static EndSequenceManager EndSequence(out GameObject go)
        {
            go = Kit.Root("EndSequence");
            Transform t = go.transform;
            var end = go.AddComponent<EndSequenceManager>();
            end.endSequenceStartEvent = "event:/EndSequence/Start";
            end.focalPoint = Kit.Go("FocalPoint", t).transform;
            // The two spawn corners sit at (-2, -3) and (2, 3), marking out a 4 by 6 box around
            // the end root.
            end.birdSpawnRegionBL = Kit.Go("BirdSpawnRegionBL", t, -2f, -3f).transform;
            end.birdSpawnRegionTR = Kit.Go("BirdSpawnRegionTR", t, 2f, 3f).transform;

            end.overlay = Kit.Sprite("Overlay", t, Kit.Rgb(0f, 0f, 0f, 0.7f)).gameObject;
            SpriteRenderer spot = Kit.Sprite("Spotlight", t, Kit.Rgb(1f, 1f, 0.85f, 0.5f));
            var rotator = spot.gameObject.AddComponent<Rotator>();
            rotator.speed = 10f;
            end.spotlight = spot.gameObject;
            // The nudge curve reads 1, rises to 1.2 at the middle and returns to 1.
            end.nudgeCurve = Kit.Bump(1f, 1.2f, 1f);
            end.nudgeDelay = 1f;

            end.skyRoot = Kit.Go("Sky", t);
            // cloudX and cloudY are read in pairs, so both arrays must keep the same length.
            float[] cloudX = { -1.5f, 1.8f, -0.5f };
            float[] cloudY = { 3f, 0f, -3.5f };
            for (int i = 0; i < cloudX.Length; i++)
            {
                SpriteRenderer sr = Kit.Sprite("Cloud", end.skyRoot.transform, Color.white, cloudX[i], cloudY[i]);
                var cloud = sr.gameObject.AddComponent<SmartCloud>();
                cloud.colFull = Kit.Rgb(1f, 1f, 1f, 0.8f);
                cloud.colFaded = Kit.Rgb(1f, 1f, 1f, 0.3f);
                // Each cloud gets two blank sprites of its own.
                cloud.cloudSprites = new List<Sprite> { new Sprite(), new Sprite() };
                sr.gameObject.AddComponent<FauxParallax>();
            }

            // One closed loop: eight points on a circle, the first repeated at the end.
            GameObject loop = Kit.Go("EndWaypoints", t, 0f, 0.5f);
            var rebuilder = loop.AddComponent<WaypointRebuilder>();
            var points = new List<Transform>();
            for (int i = 0; i < 8; i++)
            {
                // Angles step by pi/4, which is 45 degrees, on a radius of 2 around a point 0.5
                // above the root; EndWaypoint3 lands at about (0, 2) local.
                float a = i * Mathf.PI / 4f;
                points.Add(Kit.Go("EndWaypoint" + (i + 1), loop.transform, 2f * Mathf.Cos(a), 2f * Mathf.Sin(a)).transform);
            }
            // Adding the first transform again closes the loop without a ninth object, so the list
            // holds 9 entries for 8 points.
            points.Add(points[0]);
            rebuilder.waypointLists = new List<WaypointRebuilder.WaypointList>
            {
                new WaypointRebuilder.WaypointList { reverseOrder = false, waypoints = points }
            };
            // The rebuilder starts disabled, and the end manager keeps the reference.
            rebuilder.enabled = false;
            end.waypointRebuilder = rebuilder;
            return end;
        }

        static TouchFX TouchFx(out GameObject go)
        {
            go = Kit.Root("TouchFX");
            Transform t = go.transform;
            var fx = go.AddComponent<TouchFX>();
            // All four particle systems take Kit's defaults: looping, with a one-second duration.
            fx.wind = Kit.Particles("Wind", t);
            fx.glint = Kit.Particles("Glint", t);
            fx.glintTouch = Kit.Particles("GlintTouch", t);
            fx.sparks = Kit.Particles("Sparks", t);
            fx.trailParticles = Kit.Go("TrailParticles", t).transform;
            // Both glows start fully transparent, and each gets its own colour cycler at a
            // different speed.
            fx.glowBigSprite = Kit.Sprite("GlowBig", t, Kit.Rgb(1f, 1f, 1f, 0f));
            fx.glowBigCycler = Cycler(fx.glowBigSprite, 0.3f);
            fx.glowBigT = fx.glowBigSprite.transform;
            fx.glowSprite = Kit.Sprite("Glow", t, Kit.Rgb(1f, 1f, 1f, 0f));
            fx.glowCycler = Cycler(fx.glowSprite, 0.6f);
            fx.glowT = fx.glowSprite.transform;
            fx.trailParticlesLerp = 0.3f;
            fx.glowBigLerp = 0.15f;
            fx.glowLerp = 0.25f;
            return fx;
        }

        static ColourCycler Cycler(SpriteRenderer sr, float speed)
        {
            // The gradient goes light blue to warm to light blue, so its two ends match.
            var cycler = sr.gameObject.AddComponent<ColourCycler>();
            cycler.applyTo = ColourCycler.ApplyTo.Sprite;
            cycler.grad = Kit.Grad(Kit.Rgb(0.7f, 0.9f, 1f, 0.8f), Kit.Rgb(1f, 0.9f, 0.7f, 0.8f), Kit.Rgb(0.7f, 0.9f, 1f, 0.8f));
            cycler.playbackSpeed = speed;
            return cycler;
        }

        static GameObject Background()
        {
            GameObject go = Kit.Root("Background");
            go.AddComponent<FollowCamera>();
            GameObject water = Kit.Go("Water", go.transform);
            // The water gets a new material named Water with a blue tint.
            water.AddComponent<MeshRenderer>().sharedMaterial = Kit.Mat("Water", Kit.Rgb(0.2f, 0.4f, 0.6f));
            var scroller = water.AddComponent<TextureScroller>();
            scroller.scrollSpeedY = -0.02f;
            Kit.Sprite("WaterTint", go.transform, Kit.Rgb(0.1f, 0.2f, 0.4f, 0.3f)).gameObject.AddComponent<WaterTint>();
            return go;
        }
    }
}
