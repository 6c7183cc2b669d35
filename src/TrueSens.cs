/*
 * Turns a mouse DPI and a cm/360 distance into the game's look sensitivity and puts it on the
 * local player. Plugin binds the config entries in Awake and patches the controller's mouse look
 * and the KillCam's Update; SettingsMenu.Install then patches the settings rows and slider pointer
 * handling. Each matching settings row gets a Takeover component that rewrites it to show and edit
 * the config values, and dragging and typing both go through the same rounding and clamping. Any
 * config change calls SettingsMenu.RefreshAll, so every registered row applies or reverts itself,
 * and switching off also pushes the game's stored sensitivities back onto the player.
 */
using System;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using FishNet.Object;
using TMPro;

namespace TrueSens
{
    // Sensitivity from DPI and cm/360, with multipliers for aiming down sights and for
    // scopes. Aimed sensitivity follows the zoom, so a zoomed view turns in step with what
    // is on screen. The game's own sensitivity sliders are taken over while it's on and go
    // back the moment it's off. A gamepad is left to the game's own settings.
    [BepInPlugin(Guid, Name, Version)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "brarafen.straftat.truesens";
        public const string Name = "TrueSens";
        public const string Version = "1.2.6";

        internal static ManualLogSource Log;
        /// <summary>
        /// These entries are read again on every mouse-look call and menu refresh, so a change made
        /// in the config or in the menu takes effect on the next frame without caching.
        /// </summary>
        internal static ConfigEntry<bool>  On;
        internal static ConfigEntry<int>   Dpi;
        internal static ConfigEntry<float> Cm360;
        internal static ConfigEntry<float> AdsMult;
        internal static ConfigEntry<float> ScopedMult;

        // Limits of the cm/360 and multiplier settings.
        internal const float MinCm  = 1f;
        /// <summary>
        /// Set clamps every typed or dragged cm/360 into MinCm..MaxCm, and HipSens floors the value
        /// at MinCm, so a hand-edited config value of 0 can never divide by zero.
        /// </summary>
        internal const float MaxCm  = 150f;
        internal const float MinMult = 0.1f;
        internal const float MaxMult = 3f;

        // The game's sensitivity values, held while the KillCam runs on ours.
        private static bool  _swapped;
        private static float _sens, _sensX, _sensY;

        private void Awake()
        {
            Log = Logger;
            On = Config.Bind("Sensitivity", "Enabled", true,
                "Set your sensitivity from your DPI and cm/360. Off: the game's own sensitivity settings.");
            Dpi = Config.Bind("Sensitivity", "Mouse DPI", 800,
                new ConfigDescription("The DPI your mouse is set to.", new AcceptableValueRange<int>(100, 32000)));
            Cm360 = Config.Bind("Sensitivity", "cm/360", 30f,
                new ConfigDescription("How far you move your mouse, in cm, for a full turn.", new AcceptableValueRange<float>(MinCm, MaxCm)));
            AdsMult = Config.Bind("Sensitivity", "ADS Multiplier", 1f,
                new ConfigDescription("Sensitivity while aiming down sights, times the zoom scaling. 1 matches your normal aim.", new AcceptableValueRange<float>(MinMult, MaxMult)));
            ScopedMult = Config.Bind("Sensitivity", "Scoped Multiplier", 1f,
                new ConfigDescription("Sensitivity while looking through a scope, times the zoom scaling. 1 matches your normal aim.", new AcceptableValueRange<float>(MinMult, MaxMult)));
            // Switching off restores the game's values on the player right away. Switching on
            // needs no extra step, because LookPrefix overwrites the speeds on the next mouse-look
            // call.
            On.SettingChanged     += (s, e) => { if (!On.Value) Restore(); SettingsMenu.RefreshAll(); Report(); };
            Dpi.SettingChanged    += (s, e) => { SettingsMenu.RefreshAll(); Report(); };
            Cm360.SettingChanged  += (s, e) => { SettingsMenu.RefreshAll(); Report(); };
            // The multipliers do not feed HipSens, so there is nothing new to log here and only
            // the menu rows are refreshed.
            AdsMult.SettingChanged += (s, e) => SettingsMenu.RefreshAll();
            ScopedMult.SettingChanged += (s, e) => SettingsMenu.RefreshAll();

            // Before the controller's mouse look: our speeds go onto the local player.
            var harmony = new Harmony(Guid);
            // This patch is not guarded, so a missing HandleMouseLook throws out of Awake, while a
            // missing KillCam.Update only skips that pair of patches.
            harmony.Patch(AccessTools.Method(typeof(FirstPersonController), "HandleMouseLook"),
                prefix: new HarmonyMethod(typeof(Plugin), nameof(LookPrefix)));
            // The KillCam reads the game's sensitivity settings itself, so they're swapped
            // for ours while its Update runs and set back in the postfix.
            var killCam = AccessTools.Method(typeof(KillCam), "Update");
            if (killCam != null)
                harmony.Patch(killCam,
                    prefix: new HarmonyMethod(typeof(Plugin), nameof(KillCamPrefix)),
                    postfix: new HarmonyMethod(typeof(Plugin), nameof(KillCamPostfix)));

            // Wrapped so a failure while patching the menu still leaves the mouse-look and KillCam
            // patches in place.
            try { SettingsMenu.Install(harmony); }
            catch (Exception ex) { Log.LogWarning("The game's sensitivity sliders stay as they are: " + ex.Message); }
            Logger.LogInfo(Name + " " + Version + " loaded. Brarafen was here.");
            Report();
        }

        // The game sensitivity that gives a full turn over the set cm/360 at the set DPI.
        internal static float HipSens()
        {
            // Both inputs are floored, so the divisor is at least 100. Example: 30 cm at 800 dpi
            // gives 9144 / 24000 = 0.381; doubling the DPI to 1600 halves it to 0.1905.
            return 9144f / (Mathf.Max(MinCm, Cm360.Value) * Mathf.Max(100, Dpi.Value));
        }

        private static void Report()
        {
            // Nothing is logged while off, because the computed value is not in use then.
            if (!On.Value) return;
            Log.LogInfo("Sensitivity " + HipSens().ToString("0.####") + " for " +
                        Dpi.Value + " dpi at " + Cm360.Value.ToString("0.##") + " cm/360");
        }

        // How much narrower the zoomed view is than the hip view, by the tangent of half
        // the field of view. 1 when there's no zoom.
        internal static float ZoomFactor(float zoomFov, float hipFov)
        {
            // A zoom FOV that is missing, not positive, or not narrower than the hip FOV counts as
            // no zoom, so ADS never turns faster than the hip speed times its multiplier. Example:
            // zoom 40 and hip 90 give tan 20° / tan 45° ≈ 0.364 / 1 = 0.364.
            if (zoomFov <= 0f || hipFov <= 0f || zoomFov >= hipFov) return 1f;
            return Mathf.Tan(zoomFov * 0.5f * Mathf.Deg2Rad)
                 / Mathf.Tan(hipFov * 0.5f * Mathf.Deg2Rad);
        }

        /// <summary>
        /// This runs before every HandleMouseLook call, so whatever the game put into the look
        /// speeds is overwritten each frame. The IsOwner check limits it to the locally owned
        /// controller.
        /// </summary>
        private static void LookPrefix(FirstPersonController __instance)
        {
            if (!On.Value || !__instance.IsOwner) return;
            // On a gamepad the game's own sensitivity settings stay in charge.
            if (__instance.pauseManager != null && __instance.pauseManager.gamepad) return;
            float hip = HipSens();
            __instance.lookSpeedX = hip;
            __instance.lookSpeedY = hip;
            // Both aim speeds share the zoom-scaled base. Example: hip 0.381 × 0.364 ≈ 0.139, so
            // an ADS multiplier of 1.5 gives about 0.208 and a scoped multiplier of 1 leaves
            // 0.139.
            float ads = hip * ZoomFactor(__instance.zoomFOV, __instance.defaultFOV);
            // The no-scope field takes the ADS multiplier and lookSpeedAim takes the scoped one,
            // the same pairing Restore uses with the game's aim and scope settings.
            __instance.lookSpeedAimNoScope = ads * AdsMult.Value;
            __instance.lookSpeedAim = ads * ScopedMult.Value;
        }

        private static void KillCamPrefix()
        {
            if (!On.Value) return;
            var s = Settings.Instance; if (s == null) return;
            // On a gamepad the game's own sensitivity settings stay in charge.
            if (PauseManager.Instance != null && PauseManager.Instance.gamepad) return;
            _sens = s.mouseSensitivity; _sensX = s.horizontalSensitivity; _sensY = s.verticalSensitivity;
            // All three fields get the same hip value, so the KillCam turns alike whether the game
            // reads the single or the two-axis setting.
            s.mouseSensitivity = s.horizontalSensitivity = s.verticalSensitivity = HipSens();
            _swapped = true;
        }

        private static void KillCamPostfix()
        {
            if (!_swapped) return;
            // Cleared before the null check, so a missing Settings instance cannot leave a stale
            // swap that a later postfix would write back.
            _swapped = false;
            var s = Settings.Instance; if (s == null) return;
            s.mouseSensitivity = _sens; s.horizontalSensitivity = _sensX; s.verticalSensitivity = _sensY;
        }

        private static void Restore()
        {
            try
            {
                var s = Settings.Instance; if (s == null) return;
                // Every locally owned controller in the scene is reset, not only one, and an
                // exception anywhere here is logged rather than allowed to break the config change
                // handler.
                foreach (var c in GameObject.FindObjectsOfType<FirstPersonController>())
                    if (c != null && c.IsOwner)
                    {
                        // This mirrors the game's two-axis choice: with toggleTwoAxis on, each
                        // axis takes its own setting, otherwise both take the single mouse
                        // sensitivity.
                        c.lookSpeedX = s.toggleTwoAxis ? s.horizontalSensitivity : s.mouseSensitivity;
                        c.lookSpeedY = s.toggleTwoAxis ? s.verticalSensitivity   : s.mouseSensitivity;
                        c.lookSpeedAim = s.mouseAimScopeSensitivity;
                        c.lookSpeedAimNoScope = s.mouseAimSensitivity;
                    }
            }
            catch (Exception ex) { Log.LogWarning("Could not restore the game's sensitivity: " + ex.Message); }
        }
    }

