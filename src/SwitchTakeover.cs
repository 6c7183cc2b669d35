/*
 * Locks a settings toggle while Plugin.On is set and restores it when it is cleared. Init binds
 * the toggle once, records the label text, registers the component with SettingsMenu and runs
 * Refresh. Refresh then moves between the locked and restored states, using the applied flag so
 * the original transition, tick visibility and box colour are recorded only once per lock.
 * MakeSmiley builds a child text object once, and later locks just show or hide it. OnDestroy
 * unregisters the component.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace TrueSens
{
    // While DPI mode is on, the native "two-axis input" toggle is locked: its tick is hidden,
    // its box goes black with a smiley on it, and its label reads "You must set your DPI below".
    // Off DPI, everything is put back the way it was.
    internal sealed class SwitchTakeover : MonoBehaviour
    {
        static readonly Color Box = Color.black;
        static readonly Color Face = new Color32(181, 247, 183, 255);
        const string Note = "You must set your DPI below";

        Toggle toggle;
        TextMeshProUGUI label, smiley;

        string labelBefore;
        Selectable.Transition transitionBefore;
        Color boxBefore;
        bool tickWasOn, applied, ready;

        public void Init(Toggle t)
        {
            // This guard stops a second call from rebinding the toggle or registering the
            // component twice.
            if (ready)
                return;

            toggle = t;
            // The label is picked by a predicate on text containing "axis". It may be null, so
            // every later use checks for it.
            label = SettingsMenu.FindLabel(t.transform, s => s.Contains("axis"));
            if (label != null)
                labelBefore = label.text;

            ready = true;
            SettingsMenu.Add(this);
            Refresh();
        }

        void OnDestroy() => SettingsMenu.Remove(this);

        public void Refresh()
        {
            if (!ready || toggle == null)
                return;

            if (Plugin.On.Value)
            {
                // The values are captured only on the first Refresh of a lock. Capturing again
                // while still on would overwrite transitionBefore and boxBefore with the locked
                // values.
                if (!applied)
                {
                    applied = true;
                    transitionBefore = toggle.transition;
                    // With no transition, the disabled state applies no colour transition over the
                    // black box set below.
                    toggle.transition = Selectable.Transition.None;
                    toggle.interactable = false;

                    if (toggle.graphic != null)
                    {
                        tickWasOn = toggle.graphic.enabled;
                        toggle.graphic.enabled = false;
                    }

                    if (toggle.targetGraphic != null)
                    {
                        boxBefore = toggle.targetGraphic.color;
                        toggle.targetGraphic.color = Box;
                    }

                    MakeSmiley();
                }

                // The smiley is shown and the label text is set on every Refresh while on, not
                // only when the lock is first applied.
                if (smiley != null)
                    smiley.gameObject.SetActive(true);

                if (label != null)
                    label.text = Note;
            }
            else if (applied)
            {
                applied = false;

                toggle.interactable = true;
                toggle.transition = transitionBefore;

                if (toggle.graphic != null)
                    toggle.graphic.enabled = tickWasOn || toggle.graphic.enabled;

                if (toggle.targetGraphic != null)
                    toggle.targetGraphic.color = boxBefore;

                if (smiley != null)
                    smiley.gameObject.SetActive(false);

                if (label != null && labelBefore != null)
                    label.text = labelBefore;

                // The checked state is synced from Settings.Instance.toggleTwoAxis without firing
                // onValueChanged.
                if (Settings.Instance != null)
                    toggle.SetIsOnWithoutNotify(Settings.Instance.toggleTwoAxis);
            }
        }

        void MakeSmiley()
        {
            if (smiley != null)
                return;

            // The smiley goes under the box graphic when there is one, and otherwise under the
            // toggle's own transform cast to RectTransform.
            var parent = toggle.targetGraphic != null ? toggle.targetGraphic.rectTransform : (RectTransform) toggle.transform;

            var holder = new GameObject("TrueSens Smiley", typeof(RectTransform));
            holder.transform.SetParent(parent, false);

            smiley = holder.AddComponent<TextMeshProUGUI>();
            // Copying the label's font means the glyph check below tests the game's font. Without
            // a label, the check uses whatever font the new component starts with.
            if (label != null)
            {
                smiley.font = label.font;
                smiley.fontSharedMaterial = label.fontSharedMaterial;
                smiley.fontStyle = label.fontStyle;
            }

            smiley.color = Face;

            // If the game's font has the smiley character, use it upright.
            // If not, draw ":)" and turn it so it faces up.
            bool real = smiley.font != null && smiley.font.HasCharacter('\u263B', true, true);
            smiley.text = real ? "\u263B" : ":)";

            smiley.alignment = TextAlignmentOptions.Center;
            smiley.enableWordWrapping = false;
            smiley.enableAutoSizing = false;
            smiley.fontSize = 22f;
            smiley.raycastTarget = false;

            var rt = smiley.rectTransform;
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // The smiley stretches over the parent and then extends 8 units past each side, 1
            // below the bottom edge and 7 above the top.
            rt.offsetMin = new Vector2(-8, -1);
            rt.offsetMax = new Vector2(8, 7);

            if (!real)
                rt.localEulerAngles = new Vector3(0f, 0f, -90f);
        }
    }
}
