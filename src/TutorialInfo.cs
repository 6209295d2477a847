/*
 * Data shapes for a tutorial: a Carat value and an ordered list of steps. Each step may name a
 * dialogue, a back-panel alpha, a finger pointer, an overlay target, a camera target, a wait and a
 * sub-description. TutorialStep skips any part that is left null.
 */
using UnityEngine;
using System.Collections.Generic;

public class TutorialData
{
    public int Carat { get; set; }
    public List<OneTutorialData> TutorialList { get; set; }
}

public class OneTutorialData
{
    public string DialogueId { get; set; }
    /// <summary>
    /// Read on a 0–255 scale and divided by 255 to give the back panel's alpha.
    /// </summary>
    public int BackPanelAlpha { get; set; }
    public FingerPointData FingerPoint { get; set; }
    public OverlayData Overlay { get; set; }
    public MoveCameraData MoveCamera { get; set; }
    /// <summary>
    /// Seconds that Restore waits after the step unless it was skipped; 0 or less means no wait.
    /// </summary>
    public float WaitSecond { get; set; }
    public SubDescriptionData SubDescription { get; set; }

    public string Key { get; set; }
}

public class FingerPointData
{
    public float x { get; set; }
    public float y { get; set; }
    public float rotation { get; set; }
}

public class SubDescriptionData
{
    public float x { get; set; }
    public float y { get; set; }
    public string Description { get; set; }
}

public class OverlayData
{
    public string Parent { get; set; }
    public string Name { get; set; }
    public bool WorldmapObj { get; set; }
}

public class MoveCameraData
{
    public string Parent { get; set; }
    public string Name { get; set; }
    public bool WorldmapObj { get; set; }
}