    // Takes over the game's sensitivity rows in the settings menu: the mouse row shows
    // cm/360, the two aim rows the multipliers, the horizontal row the DPI and the
    // vertical row the game sensitivity that comes out of them.
    internal static class SettingsMenu
    {
        /// <summary>
        /// These references read the DisplayLoadValues bool fields that mark which setting a row
        /// stands for. KindOf and StartPrefix test them, so Install must run before any menu row
        /// starts.
        /// </summary>
        private static AccessTools.FieldRef<DisplayLoadValues, bool> sensFlag;
        private static AccessTools.FieldRef<DisplayLoadValues, bool> adsFlag;
        private static AccessTools.FieldRef<DisplayLoadValues, bool> scopedFlag;
        private static AccessTools.FieldRef<DisplayLoadValues, bool> twoAxisFlag;
        private static AccessTools.FieldRef<DisplayLoadValues, bool> xFlag;
        private static AccessTools.FieldRef<DisplayLoadValues, bool> yFlag;

        /// <summary>
        /// Rows register here from Init and leave in OnDestroy, so RefreshAll reaches every row and
        /// switch that is currently alive.
        /// </summary>
        private static readonly System.Collections.Generic.List<Takeover> live = new System.Collections.Generic.List<Takeover>();
        private static readonly System.Collections.Generic.List<SwitchTakeover> switches = new System.Collections.Generic.List<SwitchTakeover>();

