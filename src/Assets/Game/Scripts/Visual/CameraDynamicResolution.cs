/*
 * Renders the camera into an off-screen texture sized by the ResolutionManager and copies it to
 * the screen after each render. The texture is rebuilt at start and on each resolution event.
 */
using UnityEngine;

public class CameraDynamicResolution : MonoBehaviour {
    private RenderTexture camRenderTarget;

    void Start() {
        ResolutionUpdate();
    }

    void OnEnable() {
        GameEventManager.OnResolutionUpdate += ResolutionUpdate;
    }

    void OnDisable() {
        GameEventManager.OnResolutionUpdate -= ResolutionUpdate;
    }

    void ResolutionUpdate() {
        // Frees the old texture before replacing it, so resolution changes do not leave textures
        // behind.
        if(camRenderTarget != null) Destroy(camRenderTarget);
        camRenderTarget = new RenderTexture(ResolutionManager.GetCurrentWidth(), ResolutionManager.GetCurrentHeight(), 24);

        // In fullscreen the aspect follows the screen size, and in a window Unity's own aspect is
        // restored.
        if(Screen.fullScreen) {
            GetComponent<Camera>().aspect = (float)Screen.width / (float)Screen.height;
        } else {
            GetComponent<Camera>().ResetAspect();
        }
    }

    void OnPreCull() {
        // Redirected just before culling, so this frame draws into the texture.
        GetComponent<Camera>().targetTexture = camRenderTarget;
    }

    void OnPostRender() {
        GetComponent<Camera>().targetTexture = null;
        // A null destination blits the texture to the screen.
        Graphics.Blit(camRenderTarget, (RenderTexture)null);
    }
}
