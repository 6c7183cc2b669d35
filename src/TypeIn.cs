/*
 * Turns a TextMeshProUGUI number into an inline editor, with Update polling the mouse and keyboard
 * each frame. Setup must be called first to supply the text, the accepted characters, a function
 * giving the display string and a commit callback. A click over the text starts editing and shows
 * the current value highlighted, and the first typed character replaces it. Finish restores
 * auto-sizing, redraws from the display function and calls commit only when something was typed
 * and kept. Hiding the text, disabling the component or turning Plugin.On off cancels an edit.
 */
using System;
using TMPro;
using UnityEngine;

namespace TrueSens
{
    // Click the shown number and it turns into a highlighted box you type a new number into.
    // Enter or clicking away keeps it, Escape drops it.
    internal sealed class TypeIn : MonoBehaviour
    {
        TextMeshProUGUI text;
        string allowed, typed = "";
        Func<string> show;
        Func<string, bool> commit;
        bool editing, fresh, autoSized;

        public void Setup(TextMeshProUGUI t, string chars, Func<string> shown, Func<string, bool> typedIn)
        {
            text = t;
            allowed = chars;
            show = shown;
            commit = typedIn;
        }

        public bool Editing => editing;

        bool Over()
        {
            return Over(Input.mousePosition);
        }

        public bool Over(Vector2 screen)
        {
            if (text == null || !text.isActiveAndEnabled)
                return false;

            var canvas = text.canvas;
            // Overlay canvases convert screen points with a null camera, while the other render
            // modes use the canvas's world camera.
            var cam = canvas != null && canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
            var rt = text.rectTransform;

            if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(rt, screen, cam, out var local))
                return false;

            var r = rt.rect;
            // The hit area follows the rendered text, which can be wider than its rect, and is
            // measured leftward from the rect's right edge. For example, with a rect width of 40
            // and a preferred width of 60, x counts from xMax-70 to xMax+10.
            float width = Mathf.Max(r.width, text.preferredWidth);

            // Because && binds tighter than ||, a point counts if it is inside the padded band (6
            // above and below) or inside the rect itself.
            return local.y >= r.yMin - 6 && local.y <= r.yMax + 6 &&
                   local.x >= r.xMax - width - 10 && local.x <= r.xMax + 10 || r.Contains(local);
        }

        void Update()
        {
            if (text == null || !text.isActiveAndEnabled || !Plugin.On.Value)
            {
                if (editing)
                    Finish(false);

                return;
            }

            bool click = Input.GetMouseButtonDown(0);

            if (!editing)
            {
                if (click && Over())
                {
                    editing = true;
                    fresh = true;
                    typed = "";
                    HoldSize();
                    Draw();
                }

                return;
            }

            // While editing, a click away from the text keeps the entry.
            if (click && !Over())
            {
                Finish(true);
                return;
            }

            if (Input.GetKeyDown(KeyCode.Escape))
            {
                Finish(false);
                return;
            }

            string input = Input.inputString;
            if (input.Length == 0)
                return;

            foreach (char c in input)
            {
                // fresh means nothing has been typed since the click. The first character other
                // than Enter clears typed, so pressing Enter straight away finishes without
                // committing.
                if (fresh && c != '\n' && c != '\r')
                {
                    fresh = false;
                    typed = "";
                }

                if (c == '\b')
                {
                    if (typed.Length > 0)
                        typed = typed.Substring(0, typed.Length - 1);

                    continue;
                }

                if (c == '\n' || c == '\r')
                {
                    Finish(true);
                    return;
                }

                // A comma counts as a decimal point, under the same rules as a typed '.'.
                char key = c == ',' ? '.' : c;

                // A character is added only if it is allowed, if fewer than 7 characters have been
                // typed and if it is not a second decimal point. For example, typing 1.2.3 gives
                // 1.23.
                if (allowed.IndexOf(key) >= 0 && typed.Length < 7 && (key != '.' || typed.IndexOf('.') < 0))
                    typed += key;
            }

            Draw();
        }

        void Draw()
        {
            // The highlight uses the text's own RGB with alpha 0x40, which is about a quarter
            // opaque.
            string before = "<mark=#" + ColorUtility.ToHtmlStringRGB(text.color) + "40>";
            // After typing, the digits are underlined. When the entry is empty, a non-breaking
            // space still gives the underline something to mark.
            text.text = fresh ? before + show() + "</mark>" : before + "<u>" + (typed.Length > 0 ? typed : "\u00a0") + "</u></mark>";
        }

        void HoldSize()
        {
            // Auto-sizing is frozen at its current size while editing so the value does not resize
            // as characters change. autoSized tells Finish to turn it back on.
            if (!text.enableAutoSizing)
                return;

            float size = text.fontSize;
            text.enableAutoSizing = false;
            text.fontSize = size;
            autoSized = true;
        }

        void Finish(bool keep)
        {
            editing = false;

            // Nothing is committed when the edit is cancelled, when it is still fresh, or when
            // backspace has emptied the entry.
            if (keep && !fresh && typed.Length > 0)
                commit(typed);

            fresh = false;

            if (autoSized)
            {
                autoSized = false;
                text.enableAutoSizing = true;
            }

            // The display is rebuilt from show() after every finish, whether the entry was kept or
            // not.
            text.text = show();
        }

        void OnDisable()
        {
            if (editing)
                Finish(false);
        }
    }
}