        internal enum Kind { None, Cm, Ads, Scoped, Dpi, Sens }

        internal static void Install(Harmony harmony)
        {
            sensFlag    = AccessTools.FieldRefAccess<DisplayLoadValues, bool>("mouseSensitivity");
            adsFlag     = AccessTools.FieldRefAccess<DisplayLoadValues, bool>("mouseAimSensitivity");
            scopedFlag  = AccessTools.FieldRefAccess<DisplayLoadValues, bool>("mouseAimScopeSensitivity");
            twoAxisFlag = AccessTools.FieldRefAccess<DisplayLoadValues, bool>("toggleTwoAxis");
            xFlag       = AccessTools.FieldRefAccess<DisplayLoadValues, bool>("mouseXSensitivity");
            yFlag       = AccessTools.FieldRefAccess<DisplayLoadValues, bool>("mouseYSensitivity");
            harmony.Patch(
                AccessTools.Method(typeof(DisplayLoadValues), "Start"),
                prefix: new HarmonyMethod(typeof(SettingsMenu), nameof(StartPrefix)));
            // A press that lands on a slider's own figure is for typing, so it doesn't
            // move the track or start a drag. Dragging a track still works.
            var press = new HarmonyMethod(typeof(SettingsMenu), nameof(PressPrefix));
            var drag  = new HarmonyMethod(typeof(SettingsMenu), nameof(DragPrefix));
            harmony.Patch(AccessTools.Method(typeof(Slider), nameof(Slider.OnPointerDown),
                new[] { typeof(PointerEventData) }), prefix: press);
            harmony.Patch(AccessTools.Method(typeof(Slider), nameof(Slider.OnInitializePotentialDrag),
                new[] { typeof(PointerEventData) }), prefix: drag);
            harmony.Patch(AccessTools.Method(typeof(Slider), nameof(Slider.OnDrag),
                new[] { typeof(PointerEventData) }), prefix: drag);
        }

