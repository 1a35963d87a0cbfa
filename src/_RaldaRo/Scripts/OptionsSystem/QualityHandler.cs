/*
 * Holds the graphics quality options, sets them at startup and saves them after each update. Awake
 * restores the saved set, or with nothing saved picks a preset from system and video memory. A
 * preset fills all six options at once, while each option setter marks the set CUSTOM instead.
 * Either path raises the quality event, which this component handles by pushing shadows into
 * QualitySettings and saving every field. A vegetation change also raises its own event, but only
 * when the value actually differs.
 */
using UnityEngine;

public class QualityHandler : MonoBehaviour
{
    #region vars
    public static QualityHandler script;

    public enum PrefabType { LOW, MEDIUM, HIGH, MAX, CUSTOM }
    /// <summary>
    /// CUSTOM means the options were chosen one by one. Any other value means they were derived
    /// from that preset.
    /// </summary>
    private PrefabType currentPrefabQuality;

    public enum ElmtType { OFF, LOW, MEDIUM, HIGH }
    private ElmtType vegDensity;
    /// <summary>
    /// The last vegetation density for which the vegetation event was raised. Comparing against it
    /// keeps the event from repeating.
    /// </summary>
    private ElmtType vegDensityMem;
    private ElmtType shadowQuality;

    public enum ElmtType2 { LOW, MEDIUM, HIGH }
    private ElmtType2 viewDistance;

    public enum SwitchType { OFF, ON }
    private SwitchType ssao;
    private SwitchType motionBlur;
    private SwitchType sunshaft;

    #endregion

    #region core

	void Awake()
	{
        script = this;

        if( !LoadParams() )
        {
            DefaultParams();
        }
    }

    void OnEnable()
    {
        GameEventManager.OnQualityUpdate += UpdateGlobalParams;

        // This is called directly because Awake may already have raised the quality event before
        // this handler was subscribed.
        UpdateGlobalParams();
    }

    void OnDisable()
    {
        GameEventManager.OnQualityUpdate -= UpdateGlobalParams;
    }

    #endregion

    #region event handler

    void UpdateGlobalParams()
	{
        // Only shadows are pushed into QualitySettings here; the other options are only stored and
        // exposed through getters. For example, MEDIUM allows all shadow types out to 250 units,
        // while LOW allows hard shadows out to 100.
        switch( shadowQuality )
        {
            case ElmtType.HIGH:   QualitySettings.shadows = ShadowQuality.All;       QualitySettings.shadowDistance = 350; break;
            case ElmtType.MEDIUM: QualitySettings.shadows = ShadowQuality.All;       QualitySettings.shadowDistance = 250; break;
            case ElmtType.LOW:    QualitySettings.shadows = ShadowQuality.HardOnly;  QualitySettings.shadowDistance = 100; break;
            case ElmtType.OFF:    QualitySettings.shadows = ShadowQuality.Disable;   QualitySettings.shadowDistance =  0;  break;
        }
        
        // Saving on every update keeps the stored options equal to the live ones.
        SaveParams();
	}

    void SaveParams()
    {
        SaveSystem.SetSettings( "currentPrefabQuality", currentPrefabQuality );

        SaveSystem.SetSettings( "vegDensity", vegDensity );
        SaveSystem.SetSettings( "shadowQuality", shadowQuality );
        SaveSystem.SetSettings( "viewDistance", viewDistance );

        SaveSystem.SetSettings( "ssao", ssao );
        SaveSystem.SetSettings( "motionBlur", motionBlur );
        SaveSystem.SetSettings( "sunshaft", sunshaft );
    }

    bool LoadParams()
    {
        object p = SaveSystem.GetSettings( "currentPrefabQuality" );
        if( p == null )
        {
            return false;
        }

        // For a saved preset, the individual saved options are ignored and the preset recomputes
        // them. Only CUSTOM reads each option back.
        if( (PrefabType)p != PrefabType.CUSTOM )
        {
            SetGlobalQuality( (PrefabType)p );
        }
        else
        {
            currentPrefabQuality = PrefabType.CUSTOM;
            vegDensity = (ElmtType)SaveSystem.GetSettings( "vegDensity" );
            // Kept in sync so that restoring a custom set does not raise the vegetation event.
            vegDensityMem = vegDensity;
            shadowQuality = (ElmtType)SaveSystem.GetSettings( "shadowQuality" );
            viewDistance = (ElmtType2)SaveSystem.GetSettings( "viewDistance" );

            ssao = (SwitchType)SaveSystem.GetSettings( "ssao" );
            motionBlur = (SwitchType)SaveSystem.GetSettings( "motionBlur" );
            sunshaft = (SwitchType)SaveSystem.GetSettings( "sunshaft" );

            GameEventManager.CallQualityUpdate();
        }
        return true;
    }

