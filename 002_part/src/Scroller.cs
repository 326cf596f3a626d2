/*
 * Scrolls a grid of entry objects, parented under scrollObjects, along one axis inside the bounds
 * of scrollCollider. Input comes from mouse drags, short flicks, the next and previous buttons,
 * and the scroll-to calls. Entries are added with OnAddEntry and laid out in rows; OnUpdate then
 * measures their span from their colliders, turns this component on only when that span plus
 * overScrollAmount exceeds the collider, and resets the content to its rest position. Update turns
 * mouse input, raycast against scrollCollider, into direct moves or a flick target. LateUpdate
 * then clamps and eases the content back inside its range and glides it towards the flick target
 * or the nearest grid step. When flipX is set, x positions are mirrored about the collider centre
 * before range work and mirrored back before being written.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class Scroller : MonoBehaviour
{
    /// <summary>
    /// How far, in world units, the content may be dragged past either end of its range before
    /// LateUpdate pins it.
    /// </summary>
    public float maxDragDistance = 100f;
    /// <summary>
    /// Rate used as Time.deltaTime * snapSpeed in every easing Lerp; at 10 and 60 frames per second
    /// each frame closes about a sixth of the remaining gap.
    /// </summary>
    public float snapSpeed = 10f;
    /// <summary>
    /// Multiplies the pointer travel of a quick release to get the flick target's distance from the
    /// current position.
    /// </summary>
    public float flickSpeed = 1.5f;
    public float scrollIndicatorFadeOutTime = 2f;
    /// <summary>
    /// Grid spacing per column and per row, used by OnAddEntry and RecalcPositions; LateUpdate's
    /// square-up also treats them as the step between snap points, so their sign matters there.
    /// </summary>
    public float xDistanceBetweenEntries = -265f;
    public float yDistanceBetweenEntries = -170f;
    /// <summary>
    /// Columns per row; it must not be zero, because entry indices are divided and taken modulo by
    /// it.
    /// </summary>
    public int numEntriesPerLine = 3;
    /// <summary>
    /// When set, its local position is the grid origin for entries; otherwise the origin is the
    /// local zero of scrollObjects.
    /// </summary>
    public Transform itemPrefabMountPivot;
    /// <summary>
    /// When true, the next and previous buttons are deactivated while the content fits and
    /// reactivated once it overflows.
    /// </summary>
    public bool hidesButtonsWhenCantScroll;
    /// <summary>
    /// When true, LateUpdate eases towards the nearest grid step whenever the mouse button is up,
    /// instead of following a flick.
    /// </summary>
    public bool shouldSquareUpAfterUserLetsGo;

    public int NumberOfEntries
    {
        get { return entries.Count; }
    }

    public List<GameObject> Entries
    {
        get { return entries; }
    }

    /// <summary>
    /// The scroll area: its world bounds define every rest position and range, and flipX requires
    /// it to be a BoxCollider.
    /// </summary>
    public Collider scrollCollider;
    /// <summary>
    /// Parent of all entries; this is the transform that is actually moved.
    /// </summary>
    public Transform scrollObjects;
    /// <summary>
    /// Indicator whose joint1 and joint2 children, found in Awake, are spread apart according to
    /// how much of the content fits.
    /// </summary>
    public Transform scrollIndicator;

    /// <summary>
    /// Content position and pointer hit point at the start of a drag, or when the pointer comes
    /// back onto the collider; drags move the content by the hit's offset from these.
    /// </summary>
    private Vector3 startSliderPosition;
    private Vector3 startHitPosition;
    public bool isHorizontal;
    public bool centreWhenNotScrolling;
    public bool flipX;
    /// <summary>
    /// How far the entries' span plus overScrollAmount exceeds the collider along the scroll axis;
    /// positive means scrolling is possible, and it sets the far end of the range.
    /// </summary>
    private float extraLengthOfEntries;
    /// <summary>
    /// Extra room added to the measured span, so content can scroll this much further than its
    /// colliders reach.
    /// </summary>
    public float overScrollAmount;

    /// <summary>
    /// Time.time at touch start; releases within 0.3 s of it count as flicks.
    /// </summary>
    private float touchStartTime;
    /// <summary>
    /// World coordinate on the scroll axis that LateUpdate lerps towards while isFlicked is set.
    /// </summary>
    private float flickTargetposition;

    private List<GameObject> entries = new List<GameObject>();

    private bool isFlicked;
    /// <summary>
    /// Half the extent, along the scroll axis, of an entry collider as measured in
    /// calculateLengthOfEntries; rest positions sit this far in from the collider edge.
    /// </summary>
    private float sizeOfOneEntry;

    /// <summary>
    /// True from a touch that hits the collider until the button is released.
    /// </summary>
    private bool isActive;
    /// <summary>
    /// Marks that the pointer left the collider mid-drag, so the next hit resets the drag reference
    /// points.
    /// </summary>
    private bool isOffSlider;

    public GUIButton nextButton;
    public GUIButton previousButton;

    private Transform scrollIndicatorTop;
    private Transform scrollIndicatorBottom;
    private float scrollIndicatorSize;
    private float lengthOfEntries;
    private bool isScrollerActive;
    /// <summary>
    /// Initially true and set again by OnAddEntry, so Start lays out the content once; after Start,
    /// callers must call OnUpdate themselves.
    /// </summary>
    private bool needsUpdating = true;

    void Awake()
    {
        // The joints are looked up by path under the indicator; the vertical branch of
        // updateScrollLength tolerates their absence.
        scrollIndicatorTop = scrollIndicator.Find("Translate/joint1");
        scrollIndicatorBottom = scrollIndicator.Find("Translate/joint2");
    }

    void Start()
    {
        // Start runs once, so entries added later are only measured when OnUpdate or OnRemoveEntry
        // is called.
        if (needsUpdating)
        {
            OnUpdate();
        }
    }

    /// <summary>
    /// Mirrors x about the world x of the box centre, taken as the local centre plus the collider
    /// transform's world x, so scale and rotation are not applied; y and z pass through. Applying
    /// it twice returns the input, which is why callers flip, edit the axis and flip back. Example:
    /// centre 10 and x 4 give 16. A non-box collider makes the cast null and throws.
    /// </summary>
    private Vector3 flipAboutColliderCentre(Vector3 toFlip)
    {
        Vector3 startPosition = toFlip;
        float colliderCenter = (scrollCollider as BoxCollider).center.x + scrollCollider.transform.position.x;
        startPosition.x -= colliderCenter;
        startPosition.x = -startPosition.x;
        startPosition.x += colliderCenter;

        return startPosition;
    }

    /// <summary>
    /// Re-measures the entries, updates range, buttons and indicator, and drops any pending flick.
    /// Unless moveScrollObjects is false, it also places the content at its rest position and aims
    /// the flick target there.
    /// </summary>
    public void OnUpdate(bool moveScrollObjects = true)
    {
        // This also sets enabled, which the centring tests below read; while disabled, Unity stops
        // calling Update and LateUpdate, so a list that fits takes no input.
        updateScrollLength();
        isFlicked = false;

        if (moveScrollObjects)
        {
            Vector3 startPosition = scrollObjects.position;
            if (flipX)
            {
                startPosition = flipAboutColliderCentre(startPosition);
            }

            if (isHorizontal)
            {
                // Centring applies only when the content fits. Example: collider from 0 to 600,
                // span 400, half entry 50 gives x = 300 - 200 + 50 = 150.
                if (centreWhenNotScrolling && !enabled)
                {
                    float centreOfScroll = (scrollCollider.bounds.min.x + scrollCollider.bounds.max.x) / 2f;
                    startPosition.x = centreOfScroll - lengthOfEntries / 2f + sizeOfOneEntry;
                }
                else
                {
                    // Rest position: the content sits half an entry in from the collider's left
                    // edge.
                    startPosition.x = (scrollCollider.bounds.min.x) + sizeOfOneEntry;
                }
            }
            else
            {
                // Vertical rest is half an entry below the top edge; when centring, it drops by
                // half the unused height, e.g. a collider 300 high with span 200 shifts down 50.
                startPosition.y = (scrollCollider.bounds.max.y) - sizeOfOneEntry;
                if (centreWhenNotScrolling && !enabled)
                {
                    startPosition.y -= (scrollCollider.bounds.size.y - lengthOfEntries) / 2f;
                }
            }
            if (flipX)
            {
                startPosition = flipAboutColliderCentre(startPosition);
            }
            scrollObjects.position = startPosition;
            flickTargetposition = isHorizontal ? startPosition.x : startPosition.y;
        }

        needsUpdating = false;
    }

    /// <summary>
    /// Sets the content's scroll axis to world 0 at once and aims the flick target there; the
    /// infinity test keeps a non-finite position from becoming a target.
    /// </summary>
    public void OnScrollToStart()
    {
        Vector3 startPosition = scrollObjects.position;
        if (isHorizontal)
        {
            startPosition.x = 0;
        }
        else
        {
            startPosition.y = 0;
        }
        scrollObjects.position = startPosition;

        if (!float.IsInfinity(startPosition.x) && !float.IsInfinity(startPosition.y) && !float.IsInfinity(startPosition.z))
        {
            isFlicked = true;
            flickTargetposition = isHorizontal ? startPosition.x : startPosition.y;
        }
    }

    /// <summary>
    /// Indices outside 1 to Count-1, including 0 and negatives, use index 0. Horizontally each
    /// index moves half an entry from the left edge. Vertically each index moves one full entry,
    /// e.g. half entry 50 and index 3 give max.y + 300 - 50. Only the flick target changes;
    /// LateUpdate moves the content.
    /// </summary>
    public void OnScrollToIndex(int scrollIndex)
    {
        int scrollToIndex = 0;
        if (scrollIndex < entries.Count && scrollIndex > 0)
        {
            scrollToIndex = scrollIndex;
        }
        Vector3 scrollToPosition = scrollObjects.position;
        if (isHorizontal)
        {
            scrollToPosition.x = scrollCollider.bounds.min.x + (scrollToIndex * sizeOfOneEntry);
        }
        else if (scrollToIndex > 0)
        {
            scrollToPosition.y = scrollCollider.bounds.max.y + ((scrollToIndex * sizeOfOneEntry) * 2) - sizeOfOneEntry;
        }
        else
        {
            scrollToPosition.y = scrollCollider.bounds.max.y - sizeOfOneEntry;
        }

        if (!float.IsInfinity(scrollToPosition.x) && !float.IsInfinity(scrollToPosition.y) && !float.IsInfinity(scrollToPosition.z))
        {
            isFlicked = true;
            flickTargetposition = isHorizontal ? scrollToPosition.x : scrollToPosition.y;
        }
    }

    /// <summary>
    /// Targets collider min plus span minus half an entry on the scroll axis, mirrored through the
    /// collider centre when flipX is set; only the flick target changes.
    /// </summary>
    public void OnScrollToEnd()
    {
        Vector3 startPosition = scrollObjects.position;
        if (flipX)
        {
            startPosition = flipAboutColliderCentre(startPosition);
        }

        if (isHorizontal)
        {
            startPosition.x = (scrollCollider.bounds.min.x) + lengthOfEntries - sizeOfOneEntry;
        }
        else
        {
            startPosition.y = scrollCollider.bounds.min.y + lengthOfEntries - sizeOfOneEntry;
        }

        if (flipX)
        {
            startPosition = flipAboutColliderCentre(startPosition);
        }

        // With no colliders, calculateLengthOfEntries returns infinity, making this target
        // infinite; the check then leaves the flick state untouched.
        if (!float.IsInfinity(startPosition.x) && !float.IsInfinity(startPosition.y) && !float.IsInfinity(startPosition.z))
        {
            isFlicked = true;
            flickTargetposition = isHorizontal ? startPosition.x : startPosition.y;
        }
    }

    /// <summary>
    /// Object.Destroy takes effect after the current frame, and neither the layout nor the range is
    /// recomputed here.
    /// </summary>
    public void OnClearEntries()
    {
        foreach (GameObject obj in entries)
        {
            Object.Destroy(obj);
        }
        entries.Clear();
    }

    /// <summary>
    /// Places the new entry in the grid and names it by its index. Example with 3 per line: the
    /// fifth entry, index 4, lands in column 1 and row 1, offset by one x and one y spacing. Only
    /// needsUpdating is set, so the range stays stale until OnUpdate runs.
    /// </summary>
    public void OnAddEntry(GameObject obj)
    {
        entries.Add(obj);
        // Assigning transform.parent keeps the world position, which the local position below then
        // overwrites.
        obj.transform.parent = scrollObjects;
        obj.transform.localEulerAngles = Vector3.zero;

        Vector3 localPos = (itemPrefabMountPivot != null) ?
                           itemPrefabMountPivot.localPosition :
                           Vector3.zero;
        localPos.x += xDistanceBetweenEntries * ((entries.Count - 1) % numEntriesPerLine);
        localPos.y += yDistanceBetweenEntries * ((entries.Count - 1) / numEntriesPerLine);
        obj.transform.localPosition = localPos;
        obj.name = (entries.Count - 1).ToString(); // NumberEntries count and assign to new item

        needsUpdating = true;
    }

    /// <summary>
    /// Lays out all entries again with the same grid formula as OnAddEntry, so a removal leaves no
    /// gap, and renames each entry to its new index.
    /// </summary>
    private void RecalcPositions()
    {
        for (int i = 0; i < entries.Count; i++)
        {
            GameObject entry = entries[i];
            Vector3 localPos = (itemPrefabMountPivot != null) ?
                               itemPrefabMountPivot.localPosition :
                               Vector3.zero;
            localPos.x += xDistanceBetweenEntries * (i % numEntriesPerLine);
            localPos.y += yDistanceBetweenEntries * (i / numEntriesPerLine);
            entry.transform.localPosition = localPos;
            entry.name = i.ToString(); // NumberEntries count and assign to new item
        }
    }

    /// <summary>
    /// Objects that are not entries are ignored. Otherwise the object is destroyed, the gap is
    /// closed, and OnUpdate runs, which also puts the content back at its rest position.
    /// </summary>
    public void OnRemoveEntry(GameObject obj)
    {
        if (entries.Remove(obj))
        {
            Object.Destroy(obj);
            RecalcPositions();
            OnUpdate();
        }
    }

    /// <summary>
    /// Derives the span, the extra length and the enabled state, then sets buttons and indicator to
    /// match. Example: span 440, collider height 300 and overScrollAmount 0 give extra 140, so
    /// scrolling is on.
    /// </summary>
    private void updateScrollLength()
    {
        lengthOfEntries = calculateLengthOfEntries();
        if (isHorizontal)
        {
            extraLengthOfEntries = lengthOfEntries - scrollCollider.bounds.size.x + overScrollAmount;
        }
        else
        {
            extraLengthOfEntries = lengthOfEntries - scrollCollider.bounds.size.y + overScrollAmount;
        }

        bool shouldActive = extraLengthOfEntries > 0f;
        enabled = shouldActive;
        // Content that fits is snapped to its rest position here, so even OnUpdate(false) leaves
        // it there.
        if (!shouldActive)
        {
            Vector3 startPosition = scrollObjects.position;
            if (flipX)
            {
                startPosition = flipAboutColliderCentre(startPosition);
            }
            if (isHorizontal)
            {
                startPosition.x = scrollCollider.bounds.min.x + sizeOfOneEntry;
            }
            else
            {
                startPosition.y = scrollCollider.bounds.max.y - sizeOfOneEntry;
            }
            if (flipX)
            {
                startPosition = flipAboutColliderCentre(startPosition);
            }
            scrollObjects.position = startPosition;

            // When scrolling is not needed the buttons are shown unless hidesButtonsWhenCantScroll
            // is set; they are disabled further down because the extra length is then negative.
            if (nextButton != null)
                nextButton.gameObject.SetActive(!hidesButtonsWhenCantScroll);
            if (previousButton != null)
                previousButton.gameObject.SetActive(!hidesButtonsWhenCantScroll);
        }
        else if (hidesButtonsWhenCantScroll)
        {
            if (nextButton != null)
                nextButton.gameObject.SetActive(true);
            if (previousButton != null)
                previousButton.gameObject.SetActive(true);
        }
        // The indicator is shown only when scrolling is possible.
        scrollIndicator.gameObject.SetActive(shouldActive);

        // An extra length of exactly zero leaves scrolling off but still enables the buttons and
        // sizes the indicator below.
        if (extraLengthOfEntries < 0)
        {
            if (nextButton != null)
                nextButton.disable();
            if (previousButton != null)
                previousButton.disable();
        }
        else
        {
            if (nextButton != null)
                nextButton.enable();
            if (previousButton != null)
                previousButton.enable();

            if (isHorizontal)
            {
                // The indicator's half-length is size squared over twice the span, so it shrinks
                // as the span grows; e.g. size 300 and span 440 give about 102. The vertical
                // branch uses the same formula.
                scrollIndicatorSize = scrollCollider.bounds.size.x / (lengthOfEntries / scrollCollider.bounds.size.x) / 2;
                Vector3 position = scrollIndicatorTop.position;
                position.x = scrollIndicator.position.x + scrollIndicatorSize;
                scrollIndicatorTop.position = position;
                scrollIndicatorBottom.position = scrollIndicator.position - new Vector3(scrollIndicatorSize, 0, 0);
            }
            else
            {
                scrollIndicatorSize = scrollCollider.bounds.size.y / (lengthOfEntries / scrollCollider.bounds.size.y) / 2;
                if (scrollIndicatorTop != null && scrollIndicatorBottom != null)
                {
                    scrollIndicatorTop.position = scrollIndicator.position + new Vector3(0, scrollIndicatorSize, 0);
                    scrollIndicatorBottom.position = scrollIndicator.position - new Vector3(0, scrollIndicatorSize, 0);
                }
            }
        }
    }

    /// <summary>
    /// A press starts a touch, holding drags, and a quick release sets a flick target; the press
    /// frame itself only records the touch.
    /// </summary>
    void Update()
    {
        Vector3 startPosition = scrollObjects.position;
        if (Input.GetMouseButtonDown(0))
        {
            SetInitialTouch();
        }
        else if (isActive)
        {
            if (Input.GetMouseButton(0))
            {
                bool hitscrollBar = false;
                foreach (Camera cam in Camera.allCameras)
                {
                    // Only cameras that render the collider's layer are tested, and the first one
                    // whose ray hits the collider moves the content.
                    if ((cam.cullingMask & (1 << scrollCollider.gameObject.layer)) != 0)
                    {
                        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
                        RaycastHit hit;
                        if (scrollCollider.Raycast(ray, out hit, cam.farClipPlane))
                        {
                            hitscrollBar = true;
                            // After the pointer has left the collider, the reference points are
                            // reset on re-entry, so the content continues from where it is instead
                            // of jumping by the distance moved outside.
                            if (isOffSlider)
                            {
                                startSliderPosition = startPosition;
                                startHitPosition = hit.point;
                                isOffSlider = false;
                            }

                            Vector3 position = startPosition;
                            if (isHorizontal)
                            {
                                // Content follows the hit's travel since the reference point one
                                // for one.
                                position.x = startSliderPosition.x + (hit.point.x - startHitPosition.x);
                            }
                            else
                            {
                                position.y = startSliderPosition.y + (hit.point.y - startHitPosition.y);
                            }
                            startPosition = position;

                            scrollObjects.position = startPosition;
                            break;
                        }
                    }
                }

                // Frames with the pointer off the collider leave the content where it is.
                if (!hitscrollBar)
                {
                    isOffSlider = true;
                }
            }
            else if (Input.GetMouseButtonUp(0))
            {
                // A release within 0.3 s of the touch is a flick. Example: content y 20, hit 30
                // above the start hit and flickSpeed 1.5 give target 65. The loop does not stop at
                // the first hit, so a later camera that also hits overrides the target.
                if (isActive && Time.time < touchStartTime + 0.3f)
                {
                    foreach (Camera cam in Camera.allCameras)
                    {
                        if ((cam.cullingMask & (1 << scrollCollider.gameObject.layer)) != 0)
                        {
                            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
                            RaycastHit hit;
                            if (scrollCollider.Raycast(ray, out hit, cam.farClipPlane))
                            {
                                isFlicked = true;
                                if (isHorizontal)
                                {
                                    flickTargetposition = startPosition.x + (hit.point.x - startHitPosition.x) * flickSpeed;
                                }
                                else
                                {
                                    flickTargetposition = startPosition.y + (hit.point.y - startHitPosition.y) * flickSpeed;
                                }
                                touchStartTime = 0f;
                            }
                        }
                    }
                }

                // Any release ends the touch, whether or not it was a flick.
                isActive = false;

            }
        }
    }

    /// <summary>
    /// Runs after Update each frame: first it limits the content along the scroll axis, then eases
    /// it towards a grid step or a flick target, and writes the result once at the end.
    /// </summary>
    void LateUpdate()
    {
        Vector3 startPosition = scrollObjects.position;

        if (flipX)
        {
            startPosition = flipAboutColliderCentre(startPosition);
        }

        // The horizontal range runs from min.x + half an entry - extra up to min.x + half an
        // entry. Content past either end by more than maxDragDistance is pinned 0.01 inside that
        // limit, which puts it in the easing branch on the next frame. Content within
        // maxDragDistance eases back once the button is up. Either case cancels a flick.
        if (isHorizontal)
        {
            if (startPosition.x > scrollCollider.bounds.min.x + maxDragDistance + sizeOfOneEntry)
            {
                startPosition.x = scrollCollider.bounds.min.x + maxDragDistance + sizeOfOneEntry - 0.01f;
                isFlicked = false;
            }
            else if (startPosition.x > scrollCollider.bounds.min.x + sizeOfOneEntry && !Input.GetMouseButton(0))
            {
                startPosition.x = Mathf.Lerp(startPosition.x, scrollCollider.bounds.min.x + sizeOfOneEntry, Time.deltaTime * snapSpeed);
                isFlicked = false;
            }

            else if (startPosition.x < (scrollCollider.bounds.min.x - extraLengthOfEntries + sizeOfOneEntry - maxDragDistance))
            {
                startPosition.x = scrollCollider.bounds.min.x - extraLengthOfEntries + sizeOfOneEntry - maxDragDistance + 0.01f;
                isFlicked = false;
            }
            else if (startPosition.x < (scrollCollider.bounds.min.x - extraLengthOfEntries + sizeOfOneEntry) && !Input.GetMouseButton(0))
            {
                startPosition.x = Mathf.Lerp(startPosition.x, scrollCollider.bounds.min.x - extraLengthOfEntries + sizeOfOneEntry, Time.deltaTime * snapSpeed);
                isFlicked = false;
            }

        }
        else
        {
            // The vertical range runs from max.y - half an entry, the rest position, up to that
            // plus extra; the same pin, ease and flick-cancel rules apply at both ends.
            if (startPosition.y < scrollCollider.bounds.max.y - maxDragDistance - sizeOfOneEntry)
            {
                startPosition.y = scrollCollider.bounds.max.y - maxDragDistance - sizeOfOneEntry + 0.01f;
                isFlicked = false;
            }
            else if (startPosition.y < (scrollCollider.bounds.max.y - sizeOfOneEntry) && !Input.GetMouseButton(0))
            {
                startPosition.y = Mathf.Lerp(startPosition.y, scrollCollider.bounds.max.y - sizeOfOneEntry, Time.deltaTime * snapSpeed);
                isFlicked = false;
            }
            else if (startPosition.y > scrollCollider.bounds.max.y + extraLengthOfEntries + maxDragDistance - sizeOfOneEntry)
            {
                startPosition.y = scrollCollider.bounds.max.y + extraLengthOfEntries + maxDragDistance - sizeOfOneEntry - 0.01f;
                isFlicked = false;
            }
            else if (startPosition.y > scrollCollider.bounds.max.y + extraLengthOfEntries - sizeOfOneEntry && !Input.GetMouseButton(0))
            {
                startPosition.y = Mathf.Lerp(startPosition.y, scrollCollider.bounds.max.y + extraLengthOfEntries - sizeOfOneEntry, Time.deltaTime * snapSpeed);
                isFlicked = false;
            }
        }

        // Mirrored back here, so the snapping below works on the unmirrored position.
        if (flipX)
        {
            startPosition = flipAboutColliderCentre(startPosition);
        }

        // Square-up picks the grid step nearest the offset from rest. Example, vertical: rest 100,
        // content 260, spacing -170 give offset -160, step round(0.94) = 1, target 100 + 170 =
        // 270. This branch is taken whenever the button is up, so it replaces the flick easing.
        if ( shouldSquareUpAfterUserLetsGo && !Input.GetMouseButton(0) )
        {
            float distanceFromEntry = 0;
            if ( isHorizontal )
            {
                distanceFromEntry = ( ( scrollCollider.bounds.min.x + sizeOfOneEntry ) - startPosition.x );
            }
            else
            {
                distanceFromEntry = ( ( scrollCollider.bounds.max.y - sizeOfOneEntry ) - startPosition.y );
            }

            float sizeOfItem = isHorizontal ? xDistanceBetweenEntries : yDistanceBetweenEntries;

            int closestIndexOnScroller = Mathf.RoundToInt( distanceFromEntry / sizeOfItem );
            Vector3 targetPosition = isHorizontal ? scrollCollider.bounds.min : scrollCollider.bounds.max;
            if ( isHorizontal )
            {
                targetPosition.x = ( scrollCollider.bounds.min.x + sizeOfOneEntry ) - ( closestIndexOnScroller * sizeOfItem );
                startPosition.x = Mathf.Lerp( startPosition.x, targetPosition.x, Time.deltaTime * snapSpeed );
            }
            else
            {
                targetPosition.y = ( scrollCollider.bounds.max.y - sizeOfOneEntry ) - ( closestIndexOnScroller * sizeOfItem );
                startPosition.y = Mathf.Lerp( startPosition.y, targetPosition.y, Time.deltaTime * snapSpeed );
            }
        }
        else
        {
            // Without square-up, a pending flick glides towards its target until a range check
            // above cancels it.
            if (isHorizontal)
            {
                if (isFlicked)
                {
                    startPosition.x = Mathf.Lerp(startPosition.x, flickTargetposition, Time.deltaTime * snapSpeed);
                }

            }
            else
            {
                if (isFlicked)
                {
                    startPosition.y = Mathf.Lerp(startPosition.y, flickTargetposition, Time.deltaTime * snapSpeed);
                }
            }
        }

        scrollObjects.position = startPosition;
    }

    /// <summary>
    /// Starts a touch if the pointer is over the collider, testing cameras that render its layer
    /// and stopping at the first hit. The content and hit positions recorded here are what later
    /// drag and flick offsets are measured from, and clearing isFlicked lets a touch catch content
    /// that is still moving.
    /// </summary>
    private void SetInitialTouch()
    {
        List<Camera> sortedCamList = new List<Camera>();
        foreach (Camera cam in Camera.allCameras)
        {
            if ((cam.cullingMask & (1 << scrollCollider.gameObject.layer)) != 0)
            {
                sortedCamList.Add(cam);
            }
        }

        // Sort the cameras by depth and raycast the sorted array.
        sortedCamList.Sort(delegate(Camera c1, Camera c2)
        {
            // Returning 1 when c1 has the lower depth puts the highest-depth camera first.
            if (c1.depth < c2.depth)
                return 1;
            else
                return -1;
        });

        foreach (Camera cam in sortedCamList)
        {
            Ray ray = cam.ScreenPointToRay(Input.mousePosition);
            RaycastHit hit = new RaycastHit();
            if (scrollCollider.Raycast(ray, out hit, cam.farClipPlane))
            {
                startSliderPosition = scrollObjects.position;
                startHitPosition = hit.point;
                touchStartTime = Time.time;
                isFlicked = false;
                isActive = true;
                isOffSlider = false;
                break;
            }
            // Rays that miss the scroll collider are drawn in the Scene view when they hit any
            // other collider.
            if (Physics.Raycast(ray.origin, ray.direction, out hit))
            {
                Debug.DrawRay(ray.origin, ray.direction * 1000f, Color.yellow);
            }
        }
    }

    private void updateScrollIndicator()
    {
        Vector3 scrollIndicatorPosition = scrollIndicator.position;
        Vector3 scrollIndicatorPositionStore = scrollIndicator.position;
        Vector3 startPosition = scrollObjects.position;
        Vector3 scrollIndicatorTopPosition = scrollIndicatorTop.position;
        Vector3 scrollIndicatorBottomPosition = scrollIndicatorBottom.position;

        if (flipX)
        {
            startPosition = flipAboutColliderCentre(startPosition);
            scrollIndicatorPosition = flipAboutColliderCentre(scrollIndicatorPosition);
            scrollIndicatorTopPosition = flipAboutColliderCentre(scrollIndicatorTopPosition);
            scrollIndicatorBottomPosition = flipAboutColliderCentre(scrollIndicatorBottomPosition);
        }

        float percentageOfScroll;
        if (isHorizontal)
        {
            percentageOfScroll = (scrollCollider.bounds.min.x - startPosition.x) / lengthOfEntries;

            float newXPosition = scrollCollider.bounds.min.x + scrollIndicatorSize + (sizeOfOneEntry / 2) + percentageOfScroll * scrollCollider.bounds.size.x;
            scrollIndicatorPosition.x = newXPosition;
            scrollIndicatorTopPosition.x = Mathf.Min(scrollIndicatorPosition.x + scrollIndicatorSize, scrollCollider.bounds.max.x);
            scrollIndicatorBottomPosition.x = Mathf.Max(scrollIndicatorPosition.x - scrollIndicatorSize, scrollCollider.bounds.min.x);
        }
        else
        {
            percentageOfScroll = (scrollCollider.bounds.max.y - startPosition.y) / lengthOfEntries;

            float newYPosition = scrollCollider.bounds.max.y - scrollIndicatorSize - (sizeOfOneEntry / 2) + percentageOfScroll * scrollCollider.bounds.size.y;
            scrollIndicatorPosition.y = newYPosition;
            scrollIndicatorTopPosition.y = Mathf.Min(scrollIndicatorPosition.y + scrollIndicatorSize, scrollCollider.bounds.max.y);
            scrollIndicatorBottomPosition.y = Mathf.Max(scrollIndicatorPosition.y - scrollIndicatorSize, scrollCollider.bounds.min.y);
        }

        if (flipX)
        {
            scrollIndicatorPosition = flipAboutColliderCentre(scrollIndicatorPosition);
            scrollIndicatorTopPosition = flipAboutColliderCentre(scrollIndicatorTopPosition);
            scrollIndicatorBottomPosition = flipAboutColliderCentre(scrollIndicatorBottomPosition);
        }
        scrollIndicator.position = scrollIndicatorPosition;
        scrollIndicatorTop.position = scrollIndicatorTopPosition;
        scrollIndicatorBottom.position = scrollIndicatorBottomPosition;

        if (!isScrollerActive)
        {
            if (Vector3.Distance(scrollIndicator.position, scrollIndicatorPositionStore) > 0.1f)
            {
                fadeInScroller();
            }
        }
        else
        {
            if (isScrollerActive && Vector3.Distance(scrollIndicator.position, scrollIndicatorPositionStore) < 0.1f &&
                                     !Input.GetMouseButton(0))
            {
                fadeOutScroller();
            }
        }
    }

    private void fadeInScroller()
    {
        isScrollerActive = true;
        FadeOut[] fades = scrollIndicator.gameObject.GetComponentsInChildren<FadeOut>();
        foreach (FadeOut fade in fades)
        {
            Object.Destroy(fade);
        }
        FadeIn fadeIn = scrollIndicator.gameObject.AddComponent<FadeIn>();
        fadeIn.startFadedOut = true;
        fadeIn.fadeDuration = 0.1f;
    }

    private void fadeOutScroller()
    {
        isScrollerActive = false;
        FadeIn[] fades = scrollIndicator.gameObject.GetComponentsInChildren<FadeIn>();
        foreach (FadeIn fade in fades)
        {
            Object.Destroy(fade);
        }
        FadeOut fadeOut = scrollIndicator.gameObject.AddComponent<FadeOut>();
        fadeOut.fadeSpeedModifier = scrollIndicatorFadeOutTime;
    }

    /// <summary>
    /// Measures the entries' span along the scroll axis from their colliders: each entry's first
    /// child collider or, when there are no entries, every collider under scrollObjects. minY and
    /// maxY hold x values when horizontal. sizeOfOneEntry takes the size of whichever collider last
    /// set a new extreme and is then halved. Example, vertical colliders 0 to -100, -170 to -270
    /// and -340 to -440: span 440, half entry 50.
    /// </summary>
    private float calculateLengthOfEntries()
    {
        float minY = float.PositiveInfinity;
        float maxY = float.NegativeInfinity;
        Collider[] colliders;

        if ( entries.Count == 0 )
        {
            colliders = scrollObjects.GetComponentsInChildren<Collider>();
        }
        else
        {
            // Entries without any collider are left out of the measurement.
            colliders = entries.Select(x => x.GetComponentInChildren<Collider>()).Where(x => x != null).ToArray();
        }

        foreach ( Collider coll in colliders )
        {
            if ( isHorizontal )
            {
                if ( coll.bounds.max.x > maxY )
                {
                    maxY = coll.bounds.max.x;
                    sizeOfOneEntry = coll.bounds.size.x;
                }
                if ( coll.bounds.min.x < minY )
                {
                    minY = coll.bounds.min.x;
                    sizeOfOneEntry = coll.bounds.size.x;
                }
            }
            else
            {
                if ( coll.bounds.max.y > maxY )
                {
                    maxY = coll.bounds.max.y;
                    sizeOfOneEntry = coll.bounds.size.y;
                }
                if ( coll.bounds.min.y < minY )
                {
                    minY = coll.bounds.min.y;
                    sizeOfOneEntry = coll.bounds.size.y;
                }
            }
        }

        // With no colliders the extremes stay infinite, so the returned span is infinity and
        // sizeOfOneEntry keeps its previous value, halved again.
        sizeOfOneEntry /= 2f;

        if ( isHorizontal )
        {
            return Mathf.Abs(maxY - minY);
        }
        else
        {
            return Mathf.Abs(maxY - minY);
        }
    }

    /// <summary>
    /// For any button other than next and previous held during an active touch: once the hold
    /// exceeds the configured time constant and the content has moved over 45 units from where the
    /// touch started, the button is set back to its up state and marked forced up.
    /// </summary>
    public void OnGUIButtonHeld(GUIButton button)
    {
        if ( isActive && button != nextButton && button != previousButton)
        {
            if ( Time.time > touchStartTime + GameDataManager.Instance.floatConstants[ "SCROLLER_BUTTON_UNPRESS_TIME" ] &&
                 Vector3.Distance(startSliderPosition, scrollObjects.position ) > 45.0f )
            {
                button.OnSetUpState();
                button.forcedUp = true;
            }
        }
    }

    /// <summary>
    /// Routes clicks from the next and previous buttons; other buttons are ignored.
    /// </summary>
    public void OnGUIButtonClicked(GUIButton button)
    {
        if ( button == nextButton )
        {
            OnNext();
        }
        else if ( button == previousButton )
        {
            OnPrevious();
        }
    }

    /// <summary>
    /// Nudges the content 0.5 along the positive axis at once and aims the flick one full entry
    /// further, twice the stored half size. With flipX and a horizontal axis the mirroring reverses
    /// this: centre 0, x 10 and half entry 50 give position 9.5 and target -90.
    /// </summary>
    public void OnNext()
    {
        Vector3 position = scrollObjects.position;
        // flickPosition keeps the unmirrored y and z; only its axis value comes from the mirrored
        // position.
        Vector3 flickPosition = position;

        if (flipX)
        {
            position = flipAboutColliderCentre(position);
        }

        if (isHorizontal)
        {
            flickPosition.x = position.x + (sizeOfOneEntry * 2);
            position.x = position.x + 0.5f;
            isFlicked = true;
        }
        else
        {
            flickPosition.y = position.y + (sizeOfOneEntry * 2);
            position.y = position.y + 0.5f;
            isFlicked = true;
        }

        if ( flipX )
        {
            position = flipAboutColliderCentre( position );
            flickPosition = flipAboutColliderCentre( flickPosition );
        }

        if ( isHorizontal )
        {
            flickTargetposition = flickPosition.x;
        }
        else
        {
            flickTargetposition = flickPosition.y;
        }

        scrollObjects.position = position;
    }

    /// <summary>
    /// Works like OnNext but along the negative axis, nudging 0.5 and aiming one full entry back;
    /// flipX reverses it when horizontal.
    /// </summary>
    public void OnPrevious()
    {
        Vector3 position = scrollObjects.position;
        Vector3 flickPosition = position;

        if (flipX)
        {
            position = flipAboutColliderCentre(position);
        }

        if (isHorizontal)
        {
            flickPosition.x = position.x - (sizeOfOneEntry * 2);
            position.x = position.x - 0.5f;
            isFlicked = true;
        }
        else
        {
            flickPosition.y = position.y - (sizeOfOneEntry * 2);
            position.y = position.y - 0.5f;
            isFlicked = true;
        }

        if ( flipX )
        {
            position = flipAboutColliderCentre( position );
            flickPosition = flipAboutColliderCentre( flickPosition );
        }

        if ( isHorizontal )
        {
            flickTargetposition = flickPosition.x;
        }
        else
        {
            flickTargetposition = flickPosition.y;
        }

        scrollObjects.position = position;
    }
}
