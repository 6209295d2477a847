/*
 * Derives camera size and screen-to-world scaling from the screen resolution against a
 * 1280-unit-wide design space. The constructor fixes pixelRate and camSize once, so later
 * resolution changes are not picked up by the same instance. ResizeCameraOrthographicSize applies
 * camSize to a given camera, and the GetWorldPos overloads map coordinates either by pixelRate or
 * relative to the main camera's x position.
 */
using UnityEngine;

public class CameraManager : Singleton<CameraManager> {
    private float viewRate;
    private float pixelRate;
    private float camSize;
    
    public CameraManager() {
        viewRate = 0.625f;
        // Converts screen pixels to design units; at 640 pixels wide the rate is 2, so screen
        // point (100, 50) maps to (200, 100, 0) in GetWorldPos.
        pixelRate = 1280f / Screen.width;
        CalculateCameraSize();
    }
    public void ResizeCameraOrthographicSize(Camera cam) {
        cam.orthographicSize = camSize;
    }

    public Vector3 ScreenToWorldPoint(Vector3 screenPos) {
        return Camera.main.ScreenToWorldPoint(screenPos);
    }

    public Vector3 GetWorldPos(Vector2 screenPos) {
       return new Vector3(screenPos.x * pixelRate, screenPos.y * pixelRate, 0);
    }

    public Vector3 GetWorldPos(string type, float xPos, float yPos) {
        if( type == "relative" ) {
            return new Vector3(xPos, yPos, 0);    
        }else {
            // Non-relative x is measured from the left edge of a 1280-wide view centred on the
            // main camera: camera x 640 and xPos 100 give x 100. Non-relative y passes through
            // unchanged.
            return new Vector3(
                Camera.main.transform.position.x - (1280 / 2) + xPos,
                yPos,
                0);
        }
    }

    private void CalculateCameraSize()
    {
        float ratio = (float)Screen.height / (float)Screen.width;
        
        // Exact float comparison; both branches agree at this ratio, since 0.625 * 640 is 400. A
        // 1920x1080 screen gives 0.5625 * 640 = 360.
        if( viewRate == ratio) 
        {
            camSize = 400;
            return;
        }
        float width = 640;
        camSize = ratio * width;
    }
}
