/*
 * Drives one additively loaded scene toward a requested state by polling. Set records VISIBLE,
 * IN_MEMORY or REMOVED. Each Tick reads whether the scene is valid and whether this instance's own
 * load has finished, then starts an asynchronous load or unload if one is needed. IN_MEMORY is a
 * load held with scene activation off, which Unity keeps from finishing until activation is
 * allowed.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

[System.Serializable]
public class SceneInstance
{
    public enum State { VISIBLE, REMOVED, IN_MEMORY, }

    string sceneName = null;
    AsyncOperation asynchLoad = null;
    AsyncOperation asynchUnload = null;
    bool flag = false;

    State requiredState;
    State currentState;

    public SceneInstance( string sceneName )
    {
        this.sceneName = sceneName;
        this.currentState = State.REMOVED;
    }

    public void Set( State requiredState )
    {
        this.requiredState = requiredState;
    }

    public void Tick()
    {
        Scene scene = SceneManager.GetSceneByName( sceneName );
        bool isValid = scene.IsValid();

        // Visible needs this instance's own load to have finished, so a valid scene whose load is
        // still running or held counts as IN_MEMORY.
        if( !isValid )
        {
            currentState = State.REMOVED;
        }
        else if( !Visible() )
        {
            currentState = State.IN_MEMORY;
        }
        else
        {
            currentState = State.VISIBLE;
        }

        if( currentState != requiredState )
        {
            switch( requiredState )
            {
                case State.VISIBLE:
                    if( isValid )
                    {
                        if( asynchLoad != null )
                        {
                            asynchLoad.allowSceneActivation = true;
                        }
                    }
                    else
                    {
                        Load( true );
                    }
                break;

                case State.REMOVED:
                    // A held load is released first, because Unload is reached only once the load
                    // has finished.
                    if( asynchLoad != null )
                    {
                        asynchLoad.allowSceneActivation = true;
                    }

                    if( Visible() )
                    {
                        Unload();
                    }
                break;

                case State.IN_MEMORY:
                    if( !isValid ) // Not valid
                    {
                        Load( false );
                    }
                    else if( Visible() )
                    {
                        // A visible scene is unloaded completely. Once it is gone, a later Tick
                        // sees REMOVED and starts a held load again.
                        Unload();
                    }
                break;
            }
        }
    }

    void Load( bool allowSceneActivation = true ) /*used from tick only!*/
    {
        // One load per instance: the handle stays set until Unload clears it. Each method clears
        // the other's handle, so the opposite step can be issued later.
        if( asynchLoad != null ) { return; }

        asynchLoad = SceneManager.LoadSceneAsync( sceneName, LoadSceneMode.Additive );
        asynchLoad.allowSceneActivation = allowSceneActivation;
        asynchUnload = null;
    }

    void Unload() /*used from tick only!*/
    {
        if( asynchUnload != null ) { return; }

        asynchUnload = SceneManager.UnloadSceneAsync( sceneName );
        asynchLoad = null;
    }

    bool Loaded()
    {
        return( asynchLoad != null && asynchLoad.progress >= 0.9f );
    }

    bool Visible()
    {
        if( asynchLoad == null )
        {
            return false;
        }

        return asynchLoad.isDone;
    }

    public bool IsReady()
    {
        return Visible() && IsValid();
    }

    public bool ToMemory()
    {
        return requiredState == State.IN_MEMORY;
    }

    public bool ToRemove()
    {
        return requiredState == State.REMOVED;
    }

    public bool Removed()
    {
        // Also requires the scene to be gone from SceneManager, not only the two states to match.
        return currentState == State.REMOVED && requiredState == State.REMOVED && !IsValid();
    }

    public bool IsValid()
    {
        Scene scene = SceneManager.GetSceneByName( sceneName );
        return scene.IsValid();
    }

    public void SetFlag( bool flag )
    {
        this.flag = flag;
    }

    public bool GetFlag()
    {
        return this.flag;
    }

    public string GetScene()
    {
        return sceneName;
    }
}
