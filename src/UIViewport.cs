using UnityEngine;

/// <summary>
/// Helper script that makes it possible to camera-blit the specified scene into the UI.
/// </summary>

[RequireComponent(typeof(Camera))]
[AddComponentMenu("NGUI/UI/Viewport Camera")]
[ExecuteInEditMode]
public class UIViewport : MonoBehaviour
{
    /// <summary>
    /// Camera on top of which everything will be drawn.
    /// </summary>

    public Camera sourceCamera;

    /// <summary>
    /// Top-left corner of the screen that will be drawn into the UI.
    /// </summary>

    public Transform topLeft;

    /// <summary>
    /// Bottom-right corner of the screen that will be drawn into the UI.
    /// </summary>

    public Transform bottomRight;

    /// <summary>
    /// Full size of the viewport when the orthographic size of the source camera is realSize.
    /// </summary>

    public float fullSize = 1f;

    Camera mCam;

    void Start ()
    {
        mCam = GetComponent<Camera>();

        if (sourceCamera == null)
            sourceCamera = Camera.main;
    }

    void LateUpdate ()
    {
        if (topLeft != null && bottomRight != null)
        {
            Vector3 tl = sourceCamera.WorldToScreenPoint(topLeft.position);
            Vector3 br = sourceCamera.WorldToScreenPoint(bottomRight.position);

            // Screen points are turned into 0..1 viewport fractions; y and height come from br
            // because screen y grows upward. For example, tl.x 320 on a 1280-wide screen gives x
            // 0.25.
            Rect rect = new Rect( tl.x / Screen.width,
                                 br.y / Screen.height,
                                (br.x - tl.x) / Screen.width,
                                (tl.y - br.y) / Screen.height);
            // Ortho size scales with the visible height fraction, e.g. fullSize 5 at height 0.5
            // gives 2.5.
            float size = fullSize * rect.height;

            // Assigned only on change, so an unchanged frame writes nothing.
            if (rect != mCam.rect) mCam.rect = rect;
            if (mCam.orthographicSize != size) mCam.orthographicSize = size;
        }
    }
}
