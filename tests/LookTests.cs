/*
 * Checks the look speeds the plug-in sets and the turns they give. xUnit makes a new LookTests for
 * each test, so the constructor's Reset starts each test from the same Game, whose Player and Log
 * the tests reach through the static import. A test sets the frame's mouse counts, runs one
 * PlayerLoop.Step and reads the speeds, a kill cam's yaw or the log; EndFrame then clears the
 * counts.
 */
using TrueSens;
using UnityEngine;
using Xunit;
using static Game;

public class LookTests
{
    public LookTests() { Reset(); }

    [Fact]
    public void Loading_logs_the_sensitivity_from_the_config_file()
    {
        Assert.Contains("[Info   :  TrueSens] TrueSens 1.2.6 loaded.", Log.ToString());
        Assert.Contains("Sensitivity 0.1905 for 1600 dpi at 30 cm/360", Log.ToString());
    }

    [Fact]
    public void A_swipe_of_cm360_turns_the_player_once_around()
    {
        // Thirty centimetres at 800 dpi is 30 / 2.54 × 800 ≈ 9448.8 counts; GetAxis scales that by
        // 0.1 to 944.88, and 944.88 × 0.381 ≈ 360 degrees.
        Input.mouseCountsX = 800 / 2.54f * 30f;
        PlayerLoop.Step();
        Assert.Equal(0.381f, Player.lookSpeedX, 4);
        Assert.Equal(0.381f, Player.lookSpeedY, 4);
        Assert.Equal(360f, Player.yaw, 2);
    }

    [Fact]
    public void Aim_and_scope_follow_the_zoom_times_their_multipliers()
    {
        Plugin.AdsMult.Value = 1.5f;
        Plugin.ScopedMult.Value = 0.5f;
        Player.aiming = true;
        Input.mouseCountsX = 100f;
        PlayerLoop.Step();
        // One hundred counts give an axis of 10, so the aimed turn is 10 × the zoomed speed × the
        // 1.5 aim multiplier; the scoped speed does not enter this turn.
        float zoomed = 0.381f * 0.41421f;
        Assert.Equal(zoomed * 1.5f, Player.lookSpeedAimNoScope, 4);
        Assert.Equal(zoomed * 0.5f, Player.lookSpeedAim, 4);
        Assert.Equal(10f * zoomed * 1.5f, Player.yaw, 3);
    }

    [Fact]
    public void The_kill_cam_turns_on_our_sensitivity_and_the_game_gets_its_own_back()
    {
        var cam = Object.FindObjectsOfType<KillCam>()[0];
        float yaw = cam.yaw;
        Input.mouseCountsX = 1000f;
        PlayerLoop.Step();
        Assert.Equal(100f * 0.381f, cam.yaw - yaw, 3);
        var s = Settings.Instance;
        Assert.Equal((1f, 1.2f, 0.8f), (s.mouseSensitivity, s.horizontalSensitivity, s.verticalSensitivity));
    }

    [Fact]
    public void Off_gives_the_player_the_games_speeds_and_on_takes_over_again()
    {
        PlayerLoop.Step();
        Plugin.On.Value = false;
        // These are checked with no frame run after Off, so the game's speeds come back at once.
        Assert.Equal((1f, 1f, 0.7f, 0.5f), (Player.lookSpeedX, Player.lookSpeedY, Player.lookSpeedAimNoScope, Player.lookSpeedAim));
        Plugin.On.Value = true;
        Settings.Instance.toggleTwoAxis = true;
        PlayerLoop.Step();
        Plugin.On.Value = false;
        PlayerLoop.Step();
        // With two axes on, Off gives the 1.2 and 0.8 that the game's settings hold for horizontal
        // and vertical.
        Assert.Equal((1.2f, 0.8f), (Player.lookSpeedX, Player.lookSpeedY));
        Plugin.On.Value = true;
        PlayerLoop.Step();
        Assert.Equal(0.381f, Player.lookSpeedX, 4);
    }

    [Fact]
    public void A_new_dpi_or_cm360_is_logged_unless_off()
    {
        Plugin.Dpi.Value = 1600;
        Plugin.Cm360.Value = 24f;
        // 0.2381 ≈ 0.1905 × 30 / 24: the speed falls as dpi times cm/360 grows.
        Assert.EndsWith("Sensitivity 0.2381 for 1600 dpi at 24 cm/360", Log.ToString().TrimEnd());
        Plugin.On.Value = false;
        // The log's text is emptied so the check sees only what is logged after this.
        Log.GetStringBuilder().Clear();
        Plugin.Dpi.Value = 800;
        Assert.Equal("", Log.ToString());
    }

    [Fact]
    public void No_zoom_a_wider_zoom_or_no_field_of_view_leaves_the_speed_as_it_is()
    {
        Assert.Equal(1f, Plugin.ZoomFactor(90f, 90f));
        Assert.Equal(1f, Plugin.ZoomFactor(100f, 90f));
        Assert.Equal(1f, Plugin.ZoomFactor(0f, 90f));
        Assert.Equal(1f, Plugin.ZoomFactor(45f, 0f));
    }

    [Fact]
    public void Another_players_controller_and_a_gamepad_keep_the_games_speeds()
    {
        var other = new GameObject("Other").AddComponent<FirstPersonController>();
        other.lookSpeedX = 2f;
        PauseManager.Instance.gamepad = true;
        Player.lookSpeedX = 3f;
        var cam = Object.FindObjectsOfType<KillCam>()[0];
        float yaw = cam.yaw;
        Input.mouseCountsX = 10f;
        PlayerLoop.Step();
        Object.Destroy(other.gameObject);
        Assert.Equal((2f, 3f), (other.lookSpeedX, Player.lookSpeedX));
        Assert.Equal(1f, cam.yaw - yaw, 4);
    }
}
