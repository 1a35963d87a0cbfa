/*
 * Drives one entry of the general settings menu, chosen by type: language, a volume slider,
 * resolution, window mode or subtitles. Awake applies the value stored in SaveSystem or a default,
 * and Start labels the control and hooks its click or value change to TaskOnClick. Each change
 * goes through TaskOnClick to UpdateInfo, which refreshes the label and stores the value again. A
 * reset event restores defaults, and disabling any instance applies the pending resolution
 * selection.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using TMPro;

public class GeneralSettingsButton : MonoBehaviour
{
    public enum Type
    {
        LANGUAGE,
        SLIDER,

        RESOLUTION,
        WINDOW,

        SUBTITLES,
    }
    public Type type;

    /// <summary>
    /// Used only when type is SLIDER; its name is the settings key for that volume, where other
    /// types use their own type name.
    /// </summary>
    public AudioParams.VolumeType sliderVolumeType;


    void Awake()
    {
        // Read & Apply Saved variable
        switch(type)
        {
            case Type.LANGUAGE:
                // A missing setting comes back as null, which makes the language fall back to the
                // system language.
                object savedLanguage = SaveSystem.GetSettings(type.ToString());
                if(savedLanguage != null)
                {
                    LangSystem.script.SetLanguageIndex((int)savedLanguage);
                }
                else
                {
                    AutoDetectLanguage();
                }
                break;

            case Type.RESOLUTION:
                ResolutionManager.Init();
                break;

            case Type.SUBTITLES:
                object savedSubtitles = SaveSystem.GetSettings(type.ToString());
                if (savedSubtitles != null)
                {
                    GameManager.SUBTITLES = (bool)savedSubtitles;
                }
                break;

            case Type.SLIDER:
                object savedVolume = SaveSystem.GetSettings(sliderVolumeType.ToString());
                if (savedVolume != null)
                {
                    // The stored volume goes out through the volume event; the slider itself is
                    // filled later by UpdateInfo.
                    GameEventManager.CallSetVolume(sliderVolumeType, (float)savedVolume);
                }
                break;
        }
    }

    void OnEnable()
    {
        GameEventManager.OnResetMenu += ResetMenu;
    }

    void OnDisable()
    {
        GameEventManager.OnResetMenu -= ResetMenu;
        // Every instance, whatever its type, applies the resolution selection when disabled, so
        // resolution and window changes take effect when the menu closes.
        ApplyParams();
    }

    /// <summary>
    /// Defaults restored here: system-matched language, a fresh resolution setup, subtitles on and
    /// full volume 1.
    /// </summary>
    void ResetMenu()
    {
        switch (type)
        {
            case Type.LANGUAGE:
                AutoDetectLanguage();
                break;

            case Type.RESOLUTION:
                ResolutionManager.Init();
                break;

            case Type.SUBTITLES:
                GameManager.SUBTITLES = true;
                break;

            case Type.SLIDER:
                GameEventManager.CallSetVolume(sliderVolumeType, 1f);
                break;
        }

        UpdateInfo();
    }

	// Use this for initialization
	void Start ()
    {
        UpdateInfo();


        // Enable interaction
        switch (type)
        {
            case Type.LANGUAGE:
            case Type.RESOLUTION:
            case Type.WINDOW:
            case Type.SUBTITLES:
                GetComponent<Button>().onClick.AddListener(delegate { TaskOnClick(); });
                break;

            case Type.SLIDER:
                // A slider reacts to every value change rather than to a click, so dragging it
                // calls TaskOnClick many times.
                GetComponent<Slider>().onValueChanged.AddListener(delegate { TaskOnClick(); });
                break;
        }
    }


    void TaskOnClick()
    {
        // Play FX
        GameEventManager.CallPlayAudio("click", Vector3.zero);


        switch (type)
        {
            case Type.LANGUAGE:
                // Steps the language forward by one per click.
                LangSystem.script.ChangeLanguageIndex(1);
                break;

            case Type.RESOLUTION:
                ResolutionManager.ChangeResolution();
                break;

            case Type.WINDOW:
                ResolutionManager.ChangeFullScreen();
                break;

            case Type.SUBTITLES:
                GameManager.SUBTITLES = !GameManager.SUBTITLES;
                break;

            case Type.SLIDER:
                GameEventManager.CallSetVolume(sliderVolumeType, GetComponent<Slider>().value);
                break;
        }

        UpdateInfo();
    }

    /// <summary>
    /// Writes the current value into the text of the first child and saves it; resolution and
    /// window are shown but not saved here. For sliders, setting value raises onValueChanged when
    /// it changes, which runs TaskOnClick once more with the same value.
    /// </summary>
    void UpdateInfo()
    {
        switch (type)
        {
            case Type.LANGUAGE:
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = LangSystem.script.GetCurrentLanguageName();
                SaveSystem.SetSettings(type.ToString(), LangSystem.script.GetLanguageIndex());
                break;

            case Type.RESOLUTION:
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = ResolutionManager.GetResString(false);
                break;

            case Type.WINDOW:
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = ResolutionManager.GetWindowString(false);
                break;

            case Type.SUBTITLES:
                transform.GetChild(0).GetComponent<TextMeshProUGUI>().text = GameManager.SUBTITLES ? LangSystem.script.Get("menu.general.subtitles.on") : LangSystem.script.Get("menu.general.subtitles.off");
                SaveSystem.SetSettings(type.ToString(), GameManager.SUBTITLES);
                break;

            case Type.SLIDER:
                // The slider is left untouched while no AudioParams instance exists.
                if (AudioParams.script != null)
                {
                    GetComponent<Slider>().value = AudioParams.script.GetVolume(sliderVolumeType);
                    SaveSystem.SetSettings(sliderVolumeType.ToString(), GetComponent<Slider>().value);
                }
                break;
        }
    }

    // get language smart
    void AutoDetectLanguage()
    {
        // Picks the first language whose systemLanguage text equals the name of Unity's detected
        // system language, for example "French", falling back to index 0.
        for (int i = 0; i < LangSystem.script.langDatas.Count; i++)
        {
            if (LangSystem.script.langDatas[i].systemLanguage.Equals(Application.systemLanguage.ToString()))
            {
                LangSystem.script.SetLanguageIndex(i);
                return;
            }
        }

        LangSystem.script.SetLanguageIndex(0);
    }

    void ApplyParams()
    {
        ResolutionManager.ApplySelection();
    }
}
