/*
 * Keeps scene construction short. Each builder makes a GameObject, parents it if a parent is
 * given, adds one component with a few settings and returns it, so calls nest to form object
 * trees. Only Root changes the active state; any other new object is active itself but stays
 * asleep while a parent is inactive.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Player
{
    // Small builders for scene objects written as code: plain objects, UI objects, buttons, texts,
    // particles, gradients and curves.
    public static class Kit
    {
        public static GameObject Go(string name, Transform parent, float x = 0f, float y = 0f)
        {
            var go = new GameObject(name);
            if (parent != null)
            {
                // With worldPositionStays false, the position set below is relative to the parent.
                go.transform.SetParent(parent, false);
            }
            // z is always 0; x and y are local units.
            go.transform.localPosition = new Vector3(x, y, 0f);
            return go;
        }

        // A root object kept inactive while it is filled in, so no script wakes before its fields are set.
        public static GameObject Root(string name)
        {
            var go = new GameObject(name);
            go.SetActive(false);
            return go;
        }

        public static GameObject Ui(string name, Transform parent, float w = 100f, float h = 100f, float x = 0f, float y = 0f)
        {
            var go = new GameObject(name);
            // The RectTransform replaces the plain Transform before parenting. Size and anchored
            // position are set afterwards, so they are in the parent's units, by default a 100 by
            // 100 box at the anchor.
            var rect = go.AddComponent<RectTransform>();
            if (parent != null)
            {
                go.transform.SetParent(parent, false);
            }
            rect.sizeDelta = new Vector2(w, h);
            rect.anchoredPosition = new Vector2(x, y);
            return go;
        }

        public static Image Img(GameObject go, Color color)
        {
            var image = go.AddComponent<Image>();
            image.color = color;
            return image;
        }

        public static CanvasGroup Group(string name, Transform parent, float w = 100f, float h = 100f, float x = 0f, float y = 0f)
        {
            return Ui(name, parent, w, h, x, y).AddComponent<CanvasGroup>();
        }

        public static Button Btn(string name, Transform parent, UnityAction onClick, string label = null)
        {
            // Buttons are always 200 by 80 at the anchor; the white Image becomes the target
            // graphic that Game.TakesRaycasts inspects.
            var go = Ui(name, parent, 200f, 80f);
            var button = go.AddComponent<Button>();
            button.targetGraphic = Img(go, Color.white);
            if (onClick != null)
            {
                button.onClick.AddListener(onClick);
            }
            if (label != null)
            {
                // The label is a child named after the button plus "Label", so a button "Play"
                // gets a text "PlayLabel".
                Label(name + "Label", go.transform, label);
            }
            return button;
        }

        public static TextMeshProUGUI Label(string name, Transform parent, string text)
        {
            // Labels are 400 by 60 boxes at the parent's anchor.
            var t = Ui(name, parent, 400f, 60f).AddComponent<TextMeshProUGUI>();
            t.text = text;
            return t;
        }

        public static ParticleSystem Particles(string name, Transform parent, bool loop = true, float duration = 1f)
        {
            var ps = Go(name, parent).AddComponent<ParticleSystem>();
            // The main module passes its setters straight to the system, so loop and duration take
            // effect without being assigned back.
            var main = ps.main;
            main.loop = loop;
            main.duration = duration;
            return ps;
        }

        public static SpriteRenderer Sprite(string name, Transform parent, Color color, float x = 0f, float y = 0f)
        {
            var sr = Go(name, parent, x, y).AddComponent<SpriteRenderer>();
            // Each renderer gets its own new blank Sprite, and only the colour tells them apart.
            sr.sprite = new Sprite();
            sr.color = color;
            return sr;
        }

        public static Material Mat(string name, Color tint)
        {
            var mat = new Material();
            mat.name = name;
            // The tint is stored under _TintColor; nothing else is set on the material.
            mat.SetColor("_TintColor", tint);
            return mat;
        }

        // Colours spread evenly from 0 to 1, full alpha.
        public static Gradient Grad(params Color[] colors)
        {
            var keys = new GradientColorKey[colors.Length];
            for (int i = 0; i < colors.Length; i++)
            {
                // Keys sit at i / (n - 1), so three colours go to 0, 0.5 and 1, and a single
                // colour sits at 0 without dividing. The alpha of the colours is not used, because
                // only the alpha keys set transparency.
                keys[i] = new GradientColorKey(colors[i], colors.Length == 1 ? 0f : i / (float)(colors.Length - 1));
            }
            var g = new Gradient();
            g.SetKeys(keys, new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            return g;
        }

        public static Color Rgb(float r, float g, float b, float a = 1f)
        {
            return new Color(r, g, b, a);
        }

        // A bump: start, peak at the middle, back to the end value.
        public static AnimationCurve Bump(float start, float peak, float end)
        {
            // For example, Bump(1, 1.3, 1) reads 1 at time 0, 1.3 at 0.5 and 1 at 1.
            return new AnimationCurve(new Keyframe(0f, start), new Keyframe(0.5f, peak), new Keyframe(1f, end));
        }
    }
}
