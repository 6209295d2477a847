/*
 * Shows a random loading image each time the object is enabled and stretches its height to the
 * screen's aspect ratio relative to 16:9.
 */
using UnityEngine;
using System;

public class BattleLoading : MonoBehaviour {
  public Texture2D[] images;
  public UITexture tex;

  int defaultWidth;
  int defaultHeight;

  void Awake() {
    defaultWidth = tex.width;
    defaultHeight = tex.height;
  }

  void OnEnable() {
    int index = Mathf.FloorToInt(UnityEngine.Random.Range(0, images.Length));
    tex.mainTexture = images[index];
    // Example: a default height of 720 on a 2400 by 1080 screen, which is 1.25 times as wide as
    // 16:9, becomes 900.
    tex.height = Mathf.CeilToInt(defaultHeight * ((float)Camera.main.pixelWidth / (float)Camera.main.pixelHeight / (16f / 9f)));
  }
}