    public void DefaultParams()
	{
        Debug.Log( "SystemInfo.systemMemorySize: " + SystemInfo.systemMemorySize );

        // Sizes are in megabytes, and system memory is checked first. Video memory decides only
        // from 4000 MB of RAM up. For example, 8192 MB RAM with 2048 MB video gives MEDIUM, and
        // with 3072 MB video gives HIGH.
        if( SystemInfo.systemMemorySize < 3000 )
        {
            SetGlobalQuality( PrefabType.LOW );
        }
        else if( SystemInfo.systemMemorySize < 4000 )
        {
            SetGlobalQuality( PrefabType.MEDIUM );
        }
        else if( SystemInfo.graphicsMemorySize < 2050 )
        {
            SetGlobalQuality( PrefabType.MEDIUM );
        }
        else if( SystemInfo.graphicsMemorySize < 3080 )
        {
            SetGlobalQuality( PrefabType.HIGH );
        }
        else
        {
            SetGlobalQuality( PrefabType.MAX );
        }
    }

    #endregion

    public PrefabType GetPrefabQuality()
    {
        return currentPrefabQuality;
    }

    /// <summary>
    /// value is the PrefabType ordinal, from 0 for LOW to 4 for CUSTOM. CUSTOM matches no case in
    /// SetGlobalQuality, so it only relabels the set and raises the event.
    /// </summary>
    public void SetPrefabQuality( int value )
    {
        SetGlobalQuality( (PrefabType)value );
    }

    public ElmtType GetVegDensity()
    {
        return vegDensity;
    }

    /// <summary>
    /// value is the ElmtType ordinal, from 0 for OFF to 3 for HIGH. Any change marks the set
    /// CUSTOM.
    /// </summary>
    public void SetVegDensity( int value )
    {
        currentPrefabQuality = PrefabType.CUSTOM;
        vegDensity = (ElmtType)value;

        if( vegDensityMem != vegDensity )
        {
            vegDensityMem = vegDensity;
            GameEventManager.CallVegQualityUpdate();
        }

        GameEventManager.CallQualityUpdate();
    }

    public ElmtType2 GetViewDist()
    {
        return viewDistance;
    }

    public void SetViewDist( int value )
    {
        currentPrefabQuality = PrefabType.CUSTOM;
        viewDistance = (ElmtType2)value;

        GameEventManager.CallQualityUpdate();
    }

    public ElmtType GetShadowQuality()
    {
        return shadowQuality;
    }

    public void SetShadowQuality( int value )
    {
        currentPrefabQuality = PrefabType.CUSTOM;
        shadowQuality = (ElmtType)value;

        GameEventManager.CallQualityUpdate();
    }

    public SwitchType GetSsao()
    {
        return ssao;
    }

    public void SetSsao( int value )
    {
        currentPrefabQuality = PrefabType.CUSTOM;
        ssao = (SwitchType)value;

        GameEventManager.CallQualityUpdate();
    }

    public SwitchType GetMotionBlur()
    {
        return motionBlur;
    }

    public void SetMotionBlur( int value )
    {
        currentPrefabQuality = PrefabType.CUSTOM;
        motionBlur = (SwitchType)value;

        GameEventManager.CallQualityUpdate();
    }

    public SwitchType GetSunshaft()
    {
        return sunshaft;
    }

    public void SetSunshaft( int value )
    {
        currentPrefabQuality = PrefabType.CUSTOM;
        sunshaft = (SwitchType)value;

        GameEventManager.CallQualityUpdate();
    }

    void SetGlobalQuality( PrefabType quality )
    {
        currentPrefabQuality = quality;
        // CUSTOM has no case here, so every option keeps its value.
        switch( currentPrefabQuality )
        {
            case PrefabType.MAX:
                vegDensity = ElmtType.HIGH;
                shadowQuality = ElmtType.HIGH;
                viewDistance = ElmtType2.HIGH;

                ssao = SwitchType.ON;
                motionBlur = SwitchType.ON;
                sunshaft = SwitchType.ON;
                break;
            case PrefabType.HIGH:
                vegDensity = ElmtType.MEDIUM;
                shadowQuality = ElmtType.MEDIUM;
                viewDistance = ElmtType2.HIGH;

                ssao = SwitchType.ON;
                motionBlur = SwitchType.ON;
                sunshaft = SwitchType.ON;
                break;
            case PrefabType.MEDIUM:
                vegDensity = ElmtType.LOW;
                shadowQuality = ElmtType.LOW;
                viewDistance = ElmtType2.MEDIUM;

                ssao = SwitchType.OFF;
                motionBlur = SwitchType.ON;
                sunshaft = SwitchType.OFF;
                break;
            case PrefabType.LOW:
                vegDensity = ElmtType.OFF;
                shadowQuality = ElmtType.OFF;
                viewDistance = ElmtType2.LOW;

                ssao = SwitchType.OFF;
                motionBlur = SwitchType.OFF;
                sunshaft = SwitchType.OFF;
                break;
        }

        // vegDensityMem starts as OFF, the enum default, so the first preset with any vegetation
        // announces it.
        if( vegDensityMem != vegDensity )
        {
            vegDensityMem = vegDensity;
            GameEventManager.CallVegQualityUpdate();
        }

        GameEventManager.CallQualityUpdate();
    }
}
