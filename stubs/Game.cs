// Stand-ins for the game's own classes that the plug-in patches and reads. Plain: the fields it
// touches, and just enough behaviour (mouse look, the kill cam, the settings rows) to watch it work.
using System.Runtime.CompilerServices;
using FishNet.Object;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class Settings : MonoBehaviour
{
    public static Settings Instance;
    public float mouseSensitivity, horizontalSensitivity, verticalSensitivity, mouseAimSensitivity, mouseAimScopeSensitivity;
    public bool toggleTwoAxis;

    void Awake() { Instance = this; }
}

public class PauseManager : MonoBehaviour
{
    public static PauseManager Instance;
    public bool gamepad;

    void Awake() { Instance = this; }
}

public class FirstPersonController : NetworkBehaviour
{
    public float lookSpeedX, lookSpeedY, lookSpeedAim, lookSpeedAimNoScope, zoomFOV, defaultFOV;
    public PauseManager pauseManager;
    // Set by the host: aiming down sights, and looking through a scope.
    public bool aiming, scoped;
    public float yaw;

    void Update() { HandleMouseLook(); }

    // Never inlined, so Harmony's prefix always runs before it.
    [MethodImpl(MethodImplOptions.NoInlining)]
    void HandleMouseLook()
    {
        yaw += Input.GetAxis("Mouse X") * (scoped ? lookSpeedAim : aiming ? lookSpeedAimNoScope : lookSpeedX);
    }
}

public class KillCam : MonoBehaviour
{
    public float yaw;

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Update() { yaw += Input.GetAxis("Mouse X") * Settings.Instance.mouseSensitivity; }
}

// Loads a settings row's saved value into its Slider or Toggle. The flag set in the editor says
// which setting the row is for; the setting's PlayerPrefs key is the flag's name.
public class DisplayLoadValues : MonoBehaviour
{
#pragma warning disable 649 // set in the editor, here by the host
    private bool mouseSensitivity, mouseAimSensitivity, mouseAimScopeSensitivity, toggleTwoAxis, mouseXSensitivity, mouseYSensitivity;
#pragma warning restore 649

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Start()
    {
        string key = mouseSensitivity ? nameof(mouseSensitivity) : mouseAimSensitivity ? nameof(mouseAimSensitivity)
                   : mouseAimScopeSensitivity ? nameof(mouseAimScopeSensitivity) : toggleTwoAxis ? nameof(toggleTwoAxis)
                   : mouseXSensitivity ? nameof(mouseXSensitivity) : nameof(mouseYSensitivity);
        var slider = GetComponent<Slider>();
        if (slider != null) slider.value = PlayerPrefs.GetFloat(key, slider.value);
        var toggle = GetComponent<Toggle>();
        if (toggle != null) toggle.isOn = PlayerPrefs.GetFloat(key, 0f) != 0f;
    }
}

// Writes a slider's value onto its figure.
public class ChangeTextValue : MonoBehaviour
{
    public TextMeshProUGUI textMesh;

    public void ChangeIntValue(Slider slider) { textMesh.text = Mathf.RoundToInt(slider.value).ToString(); }
}
