/*
 * Keeps the list of selectable screen modes and a pending choice that only ApplySelection puts
 * into effect. Init builds the list from the display modes taller than 600 pixels and marks the
 * current mode as applied. ResetResolution then picks a starting mode from video memory and
 * applies it in fullscreen. Menu actions step or toggle the pending values, and the string getters
 * report either the applied or the pending choice.
 */
using System.Collections.Generic;
using UnityEngine;

public class ResolutionManager
{
    #region vars

    /// <summary>
    /// Filled by Init; every index below points into it, so Init must run before any other call.
    /// </summary>
    static List<Resolution> compatibleResolutions = new List<Resolution>();

    /// <summary>
    /// -1 until Init runs, and ApplySelection does nothing while it stays negative.
    /// </summary>
    static int resApplied = -1;
    static int resToApply = -1;
    /// <summary>
    /// The size of the last list entry. Fullscreen always uses this size, whatever entry is
    /// selected.
    /// </summary>
    static int fullScreenWidth;
    static int fullScreenHeight;

    static bool appliedFullscreen = true;
    static bool toApplyFullscreen = true;

    #endregion

    public static void Init()
    {
        Resolution res = new Resolution();
        compatibleResolutions.Clear();
        for( int i = 0; i < Screen.resolutions.Length; ++i )
        {
            if( Screen.resolutions[i].height > 600 )
            {
                // Compares only with the entry added last, so modes that differ only in refresh
                // rate and sit next to each other collapse into one.
                if( compatibleResolutions.Count == 0 || res.width != Screen.resolutions[i].width || res.height != Screen.resolutions[i].height )
                {
                    compatibleResolutions.Add( Screen.resolutions[i] );
                    res = Screen.resolutions[i];

                    if( Screen.resolutions[i].width == Screen.currentResolution.width )
                    {
                        if( Screen.resolutions[i].height == Screen.currentResolution.height )
                        {
                            resApplied = compatibleResolutions.Count - 1;
                            resToApply = compatibleResolutions.Count - 1;
                        }
                    }
                }
            }
        }
        if( compatibleResolutions.Count == 0 )
        {
            compatibleResolutions.Add( Screen.currentResolution );
            resApplied = 0;
        }
        // When the current mode is not in the list, the last entry is taken as applied.
        if( resApplied < 0 )
        {
            resApplied = compatibleResolutions.Count - 1;
            resToApply = compatibleResolutions.Count - 1;
        }

        appliedFullscreen = Screen.fullScreen;
        toApplyFullscreen = Screen.fullScreen;

        fullScreenWidth = compatibleResolutions[compatibleResolutions.Count - 1].width;
        fullScreenHeight = compatibleResolutions[compatibleResolutions.Count - 1].height;

        ResetResolution();
    }

    static void ResetResolution()
    {
        Debug.Log( "SystemInfo.graphicsMemorySize: " + SystemInfo.graphicsMemorySize );

        resToApply = compatibleResolutions.Count - 1;
        toApplyFullscreen = true;

        // Target height by video memory in megabytes: up to 2050 gives 600, up to 3080 gives 700,
        // and more gives 1080. The first entry at least that tall wins. For example, heights 720,
        // 900 and 1080 with 3072 MB pick 720; if no entry is tall enough, the last entry stays
        // selected.
        int targetH = 1080;
        if( SystemInfo.graphicsMemorySize <= 2050 )
        {
            targetH = 600;
        }
        else if( SystemInfo.graphicsMemorySize <= 3080 )
        {
            targetH = 700;
        }

        if( targetH > 0 )
        {
            for( int i = 0; i < compatibleResolutions.Count; ++i )
            {
                if( compatibleResolutions[i].height >= targetH )
                {
                    resToApply = i;
                    break;
                }
            }
        }

        ApplySelection();
    }

    public static void ChangeResolution()
    {
        // Steps back one entry and wraps from the first to the last. Nothing takes effect until
        // ApplySelection runs.
        resToApply--;
        if( resToApply >= compatibleResolutions.Count )
        {
            resToApply = 0;
        }
        if( resToApply < 0 )
        {
            resToApply = compatibleResolutions.Count - 1;
        }
    }

    public static void ChangeFullScreen()
    {
        toApplyFullscreen = !toApplyFullscreen;
    }

    public static string GetResString( bool getApplied )
    {
        if( getApplied )
        {
            return compatibleResolutions[resApplied].width + " x " + compatibleResolutions[resApplied].height;
        }
        return compatibleResolutions[resToApply].width + " x " + compatibleResolutions[resToApply].height;
    }

    public static string GetWindowString( bool getApplied )
    {
        if( getApplied )
        {
            // Fullscreen maps to the window-off text.
            return appliedFullscreen ? LangSystem.script.Get( "menu.general.window.off" ) : LangSystem.script.Get( "menu.general.window.on" );
        }
        return toApplyFullscreen ? LangSystem.script.Get( "menu.general.window.off" ) : LangSystem.script.Get( "menu.general.window.on" );
    }

    public static void ApplySelection()
    {
        // Skips the change when the pending mode and fullscreen flag both match what is applied.
        if( ( resApplied < 0 ) || ( resApplied == resToApply && appliedFullscreen == toApplyFullscreen ) )
        {
            return;
        }
        Debug.Log( "Change Resolution from" + GetResString( true ) + " (" + appliedFullscreen + ") to " + GetResString( false ) + " (" + toApplyFullscreen + ")" );

        resApplied = resToApply;
        appliedFullscreen = toApplyFullscreen;

        // In fullscreen, the selected entry changes only the stored index and the texts, not the
        // size that is set.
        if( toApplyFullscreen )
        {
            Screen.SetResolution( fullScreenWidth, fullScreenHeight, true );
        }
        else
        {
            Screen.SetResolution( compatibleResolutions[resToApply].width, compatibleResolutions[resToApply].height, false );
        }

        GameEventManager.CallResolutionUpdate();
    }

    /// <summary>
    /// Reports the applied list entry, which in fullscreen can differ from the size actually set.
    /// </summary>
    public static int GetCurrentWidth()
    {
        return compatibleResolutions[resApplied].width;
    }

    public static int GetCurrentHeight()
    {
        return compatibleResolutions[resApplied].height;
    }
}