        // The slider whose figure was pressed; its track ignores the drag until the
        // mouse button is let go.
        private static Slider pressedNumber;

        private static bool PressPrefix(Slider __instance, PointerEventData eventData)
        {
            // Cleared at each press, so a block from an earlier press on a figure never outlives
            // the next click.
            pressedNumber = null;
            try
            {
                // The original handler runs unless the plugin is on and the press lands on a
                // Takeover's typeable figure. On any exception it runs too, so the slider never
                // gets stuck.
                if (eventData == null || !Plugin.On.Value) return true;
                var t = __instance.GetComponent<Takeover>();
                if (t == null || !t.OverNumber(eventData.position)) return true;
                pressedNumber = __instance;
                // Returning false skips the slider's own OnPointerDown, so the track neither jumps
                // to the click nor moves the value.
                return false;
            }
            catch { return true; }
        }

        private static bool DragPrefix(Slider __instance)
        {
            if (pressedNumber == null) return true;
            // Once the left button is up the block ends, and from then on drags reach every slider
            // again.
            if (!Input.GetMouseButton(0)) { pressedNumber = null; return true; }
            // Only the slider whose figure was pressed is held back; dragging any other slider
            // still works while the button is down.
            return pressedNumber != __instance;
        }

        private static Kind KindOf(DisplayLoadValues d)
        {
            // The first flag that is set wins, so a row with several flags set is read as the
            // earliest kind in this order.
            if (sensFlag(d))    return Kind.Cm;
            if (adsFlag(d))     return Kind.Ads;
            if (scopedFlag(d))  return Kind.Scoped;
            if (xFlag(d))       return Kind.Dpi;
            if (yFlag(d))       return Kind.Sens;
            return Kind.None;
        }

        private static bool StartPrefix(DisplayLoadValues __instance)
        {
            try
            {
                if (twoAxisFlag(__instance))
                {
                    // The two-axis switch gets its own takeover; the game's Start still runs.
                    var tg = __instance.GetComponent<Toggle>();
                    // Without a Toggle the switch is left entirely to the game.
                    if (tg == null) return true;
                    // An existing component is reused, so running Start again never adds a second
                    // takeover to the same object.
                    var st = __instance.gameObject.GetComponent<SwitchTakeover>()
                          ?? __instance.gameObject.AddComponent<SwitchTakeover>();
                    st.Init(tg);
                    return true;
                }

                Kind k = KindOf(__instance);
                if (k == Kind.None) return true;
                var s = __instance.GetComponent<Slider>();
                if (s == null) return true;
                var t = __instance.gameObject.GetComponent<Takeover>()
                     ?? __instance.gameObject.AddComponent<Takeover>();
                t.Init(k, s);
                // While on, the game's Start is skipped so it does not load its own stored value
                // into a slider now showing ours. While off, Start runs and the row stays the
                // game's until the setting changes.
                return !Plugin.On.Value;
            }
            catch (Exception ex)
            {
                Plugin.Log.LogWarning("Sensitivity setting left as it is: " + ex.Message);
                return true;
            }
        }

