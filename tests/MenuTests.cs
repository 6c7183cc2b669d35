/*
 * Drives the menu through the stub Input. The constructor resets the Game, stores 40 for the
 * game's five sensitivity preferences and opens the menu; Dispose destroys it after each test.
 * Press, Move, Release, Click and Type each set Input fields and run one PlayerLoop.Step, whose
 * EndFrame clears the press and typed text, so only mouseHeld lasts until Release. Host.Show reads
 * the rows back as text.
 */
using System;
using System.Linq;
using TMPro;
using TrueSens;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The settings menu, opened with the game's own values saved, and played with the mouse and keys.
public class MenuTests : IDisposable
{
    GameObject menu;
    /// <summary>
    /// Collected once, inactive ones included, in row order: 0 cm/360, 1 ADS, 2 scoped, 3 DPI, 4
    /// game sensitivity.
    /// </summary>
    readonly Slider[] sliders;

    public MenuTests()
    {
        Game.Reset();
        // All five are 40, so the game's own rows shown while off can be recognised and a drag
        // while on can be checked to leave them unchanged.
        foreach (var key in new[] { "mouseSensitivity", "mouseAimSensitivity", "mouseAimScopeSensitivity", "mouseXSensitivity", "mouseYSensitivity" })
            PlayerPrefs.SetFloat(key, 40f);
        Open();
        sliders = menu.transform.GetComponentsInChildren<Slider>(true);
    }

    public void Dispose() { UnityEngine.Object.Destroy(menu); }

    void Open(TMP_FontAsset font = null)
    {
        menu = Host.OpenMenu();
        // The font is set on row 5's heading before the menu's first frame runs.
        if (font != null) Heading(5).font = font;
        PlayerLoop.Step();
    }

    /// <summary>
    /// A heading is a text whose grandparent is the menu itself; row picks the nth such text in
    /// hierarchy order.
    /// </summary>
    TextMeshProUGUI Heading(int row) { return menu.transform.GetComponentsInChildren<TextMeshProUGUI>(true).Where(t => t.transform.parent.parent == menu.transform).ElementAt(row); }
    TextMeshProUGUI Figure(int row) { return sliders[row].GetComponent<ChangeTextValue>().textMesh; }
    Toggle Switch { get { return menu.transform.GetComponentInChildren<Toggle>(true); } }

    // A point a fraction of the way along a slider's track.
    static Vector2 Along(Slider s, float f)
    {
        var r = ((RectTransform)s.transform).rect;
        // rect.xMin counts from the pivot, so with a width of 100 and pivot 0.5 xMin is -50 and f
        // = 0.5 lands on the centre; y stays at the track's own position.
        return (Vector2)s.transform.position + new Vector2(r.xMin + f * r.width, 0f);
    }

    static void Press(Vector2 at) { Input.mousePosition = at; Input.mousePressed = Input.mouseHeld = true; PlayerLoop.Step(); }
    static void Move(Vector2 at) { Input.mousePosition = at; PlayerLoop.Step(); }
    static void Release() { Input.mouseHeld = false; PlayerLoop.Step(); }
    static void Click(Vector2 at) { Press(at); Release(); }
    static void Type(string keys) { Input.inputString = keys; PlayerLoop.Step(); }

    static readonly string[] Ours =
    {
        "cm/360  <u>30.0</u>", "ADS Multiplier  <u>1.00</u>", "Scoped Multiplier  <u>1.00</u>",
        "Mouse DPI  <u>800</u>", "Game Sensitivity  0.381", "You must set your DPI below  :)",
    };

    [Fact]
    public void While_on_the_rows_show_our_settings()
    {
        Assert.Equal(Ours, Host.Show(menu));
        Assert.Equal((1f, 100f, false), (sliders[0].minValue, sliders[0].maxValue, sliders[0].wholeNumbers));
        Assert.Equal((0.1f, 3f), (sliders[2].minValue, sliders[2].maxValue));
        Assert.False(sliders[0].GetComponent<ChangeTextValue>().enabled);
        foreach (int row in new[] { 3, 4 })
        {
            Assert.False(sliders[row].interactable);
            Assert.False(sliders[row].targetGraphic.enabled);
            Assert.InRange(Heading(row).transform.position.y - Figure(row).transform.position.y, -5f, 5f);
        }
        // The DPI figure starts 14 after its heading's words.
        var h = Heading(3);
        Assert.Equal(h.transform.position.x + h.rectTransform.rect.xMin + h.GetPreferredValues("Mouse DPI").x + 14f,
                     Figure(3).transform.position.x + Figure(3).rectTransform.rect.xMin, 3);
    }

    [Fact]
    public void Dragging_a_track_sets_tenths_or_hundredths_and_every_row_follows()
    {
        Press(Along(sliders[0], 0.5f));
        // On the cm/360 track of 1 to 100, 0.2747 gives 1 + 0.2747 × 99 ≈ 28.195, kept to tenths
        // as 28.2; halfway along the ADS track gives 1.55.
        Move(Along(sliders[0], 0.2747f));
        Release();
        Click(Along(sliders[1], 0.5f));
        Assert.Equal((28.2f, 1.55f), (Plugin.Cm360.Value, Plugin.AdsMult.Value));
        Assert.Equal(new[] { "cm/360  <u>28.2</u>", "ADS Multiplier  <u>1.55</u>" }, Host.Show(menu).Take(2));
        // 0.381 × 30 / 28.2 ≈ 0.405.
        Assert.Equal("Game Sensitivity  0.405", Host.Show(menu)[4]);
        Assert.Equal(40f, PlayerPrefs.GetFloat("mouseSensitivity", 0f));
    }

