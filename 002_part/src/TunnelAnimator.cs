/*
 * Drives the camera fly-through into another scene. It hides district icons, eases the main camera
 * onto the first camera point, plays the district and root animations, jumps to the second point
 * and starts the tunnel, then has SceneManager load the scene. The callback coroutine fades in a
 * white background, removes this object's camera and hides its renderers, plays the map HUD's
 * white fader, and destroys this object.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class TunnelAnimator : MonoBehaviour
{

    public void StartLoadScene(string sceneName, string districtId, DistrictCameraPoint cameraPoint)
    {
        // When currentIconObjects is null, no icons are hidden.
        if ((HUD.Instance as CityHUD).currentIconObjects != null)
        {
            foreach (GameObject t in (HUD.Instance as CityHUD).currentIconObjects)
            {
                t.SetActive(false);
            }
        }

        StartCoroutine(_StartLoadScene(sceneName, districtId, cameraPoint));
    }

    IEnumerator _StartLoadScene(string sceneName, string districtId, DistrictCameraPoint cameraPoint)
    {
        HUD.Instance.disableHudElementsForMenu(null);

        float speed = 2;
        Camera mainCamera = CityUI.Instance.mainCamera;
        mainCamera.transform.parent = cameraPoint.cameraPoint1;

        while (mainCamera.transform.localPosition == Vector3.zero && mainCamera.transform.localRotation == Quaternion.identity)
        {
            mainCamera.transform.localPosition =
                    ComplexGuiUtilities.ExpApproach(mainCamera.transform.localPosition, Vector3.zero,
                                                    speed, Time.deltaTime / Time.timeScale);

            mainCamera.transform.localRotation = Quaternion.Lerp(mainCamera.transform.localRotation,
                                                                 Quaternion.Euler(new Vector3(0, 270, 0)), speed * Time.deltaTime / Time.timeScale);
            yield return null;
        }

        // Snaps to an exact zero offset and a 270 degree yaw, whatever the loop left behind.
        mainCamera.transform.localPosition = Vector3.zero;
        mainCamera.transform.localEulerAngles = new Vector3(0, 270, 0);

        foreach (Animation districtAnimation in cameraPoint.districtAnimations)
        {
            districtAnimation.Play();
        }
        cameraPoint.cameraPoint1.root.animation.Play();

        // Waits the length of the root animation's clip before switching to the second camera
        // point.
        yield return new WaitForSeconds(cameraPoint.cameraPoint1.root.animation.clip.length);

        mainCamera.transform.parent = cameraPoint.cameraPoint2;

        mainCamera.transform.localPosition = Vector3.zero;
        mainCamera.transform.localEulerAngles = new Vector3(0, 270, 0);

        cameraPoint.tunnelAnimation.Play();
        // Moves the tunnel's parent to the scene root before adding the DontDestroyOnLoad
        // component to it.
        cameraPoint.tunnelAnimation.transform.parent.parent = null;
        cameraPoint.tunnelAnimation.transform.parent.gameObject.AddComponent<DontDestroyOnLoad>();

        // The cleanup coroutine is started from the callback passed to SceneManager, on this same
        // component.
        SceneManager.Instance.OnLoadScene(sceneName, SceneManager.FadeOutType.FADE_OUT,
             SceneManager.FadeInType.FADE_IN, () => { StartCoroutine(sceneLoaded(cameraPoint)); });
    }

    private IEnumerator sceneLoaded(DistrictCameraPoint cameraPoint)
    {
        HUD.Instance.disableHudElementsForMenu(null);

        yield return new WaitForSeconds(2f);
        cameraPoint.whiteBG.Play();
        yield return new WaitForSeconds(cameraPoint.whiteBG.clip.length);

        // Removes only the Camera component, not its GameObject, then hides every renderer under
        // this object, which stays in place until the fader finishes.
        Destroy(GetComponentInChildren<Camera>());
        foreach (UnityEngine.Renderer renderers in GetComponentsInChildren<UnityEngine.Renderer>())
        {
            renderers.enabled = false;
        }

        HUD.Instance.enableHudElementsForMenu(null);
        (HUD.Instance as MapCustomizationHud).whiteFader.renderer.enabled = true;
        (HUD.Instance as MapCustomizationHud).whiteFader.gameObject.animation.Play();
        MapManager.Instance.mainCamera.gameObject.SetActive(true);
        yield return new WaitForSeconds((HUD.Instance as MapCustomizationHud).whiteFader.gameObject.animation.clip.length);

        (HUD.Instance as MapCustomizationHud).whiteFader.enabled = false;
        if (MapManager.Instance != null)
        {
            MapManager.Instance.CheckForTutorials();
        }
        // Clears the AccountManager flag before this object destroys itself.
        AccountManager.Instance.isTunnelAnimator = false;
        Destroy(gameObject);
    }
}