        internal static void RefreshAll()
        {
            // Walking backwards keeps RemoveAt from skipping an entry, and the Unity null check
            // drops rows whose objects were destroyed without OnDestroy reaching Remove.
            for (int i = live.Count - 1; i >= 0; i--)
            {
                if (live[i] == null) { live.RemoveAt(i); continue; }
                live[i].Refresh();
            }
            for (int i = switches.Count - 1; i >= 0; i--)
            {
                if (switches[i] == null) { switches.RemoveAt(i); continue; }
                switches[i].Refresh();
            }
        }

        internal static void Add(Takeover t) { if (!live.Contains(t)) live.Add(t); }
        internal static void Remove(Takeover t) { live.Remove(t); }
        internal static void Add(SwitchTakeover t) { if (!switches.Contains(t)) switches.Add(t); }
        internal static void Remove(SwitchTakeover t) { switches.Remove(t); }

        internal static string Fmt(float v, string f)
        {
            // The invariant culture always writes a dot as the decimal mark, matching the
            // characters the typed fields accept and the culture TypedValue parses with.
            return v.ToString(f, System.Globalization.CultureInfo.InvariantCulture);
        }

        internal static TextMeshProUGUI FindLabel(Transform from, Func<string, bool> match)
        {
            // The search covers the start transform and up to four ancestors, looking through
            // every child including inactive ones, so it returns the first lowercase match closest
            // to the slider, or null.
            int up = 0;
            for (var t = from; t != null && up < 5; t = t.parent, up++)
                foreach (var a in t.GetComponentsInChildren<TextMeshProUGUI>(true))
                    if (!string.IsNullOrEmpty(a.text) && match(a.text.ToLowerInvariant()))
                        return a;
            return null;
        }
    }

    /// <summary>
    /// Sits on one game settings row. Init records the row's slider limits, heading and figure;
    /// Refresh then calls Apply or Revert. Apply shows the config value and routes drags and typing
    /// into Set, and Revert puts back what Init and Apply saved.
    /// </summary>
    internal sealed class Takeover : MonoBehaviour
    {
        private SettingsMenu.Kind            kind;
        private Slider                       slider;
        private TextMeshProUGUI              label;
        private TextMeshProUGUI              value;
        private ChangeTextValue              gameText;

        /// <summary>
        /// Captured before any change so Revert can put the slider limits, rounding and heading
        /// back exactly.
        /// </summary>
        private string  labelBefore;
        private float   minBefore, maxBefore;
        private bool    wholeBefore;
        /// <summary>
        /// ready marks a finished Init, applied marks that the row currently shows our values, and
        /// busy makes Slid ignore value changes raised while Refresh adjusts the slider.
        /// </summary>
        private bool    applied, ready, busy;
        private TypeIn  typing;
        private Vector2 labelPos, labelSize, valuePos, valueSize;
        private bool    moved;
        private TextAlignmentOptions alignBefore;
        private readonly System.Collections.Generic.List<Graphic> hidden = new System.Collections.Generic.List<Graphic>();

        /// <summary>
        /// Fixed spots for a heading and figure that share one line on a trackless row; the old
        /// positions and sizes go into labelPos and its neighbours first.
        /// </summary>
        private const float LabelX = -13.7f;
        private const float ValueX = 148.5f;
        private const float LabelY = 17.1f;
        private const float ValueY = 14.6f;

