/*
 * Drives one battle character's bone animation and its on-screen effects. InitVisual must run
 * first: it binds the animation, skinned mesh, effect controller and visual root, and records the
 * starting scale. Each frame the caller stores the delta with UpdateVisual, then
 * UpdateVisualChange starts coroutines that ease mesh colour and scale toward the VisualChange
 * targets. LateUpdate advances the animation by that delta times RigidFactor and Speed. Hit,
 * attack and death callbacks run short coroutines for shake, flash, freeze and greying, and frame
 * events spawn pooled effects that are tracked in PlayingEffects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 전투에 사용하는 캐릭터 비주얼
/// </summary>
public class BattleCharacterVisual : MonoBehaviour, CharacterFxController, IRenderOrderObject {
  public SmoothMoves.BoneAnimation Ani; // 애니 오브젝트
  public CharacterFx Fx; // 이펙트 오브젝트
  public Dictionary<string, BattleCharacterState> States; // 상태 정보
  public GameObject VisualObj;

  // Change dynamic visual
  public BattleCharacterVisualChangeData VisualChange = new BattleCharacterVisualChangeData();
  /// <summary>
  /// Handle of the running colour coroutine, kept so that a later colour change can stop it.
  /// </summary>
  protected Coroutine ColorUpdator;
  protected Color TargetColor;

  /// <summary>
  /// Set by ChangeColorFromTo. It tells the fixed-colour branch of UpdateVisualChange that a
  /// repeating blend must be replaced.
  /// </summary>
  protected bool ColorRepeated;
  /// <summary>
  /// Last repeat parameters in use. They are compared with VisualChange to decide whether the blend
  /// must restart.
  /// </summary>
  protected Color ColorFrom;
  protected Color ColorTo;
  protected float Interval;
  /// <summary>
  /// Scale captured in InitVisual. VisualChange.Scale multiplies it, so a factor of 1 keeps the
  /// original size.
  /// </summary>
  protected Vector3 InitScale = Vector3.one;
  protected Coroutine ScaleUpdator;
  protected Vector3 TargetScale;

  public SkinnedMeshRenderer SMR;

  private BattleCharacter bc;
  protected int LastFrame = -1;
  public SmoothMoves.AnimationStateSM CurrentAnimationInfo;
  public string state;
  protected float ElapsedTime;

  public Vector3 _scale = Vector3.one;
  private float _speed = 1f;

  private OnChangeFxSpeed SpeedEventHandler;
  private OnChangeFxScale ScaleEventHandler;
  private OnChangeFxColor ColorEventHandler;

  public List<CharacterFxInst> PlayingEffects = new List<CharacterFxInst>();
  /// <summary>
  /// Multiplies the animation delta. Rigid sets it to 0 for about 0.08 seconds, so the pose freezes
  /// after an attack.
  /// </summary>
  public float RigidFactor = 1f;
  /// <summary>
  /// Raw frame delta stored by UpdateVisual and read by every timed coroutine.
  /// </summary>
  protected float _LastDelta;
  private static readonly Color ZeroFlashColor = new Color(0f, 0f, 0f, 0f);
  /// <summary>
  /// Once OnDead sets this, UpdateVisualChange no longer changes colour or scale.
  /// </summary>
  bool IsDead;

  public event OnChangeFxSpeed OnChangeFxSpeedEvent {
    add { SpeedEventHandler += value; }
    remove { SpeedEventHandler -= value; }
  }

  public event OnChangeFxScale OnChangeFxScaleEvent {
    add { ScaleEventHandler += value; }
    remove { ScaleEventHandler -= value; }
  }

  public event OnChangeFxColor OnChangeFxColorEvent {
    add { ColorEventHandler += value; }
    remove { ColorEventHandler -= value; }
  }

  public void InitVisual(BattleCharacter _bc, SmoothMoves.BoneAnimation ani, CharacterFx fx) {
    bc = _bc;
    Ani = ani;
    SMR = Ani.GetComponent<SkinnedMeshRenderer>();
    Fx = fx;
    VisualObj = ani.transform.parent.gameObject;
    InitScale = VisualObj.transform.localScale;
    Scale = InitScale;

    StartCoroutine(InitMeshColor());
  }

  void OnDestroy() {
    ClearPlayingEffects();
  }

  // Animation
  /// <summary>
  /// 현재 애니메이션을 전환한다.
  /// </summary>
  /// <param name="_state">애니메이션 키</param>
  public void ChangeAnimation(string _state, bool interrupted) {
    if (Ani == null) {
      Debug.LogError("ChangeAnimation: Ani == null");
      return;
    }

    state = _state;

    string sta = state;
    int clipIndex = Ani.GetAnimationClipIndex(sta);
    SmoothMoves.AnimationStateSM ai = Ani.mAnimationStates[clipIndex]as SmoothMoves.AnimationStateSM;
    CurrentAnimationInfo = ai;

    // LateUpdate writes the clip time directly each frame, starting from the zeroed ElapsedTime
    // below.
    CurrentAnimationInfo.speed = 1f;

    // 캐릭터 이펙트 실행
    if (Fx != null) {
      // When an effect controller exists it plays the state; otherwise the clip is started
      // directly on the animation.
      Fx.Play(this, sta);
    } else if (Ani != null) {
      Ani.Play(clipIndex);
    }

    // An interrupted change returns running effects to the pool and stops sounds. Otherwise
    // OnFrameReset only drops the references, and those effects keep playing.
    if (interrupted) {
      ClearPlayingEffects();
    }

    OnFrameReset();
    LastFrame = -1;
    ElapsedTime = 0f;
  }

  public Vector3 Scale {
    get { return _scale; }
    set {
      // Listeners are told the new scale before it is stored and applied to the visual root.
      if (ScaleEventHandler != null) {
        ScaleEventHandler(value);
      }
      _scale = value;
      if (VisualObj != null) {
        VisualObj.transform.localScale = value;
      }
    }
  }

  public float Speed {
    get { return _speed; }
    set {
      _speed = value;
      if (SpeedEventHandler != null) {
        SpeedEventHandler(_speed);
      }
    }
  }

  public float GetLastDelta(bool ignore = false) {
    if (ignore) {
      return _LastDelta;
    }
    // Example: a raw delta of 0.02 with Speed 1.5 gives 0.03, while RigidFactor 0 gives 0. Passing
    // ignore returns the raw 0.02.
    return _LastDelta * RigidFactor * Speed;
  }

  public void SetLastDelta(float delta) {
    _LastDelta = delta;
  }

  /// <summary>
  /// Executed at update phase.
  /// </summary>
  /// <param name="delta">delta time</param>
  public void UpdateVisual(float delta) {
    SetLastDelta(delta);
  }

  /// <summary>
  /// Change battle state dynamically. 
  /// Must be called after UpdateVisual.
  /// </summary>
  /// <param name="delta">delta time</param>
  public void UpdateVisualChange(float delta) {
    if (IsDead) {
      return;
    }
    // Repeat mode restarts the blend only when the from colour, to colour or interval changed. An
    // unchanged request leaves the running blend alone.
    if (VisualChange.RepeatColor) {
      if (VisualChange.ColorFrom != ColorFrom ||
          VisualChange.ColorTo != ColorTo ||
          VisualChange.Interval != Interval) {
        if (ColorUpdator != null) {
          StopCoroutine(ColorUpdator);
          ColorFrom = Color.white;
          ColorTo = Color.white;
          Interval = 0f;
        }
        ColorFrom = VisualChange.ColorFrom;
        ColorTo = VisualChange.ColorTo;
        Interval = VisualChange.Interval;
        ColorUpdator = StartCoroutine(ChangeColorFromTo());
      }
    } else {
      // Fixed mode combines the RGB of VisualChange.Color with the separate Alpha value.
      Color target = new Color(VisualChange.Color.r, VisualChange.Color.g,
          VisualChange.Color.b, VisualChange.Alpha);
      // A transition starts when none has run yet or when the target changed.
      if (ColorUpdator == null || TargetColor != target) {
        if (ColorUpdator != null) {
          StopCoroutine(ColorUpdator);
          ColorFrom = Color.white;
          ColorTo = Color.white;
          Interval = 0f;
        }
        TargetColor = target;
        ColorUpdator = StartCoroutine(ChangeToTargetColor());
      }
      // Coming from repeat mode, the endless blend is replaced by a transition to the fixed
      // colour, and the flag is cleared.
      if (ColorRepeated) {
        StopCoroutine(ColorUpdator);
        ColorFrom = Color.white;
        ColorTo = Color.white;
        Interval = 0f;
        ColorRepeated = false;
        TargetColor = target;
        ColorUpdator = StartCoroutine(ChangeToTargetColor());
      }
    }
    // Example: an initial scale of (2,2,2) with a factor of 1.5 gives a target of (3,3,3), which
    // ChangeToTargetScale eases in.
    Vector3 tScale = InitScale * VisualChange.Scale;
    if (ScaleUpdator == null || TargetScale != tScale) {
      if (ScaleUpdator != null) {
        StopCoroutine(ScaleUpdator);
      }
      TargetScale = tScale;
      ScaleUpdator = StartCoroutine(ChangeToTargetScale());
    }
  }

  void LateUpdate() {
    // Time advances by the scaled delta, so Speed and a Rigid freeze slow or stop the pose. Sample
    // applies the pose to the bones at once.
    if (CurrentAnimationInfo != null && CurrentAnimationInfo._realAnimationState != null) {
      ElapsedTime += GetLastDelta(false);
      CurrentAnimationInfo.time = ElapsedTime;
      Ani.Sample();

      // Looping clips wrap back to 0; other clips are held at their last frame.
      if (ElapsedTime >= CurrentAnimationInfo.length) {
        if (CurrentAnimationInfo.wrapMode == WrapMode.Loop) {
          ElapsedTime = 0f;
        } else {
          CurrentAnimationInfo.normalizedTime = 1;
        }
      }
    }
  }

  /// <summary>
  /// Writes the queue into every material of the skinned mesh; without a renderer nothing happens.
  /// </summary>
  public void SetRenderQueue(int renderQueue) {
    if (SMR != null) {
      for (int i = 0; i < SMR.materials.Length; i++) {
        Material mat = SMR.materials[i];
        mat.renderQueue = renderQueue;
      }
    }
  }

  /// <summary>
  /// Reads the first material's queue. A result of -1 means there is no renderer or no material.
  /// </summary>
  public int GetRenderQueue() {
    if (SMR != null) {
      for (int i = 0; i < SMR.materials.Length; i++) {
        Material mat = SMR.materials[i];
        return mat.renderQueue;
      }
    }
    return -1;
  }

  /// <summary>
  /// Eases the mesh colour toward TargetColor with t = elapsed * 5, so the change lasts about 0.2
  /// seconds of raw delta. The t squared term starts slowly and then speeds up.
  /// </summary>
  IEnumerator ChangeToTargetColor() {
    float elapsed = 0f;
    float t = elapsed * 5;
    Color diff = TargetColor - Ani.mMeshColor;
    Color mc = Ani.mMeshColor;
    Ani.updateColors = true;
    while (t <= 1f) {
      Ani.mMeshColor = mc + (diff * t * t);
      elapsed += GetLastDelta(true);
      t = elapsed * 5;
      yield return null;
    }
    Ani.mMeshColor = TargetColor; // Ensure
    // Colour updates stay on for one more frame so the final colour reaches the mesh before they
    // are switched off.
    yield return null;
    Ani.updateColors = false;
  }

  /// <summary>
  /// Uses the same 0.2 second quadratic ease as the colour transition, applied through the Scale
  /// property so scale listeners see every step.
  /// </summary>
  IEnumerator ChangeToTargetScale() {
    float elapsed = 0f;
    float t = elapsed * 5;
    Vector3 diff = TargetScale - Scale;
    Vector3 initScale = Scale;
    while (t <= 1f) {
      Scale = initScale + (diff * t * t);
      elapsed += GetLastDelta(true);
      t = elapsed * 5;
      yield return null;
    }
    Scale = TargetScale; // Ensure
  }

  public void OnDead() {
    IsDead = true;
    if (ScaleUpdator != null) {
      StopCoroutine(ScaleUpdator);
    }
    if (ColorUpdator != null) {
      StopCoroutine(ColorUpdator);
    }
    // After both transitions are stopped, the mesh fades to grey, and later visual changes are
    // ignored.
    TargetColor = Color.grey;
    ColorUpdator = StartCoroutine(ChangeToTargetColor());
  }

  /// <summary>
  /// Returns early when the target object is already inactive.
  /// </summary>
  public void MakeThisInvisible(GameObject bc) {
    if (!bc.activeSelf) {
      return;
    }
    StartCoroutine(ChangeToInvisible(bc));
  }

  /// <summary>
  /// Fades alpha from its current value to 0 with t = elapsed, which takes about one second of
  /// speed-scaled delta. Each step's colour is reported to colour listeners, and the object is
  /// deactivated at the end.
  /// </summary>
  IEnumerator ChangeToInvisible(GameObject bc) {
    if (ColorUpdator != null) {
      StopCoroutine(ColorUpdator);
    }
    Color c = Ani.mMeshColor;
    float sa = c.a;
    float diff = 0f - sa;
    float elapsed = 0f;
    float t = elapsed;
    Ani.updateColors = true;
    while (t <= 1f) {
      Ani.mMeshColor = new Color(c.r, c.g, c.b, sa + (diff * t * t));
      elapsed += GetLastDelta(false);
      t = elapsed;
      if (ColorEventHandler != null) {
        ColorEventHandler(Ani.mMeshColor);
      }
      yield return null;
    }
    // The colour is reset to opaque white before deactivation, so the object appears normal if
    // reused; colour updates stay on for one more frame so the white reaches the mesh.
    Ani.mMeshColor = Color.white;
    yield return null;
    Ani.updateColors = false;
    bc.SetActive(false);
  }

  /// <summary>
  /// Blends endlessly in a triangle wave: in each Interval the colour goes from ColorFrom to
  /// ColorTo in the first half and back in the second. Example: with Interval 2 and 1.5 seconds
  /// elapsed, t is 0.75 and the factor -2t+2 is 0.5, halfway back.
  /// </summary>
  IEnumerator ChangeColorFromTo() {
    if (ColorUpdator != null) {
      StopCoroutine(ColorUpdator);
    }
    Color diff = ColorTo - ColorFrom;
    float elapsed = 0f;
    Ani.updateColors = true;
    ColorRepeated = true;
    while (true) {
      float t = (elapsed % Interval) / Interval;
      if (t < 0.5f) {
        Ani.mMeshColor = ColorFrom + (diff * t * 2f);
      } else {
        Ani.mMeshColor = ColorFrom + (diff * ((-2f * t) + 2f));
      }

      elapsed += GetLastDelta(true);
      yield return null;
    }
  }

  public void OnFrame(List<CharacterFxDataItem> items) {
    // 이펙트가 없으면 스킵
    if (Fx == null)
      return;

    // 여러개일수도 있으니 List로 들어온다.
    for (int i = 0; i < items.Count; i++) {
      CharacterFxDataItem data = items[i];

      // Each item asks the pool for an effect instance tied to this character. A null instance is
      // skipped, and the remaining items still play.
      CharacterFxInst item = MonoSingleton<BattlePool>.GetInstance.GetCharacterFx(data.Name, bc);
      if (item == null)
        continue;

      item.Data = data;
      item.SetParentFx(Fx);
      item.transform.localPosition = data.LocalPosition;
      item.transform.localRotation = Quaternion.Euler(data.LocalRotation);
      item.transform.localScale = data.LocalScale;

      item.Play(this, CharacterFxControlListenOption.All, false, true);

      // Tracked so that ClearPlayingEffects can later return it to the pool.
      PlayingEffects.Add(item);
    }
  }

  // SM
  public void OnFrameReset() {
    // Only forgets the tracked effects without returning them to the pool, and clears the
    // character's sound list.
    PlayingEffects.Clear();
    if (bc != null) {
      bc.ClearPlayingSounds();
    }
  }

  public void OnDamageResult(BattleDamageResult result) {
    // Critical hits shake the visual; any positive damage flashes its materials.
    if (result.IsCritical) {
      StopCoroutine(Shake(result));
      StartCoroutine(Shake(result));
    }
    if (result.Damage > 0f) {
      StopCoroutine(Flash());
      StartCoroutine(Flash());
    }
  }

  /// <summary>
  /// Freezes the animation briefly through Rigid.
  /// </summary>
  public void OnAttack() {
    StopCoroutine(Rigid());
    StartCoroutine(Rigid());
  }

  public void OnDefence() {
  }

  /// <summary>
  /// Moves the visual root 25 units along x, rotated by this object's local rotation, over 0.04
  /// seconds of raw delta with quadratic easing. It then moves to the opposite side the same way
  /// and finally returns to the origin.
  /// </summary>
  IEnumerator Shake(BattleDamageResult result) {
    VisualObj.transform.localPosition = Vector3.zero;
    Vector3 diff = new Vector3(25f, 0f, 0f);
    float elapsed = 0f;
    float t = elapsed / 0.04f;
    while (elapsed <= 0.04f) {
      elapsed += _LastDelta;
      VisualObj.transform.localPosition = transform.localRotation * (diff * t * t);
      t = elapsed / 0.04f;
      yield return null;
    }
    elapsed = 0f;
    t = elapsed / 0.04f;
    while (elapsed <= 0.04f) {
      elapsed += _LastDelta;
      VisualObj.transform.localPosition = transform.localRotation * (-diff * t * t);
      t = elapsed / 0.04f;
      yield return null;
    }
    VisualObj.transform.localPosition = Vector3.zero;
  }

  /// <summary>
  /// Sets _FlashColor on every material to the battle parameter colour for HitFlashTime seconds,
  /// then to fully transparent black.
  /// </summary>
  IEnumerator Flash() {
    for (int i = 0; i < SMR.materials.Length; i++) {
      Material mat = SMR.materials[i];
      mat.SetColor("_FlashColor", MonoSingletonBreakable<BattleManager>.GetInstance.Params.HitFlashColor);
    }
    float elapsed = 0f;
    while (elapsed <= MonoSingletonBreakable<BattleManager>.GetInstance.Params.HitFlashTime) {
      elapsed += _LastDelta;
      yield return null;
    }
    for (int i = 0; i < SMR.materials.Length; i++) {
      Material mat = SMR.materials[i];
      mat.SetColor("_FlashColor", ZeroFlashColor);
    }
  }

  IEnumerator Rigid() {
    RigidFactor = 0f;
    float elapsed = 0f;
    while (elapsed <= 0.08f) {
      elapsed += _LastDelta;
      yield return null;
    }
    RigidFactor = 1f;
  }

  /// <summary>
  /// Pushes opaque white to the mesh for one frame at setup, then turns colour updates off.
  /// </summary>
  IEnumerator InitMeshColor() {
    Ani.updateColors = true;
    Ani.mMeshColor = Color.white;
    yield return null;
    Ani.updateColors = false;
  }

  /// <summary>
  /// Returns each non-null effect to the pool, empties the list and stops the character's sounds.
  /// </summary>
  public void ClearPlayingEffects() {
    if (PlayingEffects == null)
      return;

    PlayingEffects.ForEach((item) => {
      if (item != null)
        MonoSingleton<BattlePool>.GetInstance.DestroyCharacterFx(item);
    }
    );
    PlayingEffects.Clear();
    if (bc != null) {
      bc.StopPlayingSounds();
    }
  }
}