    [Fact]
    public void A_typed_figure_is_kept_on_enter_or_a_click_away_and_dropped_on_escape()
    {
        var cm = Figure(0).transform.position;
        Click(cm);
        Assert.StartsWith("<mark=#", Figure(0).text);
        // The typed 999 ends as 150.0, above the track's top of 100.
        Type("999\n");
        Assert.Equal("<u>150.0</u>", Figure(0).text);
        Click(cm);
        // The comma is read as a decimal point, and the click away at the origin keeps the entry.
        Type("4,5");
        Click(Vector2.zero);
        Assert.Equal(4.5f, Plugin.Cm360.Value);
        Click(cm);
        Type("12");
        Input.keyPressed = KeyCode.Escape;
        PlayerLoop.Step();
        Assert.Equal("<u>4.5</u>", Figure(0).text);
    }

    [Fact]
    public void Typing_takes_only_what_the_row_allows_and_an_empty_or_bad_entry_changes_nothing()
    {
        Click(Figure(3).transform.position);
        Type("12a.3456789\n");
        Assert.Equal(32000, Plugin.Dpi.Value);
        Click(Figure(0).transform.position);
        // Backspace leaves an empty entry and a lone point is not a number, so neither changes the
        // 30.
        Type("2\b\n");
        Click(Figure(0).transform.position);
        Type(".\n");
        Assert.Equal(30f, Plugin.Cm360.Value);
        Click(Figure(4).transform.position);
        Assert.Equal("0.01", Figure(4).text);
    }

    [Fact]
    public void A_press_on_a_figure_neither_moves_nor_drags_its_track()
    {
        Press(Figure(0).transform.position);
        // The press began on the figure, so moving over the track does not drag the slider.
        Move(Along(sliders[0], 0.1f));
        Assert.Equal(30f, sliders[0].value);
        Release();
        // A press on the track itself sets 1 + 0.1 × 99 = 10.9.
        Press(Along(sliders[0], 0.1f));
        Release();
        Assert.Equal(10.9f, Plugin.Cm360.Value);
    }

    [Fact]
    public void The_two_axis_switch_is_locked_while_on_and_given_back_off()
    {
        var t = Switch;
        Assert.Equal((false, false, Color.black), (t.interactable, t.graphic.enabled, t.targetGraphic.color));
        // With a font lacking U+263B the switch's label is turned to -90 degrees; the font test
        // below gives it that glyph and sees it upright at 0.
        Assert.Equal(-90f, t.GetComponentInChildren<TextMeshProUGUI>(true).transform.localEulerAngles.z);
        Settings.Instance.toggleTwoAxis = true;
        Plugin.On.Value = false;
        Assert.Equal((true, true, true, Selectable.Transition.ColorTint), (t.interactable, t.graphic.enabled, t.isOn, t.transition));
        Assert.Equal("Toggle Two Axis", Host.Show(menu)[5]);
    }

    [Fact]
    public void A_font_with_the_smiley_shows_it_upright()
    {
        Dispose();
        Open(new TMP_FontAsset { characters = "\u263B" });
        var smiley = Switch.GetComponentInChildren<TextMeshProUGUI>(true);
        Assert.Equal(("\u263B", 0f), (smiley.text, smiley.transform.localEulerAngles.z));
    }

    [Fact]
    public void Off_gives_each_row_back_to_the_game_and_on_takes_it_again()
    {
        Plugin.Cm360.Value = 27.5f;
        Plugin.On.Value = false;
        Assert.Equal(new[] { "Mouse Sensitivity  40", "Mouse Aim Sensitivity  40", "Sniper Scope Sensitivity  40",
                             "Horizontal Sensitivity  40", "Vertical Sensitivity  40" }, Host.Show(menu).Take(5));
        Assert.Equal((1f, 100f, true), (sliders[1].minValue, sliders[1].maxValue, sliders[1].wholeNumbers));
        Assert.True(sliders[3].interactable && sliders[3].targetGraphic.enabled);
        Assert.Equal(25f, Heading(3).rectTransform.anchoredPosition.y);
        // While off the track is the game's whole-number 1 to 100, so 1 + 0.6 × 99 = 60.4 is
        // stored as 60 in the game's preference and Cm360 keeps its 27.5.
        Press(Along(sliders[0], 0.6f));
        Release();
        Assert.Equal(60f, PlayerPrefs.GetFloat("mouseSensitivity", 0f));
        Assert.Equal(27.5f, Plugin.Cm360.Value);
        // Back to 30 so that turning on again shows exactly Ours.
        Plugin.Cm360.Value = 30f;
        Plugin.On.Value = true;
        Assert.Equal(Ours, Host.Show(menu));
    }
}
