// The host's part, which BepInEx and the game play: BepInEx's chain loader puts the plug-in on a
// GameObject, the game sets up a match and its settings menu, and runs its frames.
using System;
using System.Linq;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static class Host
{
    // Each settings row: its heading, and the DisplayLoadValues flag that says which setting it is.
    static readonly string[][] Rows =
    {
        new[] { "Mouse Sensitivity", "mouseSensitivity" },
        new[] { "Mouse Aim Sensitivity", "mouseAimSensitivity" },
        new[] { "Sniper Scope Sensitivity", "mouseAimScopeSensitivity" },
        new[] { "Horizontal Sensitivity", "mouseXSensitivity" },
        new[] { "Vertical Sensitivity", "mouseYSensitivity" },
        new[] { "Toggle Two Axis", "toggleTwoAxis" },
    };

    // The game's font, here without a ☻.
    public static readonly TMP_FontAsset Font = new TMP_FontAsset();

    public static void LoadPlugin() { new GameObject("BepInEx_Manager").AddComponent<TrueSens.Plugin>(); }

    // The game's settings, its pause manager, the kill cam and the local player, zoomed 90° to 45°.
    public static FirstPersonController StartMatch()
    {
        var game = new GameObject("Game");
        var s = game.AddComponent<Settings>();
        s.mouseSensitivity = 1f; s.horizontalSensitivity = 1.2f; s.verticalSensitivity = 0.8f;
        s.mouseAimSensitivity = 0.7f; s.mouseAimScopeSensitivity = 0.5f;
        game.AddComponent<PauseManager>();
        game.AddComponent<KillCam>();
        var player = new GameObject("Player").AddComponent<FirstPersonController>();
        player.IsOwner = true;
        player.pauseManager = PauseManager.Instance;
        player.zoomFOV = 45f; player.defaultFOV = 90f;
        return player;
    }

    // The settings menu as the game lays it out: a row a setting, its heading above its slider
    // (whole numbers, 1 to 100) or toggle, the slider's figure beside its track. Its rows start on
    // the next frame.
    public static GameObject OpenMenu()
    {
        var menu = Ui("Settings Menu", null, new Vector2(960f, 540f), new Vector2(1920f, 1080f));
        menu.AddComponent<Canvas>();
        menu.AddComponent<EventSystem>();
        for (int i = 0; i < Rows.Length; i++)
        {
            var row = Ui(Rows[i][1], menu, new Vector2(0f, 300f - 100f * i), new Vector2(600f, 60f));
            Text(row, new Vector2(-150f, 25f), new Vector2(300f, 30f)).text = Rows[i][0];
            var control = Ui("Control", row, Vector2.zero, new Vector2(400f, 20f));
            var back = Stretched(control);
            if (i == Rows.Length - 1) Toggle(control, back);
            else Slider(control, back, Rows[i][1]);
            Traverse.Create(control.AddComponent<DisplayLoadValues>()).Field(Rows[i][1]).SetValue(true);
        }
        return menu;
    }

    static void Slider(GameObject control, Graphic track, string key)
    {
        var slider = control.AddComponent<Slider>();
        slider.targetGraphic = track;
        slider.minValue = 1f; slider.maxValue = 100f; slider.wholeNumbers = true;
        var figure = Text(control, new Vector2(240f, 0f), new Vector2(60f, 30f));
        figure.raycastTarget = false;
        var change = control.AddComponent<ChangeTextValue>();
        change.textMesh = figure;
        slider.onValueChanged.AddPersistentListener(v => PlayerPrefs.SetFloat(key, v));
        slider.onValueChanged.AddPersistentListener(v => change.ChangeIntValue(slider));
    }

    static void Toggle(GameObject control, Graphic box)
    {
        var toggle = control.AddComponent<Toggle>();
        ((RectTransform)control.transform).sizeDelta = new Vector2(20f, 20f);
        toggle.targetGraphic = box;
        toggle.graphic = Stretched(box.gameObject);
    }

    static GameObject Ui(string name, GameObject parent, Vector2 at, Vector2 size)
    {
        var go = new GameObject(name, typeof(RectTransform));
        var rt = (RectTransform)go.transform;
        rt.SetParent(parent?.transform, false);
        rt.anchoredPosition = at;
        rt.sizeDelta = size;
        return go;
    }

    static Graphic Stretched(GameObject parent)
    {
        var g = Ui("Graphic", parent, Vector2.zero, Vector2.zero).AddComponent<Graphic>();
        g.rectTransform.anchorMin = Vector2.zero;
        g.rectTransform.anchorMax = Vector2.one;
        return g;
    }

    static TextMeshProUGUI Text(GameObject parent, Vector2 at, Vector2 size)
    {
        var t = Ui("Text", parent, at, size).AddComponent<TextMeshProUGUI>();
        t.font = Font;
        t.fontSize = 24f;
        return t;
    }

    // Each row's texts: its heading, and its figure or the switch's smiley.
    public static string[] Show(GameObject menu)
    {
        return menu.transform.GetComponentsInChildren<RectTransform>(true).Where(r => r.parent == menu.transform)
            .Select(r => string.Join("  ", r.GetComponentsInChildren<TextMeshProUGUI>(false).Select(t => t.text))).ToArray();
    }

    static void Main()
    {
        LoadPlugin();
        var player = StartMatch();
        PlayerLoop.Step();
        Console.WriteLine("Hip " + player.lookSpeedX.ToString("0.###") + ", ADS " + player.lookSpeedAimNoScope.ToString("0.###") +
                          ", scoped " + player.lookSpeedAim.ToString("0.###"));
        var menu = OpenMenu();
        PlayerLoop.Step();
        foreach (var row in Show(menu)) Console.WriteLine(row);
        Console.WriteLine("Settings: " + System.IO.Path.GetFullPath(BepInEx.Paths.ConfigPath));
    }
}
