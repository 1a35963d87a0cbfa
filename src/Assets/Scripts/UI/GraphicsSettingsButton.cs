/*
 * Binds one graphics setting, chosen by type, to a slider or to a text label under the first
 * child, reading and writing values through QualityHandler. Start shows the current value and, for
 * a slider, routes its value changes to TaskOnClick. While the object is enabled, the
 * quality-update and reset events refresh the display. A static flag shared by all instances lets
 * only the first TaskOnClick in a frame through, and LateUpdate clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class GraphicsSettingsButton : MonoBehaviour
{
	void Awake ()
    {
	}

    // Use this for initialization
    void Start()
    {
        UpdateInfo();

        if (GetComponent<Slider>() != null)
        {
            GetComponent<Slider>().onValueChanged.AddListener(delegate { TaskOnClick(); });
        }
    }

    void OnEnable()
    {
        GameEventManager.OnQualityUpdate += UpdateInfo;
        GameEventManager.OnResetMenu += ResetMenu;
    }

    void OnDisable()
    {
        GameEventManager.OnQualityUpdate -= UpdateInfo;
        GameEventManager.OnResetMenu -= ResetMenu;
    }

    /// <summary>
    /// Shared across all instances: set by the first TaskOnClick in a frame and cleared in
    /// LateUpdate, so slider value changes made by UpdateInfo later in that frame do not send
    /// further writes to QualityHandler.
    /// </summary>
    static bool SAFE_GLOBAL_TRIGGER = false;
    void LateUpdate()
    {
        SAFE_GLOBAL_TRIGGER = false;
    }

    /// <summary>
    /// Each enabled instance handles the reset event, so QualityHandler defaults are applied once
    /// per instance before that instance refreshes.
    /// </summary>
    void ResetMenu()
    {
        QualityHandler.script.DefaultParams();
        UpdateInfo();
    }




    public enum Type
    {
        GLOBAL_QUALITY,
        VEG_DENSITY,
        SHADOW_QUALITY,
        VIEW_DISTANCE,
        SSAO,
        MOTION_BLUR,
        SUN_SHAFT,
    }
    public Type type;
    /// <summary>
    /// value defaults to -1, meaning read the slider; the listener passes no argument, so sliders
    /// always supply the value, rounded, e.g. 2.6 becomes 3.
    /// </summary>
    void TaskOnClick(int value = -1)
    {
        if (SAFE_GLOBAL_TRIGGER)
        {
            return;
        }

        // Set before calling QualityHandler so that any TaskOnClick reached again later in this
        // frame, from any instance, returns at once.
        SAFE_GLOBAL_TRIGGER = true;

        // Play FX
        GameEventManager.CallPlayAudio("click", Vector3.zero);

        switch (type)
        {
            case Type.GLOBAL_QUALITY:
                QualityHandler.script.SetPrefabQuality(value >= 0 ? value : Mathf.RoundToInt(GetComponent<Slider>().value));
                break;

            case Type.VEG_DENSITY:
                QualityHandler.script.SetVegDensity(value >= 0 ? value : Mathf.RoundToInt(GetComponent<Slider>().value));
                break;

            case Type.SHADOW_QUALITY:
                QualityHandler.script.SetShadowQuality(value >= 0 ? value : Mathf.RoundToInt(GetComponent<Slider>().value));
                break;

            case Type.VIEW_DISTANCE:
                QualityHandler.script.SetViewDist(value >= 0 ? value : Mathf.RoundToInt(GetComponent<Slider>().value));
                break;

            case Type.SSAO:
                QualityHandler.script.SetSsao(value >= 0 ? value : Mathf.RoundToInt(GetComponent<Slider>().value));
                break;

            case Type.MOTION_BLUR:
                QualityHandler.script.SetMotionBlur(value >= 0 ? value : Mathf.RoundToInt(GetComponent<Slider>().value));
                break;

            case Type.SUN_SHAFT:
                QualityHandler.script.SetSunshaft(value >= 0 ? value : Mathf.RoundToInt(GetComponent<Slider>().value));
                break;
        }
    }

    /// <summary>
    /// Slider entries take the value cast to int and save it under the type name; text entries show
    /// the value's ToString and save nothing.
    /// </summary>
    void UpdateInfo()
    {
        if (GetComponent<Slider>() != null)
        {
            switch (type)
            {
                case Type.GLOBAL_QUALITY:
                    // Assigning value raises onValueChanged when it differs, which reaches
                    // TaskOnClick and stops there if the flag is already set.
                    GetComponent<Slider>().value = (int)QualityHandler.script.GetPrefabQuality();
                    break;

                case Type.VEG_DENSITY:
                    GetComponent<Slider>().value = (int)QualityHandler.script.GetVegDensity();
                    break;

                case Type.SHADOW_QUALITY:
                    GetComponent<Slider>().value = (int)QualityHandler.script.GetShadowQuality();
                    break;

                case Type.VIEW_DISTANCE:
                    GetComponent<Slider>().value = (int)QualityHandler.script.GetViewDist();
                    break;

                case Type.SSAO:
                    GetComponent<Slider>().value = (int)QualityHandler.script.GetSsao();
                    break;

                case Type.MOTION_BLUR:
                    GetComponent<Slider>().value = (int)QualityHandler.script.GetMotionBlur();
                    break;

                case Type.SUN_SHAFT:
                    GetComponent<Slider>().value = (int)QualityHandler.script.GetSunshaft();
                    break;
            }
            SaveSystem.SetSettings(type.ToString(), (int)GetComponent<Slider>().value);
        }
        else
        {
            switch (type)
            {
                case Type.GLOBAL_QUALITY:
                    transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = QualityHandler.script.GetPrefabQuality().ToString();
                    break;

                case Type.VEG_DENSITY:
                    transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = QualityHandler.script.GetVegDensity().ToString();
                    break;

                case Type.SHADOW_QUALITY:
                    transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = QualityHandler.script.GetShadowQuality().ToString();
                    break;

                case Type.VIEW_DISTANCE:
                    transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = QualityHandler.script.GetViewDist().ToString();
                    break;

                case Type.SSAO:
                    transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = QualityHandler.script.GetSsao().ToString();
                    break;

                case Type.MOTION_BLUR:
                    transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = QualityHandler.script.GetMotionBlur().ToString();
                    break;

                case Type.SUN_SHAFT:
                    transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = QualityHandler.script.GetSunshaft().ToString();
                    break;
            }
        }
    }
}