        /// <summary>
        /// Only cm/360 and the two multipliers have a draggable range. DPI and the computed
        /// sensitivity are shown as text only.
        /// </summary>
        private bool HasSlider { get { return kind == SettingsMenu.Kind.Cm || kind == SettingsMenu.Kind.Ads || kind == SettingsMenu.Kind.Scoped; } }
        /// <summary>
        /// The computed game sensitivity follows from DPI and cm/360, so it can only be read, never
        /// typed.
        /// </summary>
        private bool Typeable  { get { return kind != SettingsMenu.Kind.Sens; } }

        public void Init(SettingsMenu.Kind k, Slider s)
        {
            // A second StartPrefix on the same object reuses the component, and this guard stops
            // it from adding listeners and a TypeIn again.
            if (ready) return;
            kind = k; slider = s;
            minBefore = s.minValue; maxBefore = s.maxValue; wholeBefore = s.wholeNumbers;
            var g = s.GetComponentInParent<ChangeTextValue>();
            if (g != null)
            {
                gameText = g;
                // The figure is read from the game component's textMesh field by reflection,
                // falling back to its first TextMeshPro child, inactive ones included.
                value = Traverse.Create(g).Field("textMesh")
                              .GetValue<TextMeshProUGUI>() ?? g.GetComponentInChildren<TextMeshProUGUI>(true);
            }
            label = SettingsMenu.FindLabel(s.transform.parent, IsLabel);
            if (label != null) labelBefore = label.text;

            // Added through AddListener, so this listener is not persistent and stays on when
            // Apply turns the game's persistent listeners off.
            s.onValueChanged.AddListener(Slid);

            // The figure beside the track, underlined to say you can type there.
            if (value != null && Typeable)
            {
                value.raycastTarget = true;
                typing = value.gameObject.AddComponent<TypeIn>();
                // DPI accepts only digits, while cm/360 and the multipliers also accept a decimal
                // point.
                typing.Setup(value,
                    kind == SettingsMenu.Kind.Dpi ? "0123456789" : "0123456789.",
                    ShowValue, TypedValue);
            }
            ready = true;
            SettingsMenu.Add(this);
            // Brings the row into line with the current On state straight away, as the game's
            // Start has just been skipped or run.
            Refresh();
        }

        /// <summary>
        /// Unregisters the row so RefreshAll no longer holds it.
        /// </summary>
        private void OnDestroy() { SettingsMenu.Remove(this); }

        // True when a screen point is on this slider's own figure.
        public bool OverNumber(Vector2 screen) { return typing != null && typing.Over(screen); }

        // The game's row headings, matched by their words.
        private bool IsLabel(string s)
        {
            // The text arrives lowercased from FindLabel. Example: "Mouse Aim Sensitivity"
            // contains "aim", so it matches the ADS row but not the cm/360 row, which would take
            // "Mouse Sensitivity".
            if (!s.Contains("sensitivity")) return false;
            switch (kind)
            {
                case SettingsMenu.Kind.Cm:
                    return s.Contains("mouse") && !s.Contains("aim") && !s.Contains("sniper");
                case SettingsMenu.Kind.Ads:
                    return s.Contains("aim") && !s.Contains("sniper");
                case SettingsMenu.Kind.Scoped:
                    return s.Contains("sniper") || s.Contains("scope");
                case SettingsMenu.Kind.Dpi:
                    return s.Contains("horizontal");
                default:
                    return s.Contains("vertical");
            }
        }

        private string Title()
        {
            switch (kind)
            {
                case SettingsMenu.Kind.Cm:     return "cm/360";
                case SettingsMenu.Kind.Ads:    return "ADS Multiplier";
                case SettingsMenu.Kind.Scoped: return "Scoped Multiplier";
                case SettingsMenu.Kind.Dpi:    return "Mouse DPI";
                default:                       return "Game Sensitivity";
            }
        }

        public void Refresh()
        {
            if (!ready || slider == null) return;
            busy = true;
            // busy is cleared in finally, so an exception in Apply or Revert cannot leave Slid
            // ignoring the user for good.
            try { if (Plugin.On.Value) Apply(); else Revert(); }
            finally { busy = false; }
        }

