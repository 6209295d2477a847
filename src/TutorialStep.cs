/*
 * Runs one tutorial step as a coroutine and then undoes what it changed. Start sets the back
 * panel's alpha and may play a dialogue and move the world-map camera to an object. It may then
 * lift a named object onto the tutorial overlay panel, point a finger at it and wait for the
 * player to click it. The private fields record the object's former parent, transform values,
 * sibling index and animation flags, so that Restore, run after Start, can put the object back.
 * Skip only sets flags and skips a running dialogue; some of Start's waits poll those flags.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class TutorialStep
{   
    public bool Finished { get; set; }
    public bool Restoring { get; set; }
    public bool Skipped { get; set; }
    public bool Dialog { get; set; }
    /// <summary>
    /// Set only after the overlay target is found and its animations have finished; while it is
    /// false, Restore leaves the target alone.
    /// </summary>
    public bool NeedToRestore { get; set; }

    private OneTutorialData Data { get; set; }

    private Vector3 originPosition;
    private Quaternion originRotation;
    private Vector3 originScale;
    private GameObject parent;
    private Transform target;
    private bool waitForClick;
    private EventDelegate clickDelegate;
    /// <summary>
    /// The target's position among its original parent's children, put back in Restore.
    /// </summary>
    private int SibilingIdx;
    /// <summary>
    /// The animations' playOnEnable values, written back in Restore after Start turned them off for
    /// the time on the overlay.
    /// </summary>
    private bool alphaPlayOnEnable;
    private bool movePlayOnEnable;
    private bool scalePlayOnEnable;

    public IEnumerator Start(TutorialManager man, OneTutorialData data)
    {
        Skipped = false;
        Finished = false;
        NeedToRestore = false;
        Data = data;

        // For example, BackPanelAlpha 128 gives 128 / 255 ≈ 0.50.
        man.BackPanel.alpha = (float)data.BackPanelAlpha / 255f;

        if (!string.IsNullOrEmpty(data.DialogueId))
        {
            // Dialog stays true while the dialogue coroutine runs, so Skip knows to end it.
            Dialog = true;
            yield return man.StartCoroutine(DialogueUI.ShowInBattle(man.TutorialCamera, data.DialogueId, "Tutorial", 0, 1002));
            Dialog = false;
        }

        if (data.MoveCamera != null)
        {
            if (!Skipped)
            {
                yield return null;
                GameObject moveParent = GameObject.Find(data.MoveCamera.Parent);
                // The camera moves only when WorldmapObj is true; otherwise this lookup has no
                // effect.
                Transform moveTarget = moveParent.transform.Find(data.MoveCamera.Name);
                if (data.MoveCamera.WorldmapObj)
                {
                    WorldMapCameraController wmcc = GameObject.Find("UIRoot/World Root/World(Clone)").GetComponent<WorldMapCameraController>();
                    wmcc.MoveToStagePosition(moveTarget.position, null);
                    // Waits while the controller reports AutoMove, and stops early on Skip.
                    while (!Skipped && wmcc.CurrentState == WorldMapCameraController.State.AutoMove)
                    {
                        yield return null;
                    }
                }
            }
        }

        if (data.Overlay != null)
        {
            if (!Skipped)
            {
                parent = GameObject.Find(data.Overlay.Parent);

                // Takes the first child whose name matches, and for world-map objects the child
                // must also have an enabled BoxCollider. If no child matches, target keeps
                // whatever it held before.
                foreach (Transform child in parent.transform)
                {
                    if (Data.Overlay.WorldmapObj)
                    {
                        if (data.Overlay.Name == child.gameObject.name && child.GetComponent<BoxCollider>() != null && child.GetComponent<BoxCollider>().enabled)
                        {
                            this.target = child;
                            break;
                        }
                    }
                    else
                    {
                        if (data.Overlay.Name == child.gameObject.name)
                        {
                            this.target = child;
                            break;
                        }
                    }
                }

                // A skip during this wait ends the step with NeedToRestore still false, so Restore
                // does not move the target.
                yield return man.StartCoroutine(WaitForAnimations(target));
                if (Skipped)
                {
                    yield break;
                }

                NeedToRestore = true;
                if (data.Overlay.WorldmapObj)
                {
                    // World position is saved here because the object is about to move into
                    // another camera's space.
                    originPosition = target.position;
                    originRotation = target.localRotation;
                    originScale = target.localScale;

                    target.gameObject.SetActive(false);

                    // Projects the object's position through the world-map camera to screen space,
                    // shifts it 10 pixels left, and maps it back through the tutorial camera.
                    Vector3 targetPosition = man.WorldmapCamera.WorldToScreenPoint(originPosition);
                    targetPosition = man.TutorialCamera.ScreenToWorldPoint(new Vector2(targetPosition.x - 10f, targetPosition.y));

                    // worldPositionStays is false, and the position is then set from the
                    // projection above.
                    target.transform.SetParent(man.OverlayPanel.transform, false);
                    target.transform.position = new Vector3(targetPosition.x, targetPosition.y, 0f);
                    target.transform.localRotation = originRotation;
                    // A fixed scale replaces the original; originScale keeps the old value for
                    // Restore.
                    target.transform.localScale = new Vector3(1.6666666f, 1.6666666f, 1f);

                    target.gameObject.SetActive(true);

                    man.ShowFingerPoint(data.FingerPoint, data.SubDescription, target, true);
                    // Moves the object and every descendant to the UI layer and raises each
                    // descendant UIPanel's depth by 1000, so 5 becomes 1005. Restore reverses this
                    // with -1000.
                    ChangeChildLayer(target, "UI", 1000);

                    WorldMapCameraController wmcc = GameObject.Find("UIRoot/World Root/World(Clone)").GetComponent<WorldMapCameraController>();
                    // Each frame, checks for a mouse-button release that hits a collider through
                    // the tutorial camera. The collider is stored on the controller for Restore's
                    // zoom check. Skipped is not checked here.
                    while (true)
                    {
                        if (Input.GetMouseButtonUp(0))
                        {
                            Collider stage = wmcc.GetClickObejct(man.TutorialCamera);
                            if (stage != null)
                            {
                                wmcc.hitedCollider = stage;
                                break;
                            }
                        }
                        yield return null;
                    }
                }
                else 
                {
                    // The sibling index, local position and scale are saved before reparenting so
                    // that Restore can reverse it.
                    SibilingIdx = target.transform.GetSiblingIndex();

                    // playOnEnable is switched off so that SetActive(true) below does not restart
                    // the animation. The saved value replaces the one taken in WaitForAnimations.
                    MoveAnimation moveAni = target.GetComponent<MoveAnimation>();
                    if (moveAni != null)
                    {
                        movePlayOnEnable = moveAni.playOnEnable;
                        moveAni.playOnEnable = false;
                    }

                    ScaleAnimation scaleAni = target.GetComponent<ScaleAnimation>();
                    if (scaleAni != null)
                    {
                        scalePlayOnEnable = scaleAni.playOnEnable;
                        scaleAni.playOnEnable = false;
                    }

                    AlphaAnimation alphaAni = target.GetComponent<AlphaAnimation>();
                    if (alphaAni != null)
                    {
                        alphaPlayOnEnable = alphaAni.playOnEnable;
                        alphaAni.playOnEnable = false;
                    }

                    originScale = target.transform.localScale;
                    originPosition = target.transform.localPosition;

                    // The object is deactivated while it is reparented. Passing true keeps its
                    // world position, so it stays in place on screen.
                    target.gameObject.SetActive(false);
                    target.transform.SetParent(man.OverlayPanel.transform, true);
                    target.gameObject.SetActive(true);

                    man.ShowFingerPoint(data.FingerPoint, data.SubDescription, target, true);

                    waitForClick = true;
                    // The added TutorialButton reports the click, and Restore destroys it. Skipped
                    // is not checked in this loop.
                    TutorialButton button = target.gameObject.AddComponent<TutorialButton>();

                    while (!button.Clicked)
                    {
                        yield return null;
                    }
                }
            }
        }

        Finished = true;
    }

    /// <summary>
    /// Recursively sets the layer on target and on each descendant. It adds depthChange to every
    /// UIPanel below target; target's own UIPanel is not changed.
    /// </summary>
    void ChangeChildLayer(Transform target, string name, int depthChange)
    {
        target.gameObject.layer = LayerMask.NameToLayer(name);
        foreach (Transform child in target)
        {
            UIPanel panel = child.gameObject.GetComponent<UIPanel>();
            if (panel != null)
            {
                panel.depth += depthChange;
            }

            ChangeChildLayer(child, name, depthChange);
        }
    }

    /// <summary>
    /// Sets Finished and Skipped, and tells a running dialogue to skip.
    /// </summary>
    public void Skip()
    {
        if (Dialog)
        {
            DialogueUI.Skip();
        }

        Finished = true;
        Skipped = true;
    }

    /// <summary>
    /// Must run after Start, because it reads Data, target and parent, which Start sets.
    /// </summary>
    public IEnumerator Restore(TutorialManager man)
    {
        Restoring = true;

        if (Data.Overlay != null)
        {
            if (NeedToRestore)
            {
                if (Data.Overlay.WorldmapObj)
                {
                    WorldMapCameraController wmcc = GameObject.Find("UIRoot/World Root/World(Clone)").GetComponent<WorldMapCameraController>();

                    // Hides the object and removes the finger pointer, then waits one frame before
                    // reparenting.
                    target.gameObject.SetActive(false);
                    man.ShowFingerPoint(Data.FingerPoint, Data.SubDescription, target, false);
                    yield return null;

                    // Puts the object back under its former parent with its saved world position,
                    // local rotation and local scale.
                    target.transform.SetParent(parent.transform, false);
                    target.transform.position = originPosition;
                    target.transform.localRotation = originRotation;
                    target.transform.localScale = originScale;
                    target.gameObject.SetActive(true);

                    ChangeChildLayer(target, "WorldMap", -1000);

                    // Zooms in only when the click in Start hit a collider tagged WorldmapObject.
                    if (wmcc.hitedCollider != null && wmcc.hitedCollider.CompareTag("WorldmapObject"))
                    {
                        yield return wmcc.ZoomIN();
                    }
                }
                else
                {
                    // Removes the click helper that Start added before the object goes back.
                    UnityEngine.Object.Destroy(target.GetComponent<TutorialButton>());
                    target.gameObject.SetActive(false);
                    man.ShowFingerPoint(Data.FingerPoint, Data.SubDescription, target, false);
                    target.transform.SetParent(parent.transform, true);
                    
                    target.transform.SetSiblingIndex(SibilingIdx);
                    // A UIGrid parent is told to lay out again now that the child has returned.
                    UIGrid grid = parent.GetComponent<UIGrid>();
                    if (grid != null)
                    {
                        grid.repositionNow = true;
                    }

                    target.transform.localPosition = originPosition;
                    target.transform.localScale = originScale;
                    target.gameObject.SetActive(true);

                    MoveAnimation moveAni = target.GetComponent<MoveAnimation>();
                    if (moveAni != null)
                    {
                        moveAni.playOnEnable = movePlayOnEnable;
                    }
                    ScaleAnimation scaleAni = target.GetComponent<ScaleAnimation>();
                    if (scaleAni != null)
                    {
                        scaleAni.playOnEnable = scalePlayOnEnable;
                    }
                    AlphaAnimation alphaAni = target.GetComponent<AlphaAnimation>();
                    if (alphaAni != null)
                    {
                        alphaAni.playOnEnable = alphaPlayOnEnable;
                    }
                }
            }
        }

        // Waits for any UI flow change to end, then waits WaitSecond unless the step was skipped.
        while (MonoSingleton<UIFlow>.GetInstance.FlowChanging)
        {
            yield return null;
        }

        if (!Skipped)
        {
            if (Data.WaitSecond > 0f)
            {
                yield return new WaitForSeconds(Data.WaitSecond);
            }
        }
        Restoring = false;
    }

    /// <summary>
    /// Waits in turn for the move, scale and alpha animations on target, where present, to report
    /// aniFinished.
    /// </summary>
    private IEnumerator WaitForAnimations(Transform target)
    {
        MoveAnimation moveAni = target.GetComponent<MoveAnimation>();
        if (moveAni != null)
        {
            // These fields take the target's current values here; nothing is changed on the
            // animations themselves.
            movePlayOnEnable = moveAni.playOnEnable;
            while (!moveAni.aniFinished)
            {
                yield return null;
            }
        }

        ScaleAnimation scaleAni = target.GetComponent<ScaleAnimation>();
        if (scaleAni != null)
        {
            scalePlayOnEnable = scaleAni.playOnEnable;
            while (!scaleAni.aniFinished)
            {
                yield return null;
            }
        }

        AlphaAnimation alphaAni = target.GetComponent<AlphaAnimation>();
        if (alphaAni != null)
        {
            alphaPlayOnEnable = alphaAni.playOnEnable;
            while (!alphaAni.aniFinished)
            {
                yield return null;
            }
        }
    }
}
