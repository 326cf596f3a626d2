/*
 * Fades an object and its child renderers between fully transparent and fully opaque by driving
 * the alpha of their _Color and _TintColor. SetOpaque and SetTransparent either jump at once or
 * start a coroutine that steps alpha each frame. Each of them first stops any running fade, so two
 * fades never fight. Child animations play once the object is fully opaque and stop before it
 * turns transparent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class Fader : MonoBehaviour
{
    /// <summary>
    /// Default fade length in seconds.
    /// </summary>
    public const float FADE_TIME = 0.5f;

    /// <summary>
    /// The renderer of this transform used to get the material and its color
    /// </summary>
    private Renderer myRenderer;

    /// <summary>
    /// The other renderers that this renderer should fade out also
    /// </summary>
    private Renderer[] childRenderers;

    void Awake()
    {
        myRenderer = this.renderer;
        // GetComponentsInChildren includes this object's own renderer, so the list also covers the
        // root.
        childRenderers = this.GetComponentsInChildren<Renderer>();
        // With no renderer on the object itself, the first child renderer supplies the starting
        // alpha; with none at all, myRenderer stays null.
        if (myRenderer == null && childRenderers.Length >= 1)
        {
            myRenderer = childRenderers[0];
        }
    }

    public bool IsBlack()
    {
        // This is an exact comparison, so it holds only after alpha is set to exactly 1, as the
        // instant path and the end of a fade do.
        return myRenderer.material.color.a == 1.0f;
    }

    public bool IsTransparent()
    {
        return myRenderer.material.color.a == 0.0f;
    }

    private IEnumerator fadeOut(float myLength)
    {
        // myColor is a local copy, and the loop counts alpha up from its current value: from 0
        // with a length of 0.5 it rises by deltaTime/0.5 per frame, about 30 frames at 60 fps.
        Color myColor = myRenderer.material.color;

        while (myColor.a < 1.0f)
        {
            myColor.a += Time.deltaTime / myLength;
            UpdateColors(myColor.a);
            yield return null;
        }
        // The last step usually overshoots past 1, so alpha is pinned to exactly 1 before the
        // animations start.
        UpdateColors(1);
        foreach (Renderer r in childRenderers)
        {
            if (r == null)
                continue;

            if (r.animation != null)
            {
                r.animation.Play();
            }
        }
    }

    private IEnumerator fadeIn(float myLength)
    {
        // Animations stop before alpha starts falling, not after.
        foreach (Renderer r in childRenderers)
        {
            if (r == null)
                continue;

            if (r.animation != null)
            {
                r.animation.Stop();
            }
        }

        Color myColor = myRenderer.material.color;
        while (myColor.a > 0.0f)
        {
            myColor.a -= Time.deltaTime / myLength;
            UpdateColors(myColor.a);
            yield return null;
        }
        myColor.a = 0.0f;
        // Pins alpha to exactly 0 after the loop overshoots below it, so IsTransparent holds
        // afterwards.
        UpdateColors(0);
    }

    /// <summary>
    /// Sets the object to completely black either intantly or fading out
    /// Alpha 0 -> 255
    /// </summary>
    /// <param name="isInstant"></param>
    public void SetOpaque(bool isInstant, float fadeTime = FADE_TIME)
    {
        // Halts any fade still running so it cannot overwrite the new alpha.
        StopAllCoroutines();
        if (isInstant)
        {
            UpdateColors(1);
            foreach (Renderer r in childRenderers)
            {
                if (r == null)
                    continue;

                if (r.animation != null)
                {
                    r.animation.Play();
                }
            }
        }
        else
        {
            StartCoroutine(fadeOut(fadeTime));
        }
    }

    /// <summary>
    /// Sets the object to completely Transparent either intantly or fading out
    /// Alpha 255 -> 0
    /// </summary>
    /// <param name="isInstant"></param>
    public void SetTransparent(bool isInstant, float fadeTime = FADE_TIME)
    {
        // As in SetOpaque, a pending fade toward opaque must not continue.
        StopAllCoroutines();

        if (isInstant)
        {
            UpdateColors(0);
            foreach (Renderer r in childRenderers)
            {
                if (r == null)
                    continue;

                if (r.animation != null)
                {
                    r.animation.Stop();
                }
            }
        }
        else
        {
            StartCoroutine(fadeIn(fadeTime));
        }
    }

    private void UpdateColors(float val)
    {
        foreach (Renderer r in childRenderers)
        {
            if (r == null)
                continue;

            // Only alpha changes and RGB keeps its value. Reading material gives each renderer its
            // own material instance, so materials shared with other objects are left as they were.
            if (r.material.HasProperty("_Color"))
            {
                Color c = r.material.GetColor("_Color");
                c.a = val;
                r.material.SetColor("_Color", c);
            }

            if (r.material.HasProperty("_TintColor"))
            {
                Color c = r.material.GetColor("_TintColor");
                c.a = val;
                r.material.SetColor("_TintColor", c);
            }
        }
    }
}