        private void Apply()
        {
            // Listeners and the game's text updater are switched off only on the first Apply after
            // a Revert, because Revert is the only place that turns them back on.
            if (!applied)
            {
                // Nothing they do to their own slider changes our number.
                for (int i = 0; i < slider.onValueChanged.GetPersistentEventCount(); i++)
                    slider.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.Off);
                if (gameText != null) gameText.enabled = false;
                applied = true;
            }
            if (HasSlider)
            {
                slider.wholeNumbers = false;
                // The cm/360 slider runs to 100; larger values can be typed in.
                if (kind == SettingsMenu.Kind.Cm)
                {
                    slider.minValue = Plugin.MinCm;
                    slider.maxValue = 100f;
                }
                else
                {
                    slider.minValue = Plugin.MinMult;
                    slider.maxValue = Plugin.MaxMult;
                }
                // Set without notify so showing our value never calls Slid or the game's
                // listeners.
                slider.SetValueWithoutNotify(Current());
            }
            // Rows without a setting to drag lose their track graphics and can't be used.
            else if (hidden.Count == 0)
            {
                slider.interactable = false;
                foreach (var g in slider.GetComponentsInChildren<Graphic>(true))
                    if (g.enabled && !(g is TMP_Text)) { g.enabled = false; hidden.Add(g); }
            }
            // Rows without a track put their heading and figure on one line.
            if (!HasSlider && !moved && label != null && value != null)
            {
                moved = true;
                var lr = label.rectTransform;
                var vr = value.rectTransform;
                labelPos = lr.anchoredPosition; labelSize = lr.sizeDelta;
                valuePos = vr.anchoredPosition; valueSize = vr.sizeDelta;
                lr.anchoredPosition = new Vector2(LabelX, LabelY);
                lr.sizeDelta = new Vector2(302.5f, 19.9f);
                vr.anchoredPosition = new Vector2(ValueX, ValueY);
                vr.sizeDelta = new Vector2(50.3f, 28.6f);
                alignBefore = value.alignment;
                if (kind == SettingsMenu.Kind.Dpi)
                {
                    // The DPI figure sits right after its heading.
                    value.alignment = TextAlignmentOptions.MidlineLeft;
                    // The label's left edge is its local x minus pivot × width. Example: a left
                    // edge of -150 and a title 90 wide put the figure's left edge at -46, so with
                    // pivot 0.5 and width 50.3 its centre lands at -20.85.
                    float left = lr.localPosition.x - lr.pivot.x * lr.rect.width;
                    float width = label.GetPreferredValues(Title()).x;
                    var p = vr.localPosition;
                    vr.localPosition = new Vector3(left + width + 14f + vr.pivot.x * vr.rect.width, p.y, p.z);
                }
            }
            if (label != null) label.text = Title();
            // Don't take the field while they're typing in it, or the text is snatched.
            if (value != null && (typing == null || !typing.Editing)) value.text = ShowValue();
        }

        private void Revert()
        {
            // Only a row that was applied has anything to undo, so reverting twice or reverting a
            // row that was never applied does nothing.
            if (!applied) return;
            applied = false;
            foreach (var g in hidden) if (g != null) g.enabled = true;
            hidden.Clear();
            if (moved)
            {
                moved = false;
                label.rectTransform.anchoredPosition = labelPos;
                label.rectTransform.sizeDelta = labelSize;
                value.rectTransform.anchoredPosition = valuePos;
                value.rectTransform.sizeDelta = valueSize;
                value.alignment = alignBefore;
            }
            slider.interactable = true;
            slider.minValue = minBefore; slider.maxValue = maxBefore; slider.wholeNumbers = wholeBefore;
            // The game's stored value for this row comes back under PrefKey; if nothing is stored,
            // the slider keeps whatever value it has after the limits were reset.
            slider.SetValueWithoutNotify(PlayerPrefs.GetFloat(PrefKey(), slider.value));
            // The game's listeners come back only now, so the clamp above can't save over its value.
            for (int i = 0; i < slider.onValueChanged.GetPersistentEventCount(); i++)
                slider.onValueChanged.SetPersistentListenerState(i, UnityEventCallState.RuntimeOnly);
            if (label != null && labelBefore != null) label.text = labelBefore;
            // ChangeIntValue is called on the game's own component so its figure shows the
            // restored slider value again.
            if (gameText != null) { gameText.enabled = true; gameText.ChangeIntValue(slider); }
        }

        private string PrefKey()
        {
            // These keys match the DisplayLoadValues flag names that KindOf uses to pick the row's
            // kind.
            switch (kind)
            {
                case SettingsMenu.Kind.Cm:     return "mouseSensitivity";
                case SettingsMenu.Kind.Ads:    return "mouseAimSensitivity";
                case SettingsMenu.Kind.Scoped: return "mouseAimScopeSensitivity";
                case SettingsMenu.Kind.Dpi:    return "mouseXSensitivity";
                default:                       return "mouseYSensitivity";
            }
        }

        private float Current()
        {
            switch (kind)
            {
                case SettingsMenu.Kind.Cm:     return Plugin.Cm360.Value;
                case SettingsMenu.Kind.Ads:    return Plugin.AdsMult.Value;
                case SettingsMenu.Kind.Scoped: return Plugin.ScopedMult.Value;
                case SettingsMenu.Kind.Dpi:    return Plugin.Dpi.Value;
                // The Sens row shows the value worked out from DPI and cm/360, not a stored
                // setting.
                default:                       return Plugin.HipSens();
            }
        }

        // Used both when they drag the slider and when they type a number in, so a
        // typed 999 lands on 150 the same way a dragged 999 would.
        private void Set(float v)
        {
            switch (kind)
            {
                // cm/360 is rounded to 0.1 and the multipliers to 0.01 before clamping. Example:
                // 33.37 becomes 33.4, and 1.234 becomes 1.23.
                case SettingsMenu.Kind.Cm:     Plugin.Cm360.Value     = Mathf.Clamp(Mathf.Round(v * 10f) / 10f, Plugin.MinCm, Plugin.MaxCm); break;
                case SettingsMenu.Kind.Ads:    Plugin.AdsMult.Value   = Mathf.Clamp(Mathf.Round(v * 100f) / 100f, Plugin.MinMult, Plugin.MaxMult); break;
                case SettingsMenu.Kind.Scoped: Plugin.ScopedMult.Value = Mathf.Clamp(Mathf.Round(v * 100f) / 100f, Plugin.MinMult, Plugin.MaxMult); break;
                // DPI rounds to the nearest integer within 100..32000, so 1600.6 becomes 1601 and
                // 50 becomes 100. The Sens kind has no case, so a value for it changes nothing.
                case SettingsMenu.Kind.Dpi:    Plugin.Dpi.Value       = Mathf.Clamp(Mathf.RoundToInt(v), 100, 32000); break;
            }
        }

        private void Slid(float v)
        {
            // Changes are ignored while Refresh is adjusting the slider, while the game owns the
            // row, or on rows whose track is hidden.
            if (busy || !applied || !HasSlider) return;
            Set(v);
        }

        // Underlined where the figure can be typed in.
        private string ShowValue()
        {
            string t;
            switch (kind)
            {
                case SettingsMenu.Kind.Cm:     t = SettingsMenu.Fmt(Plugin.Cm360.Value, "0.0"); break;
                case SettingsMenu.Kind.Dpi:    t = Plugin.Dpi.Value.ToString(System.Globalization.CultureInfo.InvariantCulture); break;
                // Returned without the underline because this row cannot be typed in. Example: 30
                // cm at 800 dpi shows 0.381.
                case SettingsMenu.Kind.Sens:   return SettingsMenu.Fmt(Plugin.HipSens(), "0.###");
                // The multipliers always show two decimals, so 1 appears as 1.00; cm/360 shows one
                // decimal, so 30 appears as 30.0.
                default:                       t = SettingsMenu.Fmt(Current(), "0.00"); break;
            }
            return "<u>" + t + "</u>";
        }

        private bool TypedValue(string text)
        {
            float v;
            // Text that does not parse, such as "1.2.3" or an empty string, returns false and
            // leaves every setting unchanged.
            if (!float.TryParse(text,
                    System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.InvariantCulture, out v))
                return false;
            Set(v);
            return true;
        }
    }
}
