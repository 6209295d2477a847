/*
 * Drives an orthographic battle camera as a singleton that owns four sibling components (zoom,
 * shake, track, move), hands each the main camera, and dispatches lists of CameraPlan records to
 * them by their EffType string. Its own LateUpdate runs several flag-driven modes in a fixed
 * order: a timed linear return to the default pose, a multi-caster interval that ends by
 * scheduling such a return, idle drift that follows the living characters, an opening curve, and a
 * last-kill slowdown applied through the battle game speed. Position holds the intended unshaken
 * camera position and writes the transform only while no shake runs. Shake writes through
 * ShakingPosition, jittering around that stored value. All timing uses BattleTimeScaleManager's
 * deltaTime and waits, except the absolute-move wait in CameraMove.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

[RequireComponent(typeof(CameraMove), typeof(CameraShake), typeof(CameraTrack))]
[RequireComponent(typeof(CameraZoom))]
public class CameraContainer : MonoSingletonBreakable<CameraContainer>
{
    /// <summary>
    /// Target orthographic size that ToDefaultZoom grows the default size toward.
    /// </summary>
    private const float baseSize = 360f;

	public Camera mainCamera;
	private CameraZoom zoomScript;
	private CameraShake shakeScript;
	private CameraTrack trackScript;
	private CameraMove moveScript;

	[HideInInspector]
	public float mainCameraDefaultSize;
	[HideInInspector]
	public Vector3 mainCameraDefaultPos;

	/// <summary>
	/// Centre of the idle drift; the idle offset is added to it to produce mainCameraDefaultPos
	/// each idle frame.
	/// </summary>
	private Vector3 pivotCameraDefaultPos;

	public bool isShaking = false;
	private bool initialize = false;
	/// <summary>
	/// Interpolation state shared by the reset branch and the multi-caster branch of LateUpdate;
	/// ResetCamera fills it as a start value plus a per-second rate, and duration counts down to
	/// zero.
	/// </summary>
	private float startSize;
	private float sizePerSec;
	private Vector3 startPos;
	private Vector3 movePerSec;
	private float duration;
	private float timeSincePlay;
	/// <summary>
	/// Holds whether idle was on when a reset began, so idle can be turned back on once the reset
	/// finishes.
	/// </summary>
	private bool staved = false;

	//아이들 모션 카메라
	public bool idle = false;
	public float idleZoomSpeed;
	public float idleMoveSpeed;
	public AnimationCurve idleMoveCurveX;
	public float idleMoveMinX;
	public float idleMoveMaxX;
	public AnimationCurve idleMoveCurveY;
	public float idleMoveMinY;
	public float idleMoveMaxY;
	/// <summary>
	/// Starting times on the two idle curves; each timer wraps back to 0 after its curve's last
	/// key.
	/// </summary>
	private float idleTimeX = 1.85f;
	private float idleTimeY = 2.5f;
	private List<BattleCharacter> bcs = new List<BattleCharacter>();

	//오프닝 카메라
	public bool opening = false;
	public Vector3 openingStartPos;
	public Vector3 openingEndPos;
	public AnimationCurve openingMoveCurve;
	public float openingStartSize;
	public float openingEndSize;
	public AnimationCurve openingSizeCurve;
	private float timeSinceOpening;
	public float openingDuration;

	//라스트 킬 카메라
	public bool lastCharacterDying = false;
	public AnimationCurve dyingTimeCurve;
	private float timeSinceDying = 0f;
	private float defaultGameSpeed;
	/// <summary>
	/// Backing value of Position, kept even while shaking so shake offsets are always applied
	/// around it.
	/// </summary>
	private Vector3 moveDefaultPos;

	//multi 시전 시 캐릭 부각 카메라
	public bool inMultiCasters = false;
	public float multiCastDuration = 0.2f;
	public List<BattleCharacter> casters = new List<BattleCharacter>();
	public Vector3 multiCastOffSet = new Vector3(0, 100, 0);

	[HideInInspector]
	public List<CameraPlan> lastDeadPlan = new List<CameraPlan>();


	void Awake()
	{
		// mainCamera must be assigned before this runs, since its inspector size and local
		// position become the defaults and the drift pivot, and every component is initialised
		// with it.
		InitializeSingleton(() => {
			
				zoomScript = GetComponent<CameraZoom>();
				shakeScript = GetComponent<CameraShake>();
				trackScript = GetComponent<CameraTrack>();
				moveScript = GetComponent<CameraMove>();

				mainCameraDefaultSize = mainCamera.orthographicSize;
				pivotCameraDefaultPos = mainCamera.transform.localPosition;
				mainCameraDefaultPos = pivotCameraDefaultPos;

				zoomScript.InitializeScript(mainCamera);
				shakeScript.InitializeScript(mainCamera);
				trackScript.InitializeScript(mainCamera);
				moveScript.InitializeScript(mainCamera);
				var attachPlan = new CameraPlan
				{
                    EffType = "tracking_attach",
					Duration = 0.1f,
					Offset = new CameraPlanOffset
					{
						y = 100
					}
				};
				var followPlan = new CameraPlan
				{
                    EffType = "tracking_follow",
                    StartDelay = 0.11f,
					Duration = 1.11f,
					Offset = new CameraPlanOffset
					{
						y = 100
					}
				};

				var zoomInPlan = new CameraPlan
				{
                    EffType = "zoomIn",
					Duration = 0.1f,
					Amount = 180
				};
				var zoomOutPlan = new CameraPlan
				{
                    EffType = "zoomOut",
					StartDelay = 0.11f,
					Duration = 0.5f,
					Amount = 240f
				};
				var zoomIn2Plan = new CameraPlan
				{
                    EffType = "zoomIn",
					StartDelay = 0.62f,
					Duration = 0.5f,
					Amount = 180f
				};
				var resetPlan = new CameraPlan
                {
                    EffType = "initialize",
					StartDelay = 1.13f,
					Duration = 1f
				};

				// Last-kill timeline in seconds: attach at 0 for 0.1, follow from 0.11 to 1.22,
				// zoom with Amount 180 over 0–0.1, Amount 240 over 0.11–0.61, Amount 180 over
				// 0.62–1.12, then a one-second reset starting at 1.13.
				lastDeadPlan.Add(attachPlan);
				lastDeadPlan.Add(followPlan);
				lastDeadPlan.Add(zoomInPlan);
				lastDeadPlan.Add(zoomOutPlan);
				lastDeadPlan.Add(zoomIn2Plan);
				lastDeadPlan.Add(resetPlan);
		});
	}
	
	void LateUpdate()
	{
		if (initialize)
		{
			// The |= keeps a true already saved, so a second reset during a running one doesn't
			// lose the idle setting.
			staved |= idle;
			idle = false;

			if (duration > 0)
			{
                // Linear step from the captured start. Example: startSize 180, default 360,
                // duration 0.3 gives sizePerSec 600, so at timeSincePlay 0.15 the size is 270.
                mainCamera.orthographicSize = startSize + sizePerSec * timeSincePlay;
				Position = startPos + movePerSec * timeSincePlay;

				// The countdown happens after applying, so the final interpolated frame lands just
				// short of the target; the else branch then snaps exactly to the defaults.
				duration -= MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
				timeSincePlay += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
			}
			else
			{
                casters.Clear();
				mainCamera.orthographicSize = mainCameraDefaultSize;
				Position = mainCameraDefaultPos;

				initialize = false;
				// Restores idle from the saved flag now that the camera is back at its default
				// pose.
				idle = staved;
				staved = false;
			}
		}

		// Reuses the same start, rate and countdown fields as the reset branch; once the countdown
		// ends it schedules a reset that waits 1 second and then blends back over 0.3 seconds.
		if (inMultiCasters)
		{
			if (duration > 0)
			{
				mainCamera.orthographicSize = startSize + sizePerSec * timeSincePlay;
				Position = startPos + movePerSec * timeSincePlay;

				duration -= MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
				timeSincePlay += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
			}
			else
			{
                var resetPlan = new CameraPlan
				{
                    EffType = "initialize",
				    StartDelay = 1f,
                    Duration = 0.3f
				};

				inMultiCasters = false;

				StartCoroutine(ResetCamera(resetPlan));
			}
		}

		// Rebuilds the list of living characters from both teams every idle frame, so the drift
		// follows deaths and movement as they happen.
		if (idle)
		{
            bcs.Clear();
            if (MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.Members != null)
            {
                bcs.AddRange(MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.Members);
            }
            if (MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam.Members != null)
            {
				bcs.AddRange(MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam.Members);
            }
			bcs.RemoveAll(bc => bc.sm.IsStateOf(BattleCharacterSM.State.Dead) || bc.sm.IsStateOf(BattleCharacterSM.State.Corpse));
			// Sorting by local x makes the first and last entries the leftmost and rightmost
			// living characters.
			bcs = bcs.OrderBy(bc => bc.transform.localPosition.x).ToList();

			// With nobody alive LateUpdate returns here, so the opening and last-kill blocks below
			// are skipped for this frame.
			if (bcs.Count == 0)
			{
				return;
			}

			Vector3 limitPos = (bcs[0].transform.localPosition + bcs[bcs.Count - 1].transform.localPosition)/2;
			// Chooses a direction toward the midpoint of the outermost characters, then steps
			// idleMoveSpeed units per second without passing it. Example: pivot x 0, target 50,
			// speed 100, deltaTime 0.1 moves to 10; with target 5 the step would reach 10, so it
			// snaps to 5.
			bool oppsiteDir = pivotCameraDefaultPos.x < limitPos.x ? false : true;
			if (oppsiteDir)
			{
				if (pivotCameraDefaultPos.x - idleMoveSpeed * MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime < limitPos.x)
				{
					pivotCameraDefaultPos = new Vector3(limitPos.x, pivotCameraDefaultPos.y, pivotCameraDefaultPos.z);
				}
				else
				{
					pivotCameraDefaultPos = new Vector3(pivotCameraDefaultPos.x - idleMoveSpeed * MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime, pivotCameraDefaultPos.y, pivotCameraDefaultPos.z);
				}
			}
			else
			{
				if (pivotCameraDefaultPos.x + idleMoveSpeed * MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime > limitPos.x)
				{
					pivotCameraDefaultPos = new Vector3(limitPos.x, pivotCameraDefaultPos.y, pivotCameraDefaultPos.z);
				}
				else
				{
					pivotCameraDefaultPos = new Vector3(pivotCameraDefaultPos.x + idleMoveSpeed * MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime, pivotCameraDefaultPos.y, pivotCameraDefaultPos.z);
				}
			}

			idleTimeX += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
			// Indexing the last key requires each idle curve to have at least one key; with none
			// this throws IndexOutOfRangeException.
			if (idleTimeX > idleMoveCurveX.keys[idleMoveCurveX.keys.Length - 1].time)
			{
				idleTimeX = 0;
			}
			idleTimeY += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
			if (idleTimeY > idleMoveCurveY.keys[idleMoveCurveY.keys.Length - 1].time)
			{
				idleTimeY = 0;
			}

			// Maps each curve value from 0..1 onto its min..max range. Example: min -10, max 10,
			// curve 0.25 gives -5. The added vector has z 0, so the pivot's z is kept.
			mainCameraDefaultPos = pivotCameraDefaultPos + new Vector3(idleMoveMinX + (idleMoveMaxX - idleMoveMinX) * idleMoveCurveX.Evaluate(idleTimeX),
			                                                           idleMoveMinY + (idleMoveMaxY - idleMoveMinY) * idleMoveCurveY.Evaluate(idleTimeY));
            // This goes through Position, so an active shake jitters around the idle drift.
            Position = mainCameraDefaultPos;
		}

		// Writes the transform directly rather than through Position, and evaluates both curves
		// against elapsed seconds, so their time axes are in seconds up to openingDuration.
		if (opening)
		{
			timeSinceOpening += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;

			// On finishing, the end pose becomes the new default and pivot, so idle and reset
			// return here afterwards. The return also skips the last-kill block for this frame.
			if (timeSinceOpening > openingDuration)
			{
				mainCameraDefaultPos = openingEndPos;
				pivotCameraDefaultPos = mainCameraDefaultPos;
				mainCameraDefaultPos = mainCameraDefaultPos;

				mainCameraDefaultSize = openingEndSize;
				mainCamera.orthographicSize = mainCameraDefaultSize;

				opening = false;
				timeSinceOpening = 0;
				return;
			}

			mainCamera.transform.localPosition = openingStartPos + (openingEndPos - openingStartPos) * openingMoveCurve.Evaluate(timeSinceOpening);
			mainCamera.orthographicSize = openingStartSize + (openingEndSize - openingStartSize) * openingSizeCurve.Evaluate(timeSinceOpening);
		}

		if (lastCharacterDying)
		{
			timeSinceDying += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
			// Scales the game speed saved by LastDeadAction. Example: saved speed 1 and curve
			// value 0.2 run the battle at 0.2. When the curve's last key time passes, the flag
			// clears and GameSpeed keeps the last value written here.
			MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = defaultGameSpeed * dyingTimeCurve.Evaluate(timeSinceDying);

			if (timeSinceDying > dyingTimeCurve.keys[dyingTimeCurve.keys.Length-1].time)
			{
				lastCharacterDying = false;
				timeSinceDying = 0f;
			}
		}
	}

	/// <summary>
	/// Puts the camera straight at the opening end pose and clears every mode flag on this
	/// container; it does not stop coroutines on the components.
	/// </summary>
	public void Init()
	{
        mainCameraDefaultPos = openingEndPos;
        pivotCameraDefaultPos = mainCameraDefaultPos;
        mainCamera.transform.localPosition = pivotCameraDefaultPos;

        mainCameraDefaultSize = openingEndSize;
        mainCamera.orthographicSize = mainCameraDefaultSize;

		opening = false;
		idle = false;
		isShaking = false;
		initialize = false;	
		staved = false;
		lastCharacterDying = false;
		inMultiCasters = false;	
	}

	/// <summary>
	/// Takes the camera's current pose as the default and pivot, so later resets return to wherever
	/// the cinematic scene placed the camera.
	/// </summary>
	public void InitCinemaBattle()
	{
        mainCameraDefaultPos = mainCamera.transform.localPosition;
        pivotCameraDefaultPos = mainCameraDefaultPos;
        Position = mainCameraDefaultPos;

        mainCameraDefaultSize = mainCamera.orthographicSize;
	}

	public void ToDefaultZoom()
	{
        // Grows one step per call with no clamp on the last step. Example: 355 plus idleZoomSpeed
        // 100 times deltaTime 0.1 ends at 365.
        if (mainCameraDefaultSize < baseSize)
        {
            mainCameraDefaultSize += idleZoomSpeed * MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
            mainCamera.orthographicSize = mainCameraDefaultSize;
        }
	}

	/// <summary>
	/// StopAllCoroutines runs first and cancels this container's coroutines, such as a pending
	/// ResetCamera. The StopPlan windows then run on the container, because each StopPlan stops its
	/// own component's coroutines.
	/// </summary>
	public void StopAllPlan(float duration)
	{
        StopAllCoroutines();

        StartCoroutine(zoomScript.StopPlan(duration));
        StartCoroutine(shakeScript.StopPlan(duration));
        StartCoroutine(trackScript.StopPlan(duration));
        StartCoroutine(moveScript.StopPlan(duration));
	}

	/// <summary>
	/// Waits on battle time, stops every plan for the reset's Duration, then captures the current
	/// pose and sets per-second rates so the reset branch of LateUpdate reaches the defaults after
	/// Duration.
	/// </summary>
	IEnumerator ResetCamera(CameraPlan plan)
	{
        yield return StartCoroutine(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.WaitForSeconds(plan.StartDelay));

		// Because this calls StopAllCoroutines on the container, the first of several pending
		// resets to finish its delay cancels the others.
		StopAllPlan(plan.Duration);

		startSize = mainCamera.orthographicSize;
		// A Duration of 0 gives infinite or NaN rates, but LateUpdate then skips interpolation and
		// snaps straight to the defaults, so the rates are never applied.
		sizePerSec = (mainCameraDefaultSize - startSize) / plan.Duration;
        startPos = mainCamera.transform.localPosition;
		movePerSec = (mainCameraDefaultPos - startPos) / plan.Duration;
		duration = plan.Duration;
		timeSincePlay = 0;
		initialize = true;
	}

	/// <summary>
	/// Reads return the stored intended position, not the transform, which may be offset by a
	/// running shake.
	/// </summary>
	public Vector3 Position
	{
		get
		{
			return moveDefaultPos;
		}
		set
		{
			moveDefaultPos = value;
			// While shaking, only the stored value changes; the shake component reads it each
			// frame and adds its jitter, so base moves and shake combine.
			if (!isShaking)
			{
				mainCamera.transform.localPosition = value;
			}
		}
	}

	/// <summary>
	/// Write-only, and ignored unless a shake is active, so no shake offset can land after
	/// isShaking is cleared.
	/// </summary>
	public Vector3 ShakingPosition
	{
		set
		{
			if (isShaking)
			{
                mainCamera.transform.localPosition = value;
			}
		}
	}

	/// <summary>
	/// Moves a fixed amount per call scaled by GameSpeed, not by deltaTime, so speed depends on the
	/// frame rate. Example: x 90, step 20, limit 100 gives 110, which is at or past the limit, so
	/// it snaps to limitPos with all three of its coordinates.
	/// </summary>
	public void MoveFoward(Vector3 limitPos, float speed)
	{
		float moveSpeed = speed * MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed;

		if (mainCamera.transform.localPosition.x + moveSpeed >= limitPos.x)
		{
			mainCamera.transform.localPosition = limitPos;
		}
		else if (mainCamera.transform.localPosition.x < limitPos.x)
		{
			mainCamera.transform.Translate(new Vector3(moveSpeed, 0, 0));
		}

        // The reached spot becomes the default and pivot, so idle drift and resets continue from
        // it.
        pivotCameraDefaultPos = mainCamera.transform.localPosition;
        mainCameraDefaultPos = pivotCameraDefaultPos;
	}
	
	public void StartAction(BattleCharacter caster, List<CameraPlan> plans)
	{
	}

	/// <summary>
	/// Dispatches each plan in list order. Zoom and tracking match by substring, while move,
	/// moveAbs, shake and initialize must match exactly; other types are ignored, and a null
	/// EffType throws on Contains.
	/// </summary>
	public void CinematicAction(List<CameraPlan> plans)
	{
        for (int i = 0; i < plans.Count; i++)
        {
            var plan = plans[i];

            if (plans[i].EffType.Contains("zoom"))
            {
                zoomScript.PlayPlan(plan);
            }
            else if (plans[i].EffType.Contains("tracking"))
            {
				BattleTeam team;

				if (plan.CinemaTarget.IsPlayer)
				{
					team = MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam;
				}
				else
				{
					team = MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam;
				}

				// CinemaTarget picks the team and an index into its Members, which must be in
				// range for that team.
				Transform target = team.Members[plan.CinemaTarget.Index].transform;

                trackScript.PlayPlan(plan, target);
            }
            else if (plans[i].EffType == "move")
            {
                BattleTeam team;

				if (plan.CinemaTarget.IsPlayer)
				{
					team = MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam;
				}
				else
				{
					team = MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam;
				}

				Transform target = team.Members[plan.CinemaTarget.Index].transform;

                moveScript.PlayPlan(plan, target);
            }
            else if (plans[i].EffType == "moveAbs")
            {
                moveScript.PlayPlan(plan);
            }
            else if (plans[i].EffType == "shake")
            {
                shakeScript.PlayPlan(plan);
            }
            else if (plans[i].EffType == "initialize")
            {
                // Several initialize plans in one list each start a reset; the first whose delay
                // ends cancels the rest.
                StartCoroutine(ResetCamera(plan));
            }
        }
	}

	/// <summary>
	/// Saves the current game speed as the base for the dying curve, then stops every plan at once
	/// before starting the new ones with the caster as target. Shake and moveAbs plans are not
	/// handled here.
	/// </summary>
	public void LastDeadAction(BattleCharacter caster, List<CameraPlan> plans)
	{
        idle = false;
        defaultGameSpeed = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed;

        lastCharacterDying = true;
        StopAllPlan(0f);
        
        for (int i = 0; i < plans.Count; i++)
        {
            var plan = plans[i];

            if (plans[i].EffType.Contains("zoom"))
            {
                zoomScript.PlayPlan(plan);
            }
            else if (plans[i].EffType.Contains("tracking"))
            {
                trackScript.PlayPlan(plan, caster.transform);
            }
            else if (plans[i].EffType == "move")
            {
                moveScript.PlayPlan(plan, caster.transform);
            }
            else if (plans[i].EffType == "initialize")
            {
                StartCoroutine(ResetCamera(plan));
            }
        }
	}

	/// <summary>
	/// Waits on battle time, then drops the caster; removing one that is absent leaves the list
	/// unchanged.
	/// </summary>
	IEnumerator ReleaseCaster(BattleCharacter caster, float delay)
	{
        yield return StartCoroutine(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.WaitForSeconds(delay));
        casters.Remove(caster);
	}


    private string example = @"{
						""plans"" : [
								{
									""EffType"" : ""shake"",
									""StartDelay"" : 0.3,
									""Duration"" : 0.5,
									""Amout"" : 0.3
								},
								{
									""EffType"" : ""zoomIn"",
									""StartDelay"" : 0.3,
									""Duration"" : 0.2,
									""Amout"" : 0.1
								},
								{
									""EffType"" : ""zoomOut"",
									""StartDelay"" : 0.5,
									""Duration"" : 0.2,
									""Amout"" : 0.1
								},
								{
									""EffType"" : ""tracking_attach"",
									""Target"" : ""self"",
									""StartDelay"" : 0.3,
									""Duration"" : 0.4,
									""Offset"" : {
													""x"": 0,
													""y"": 50,
												 }
								},
								{	
									""EffType"" : ""tracking_follow"",
									""Target"" : ""self"",
									""StartDelay"" : 0.3,
									""Duration"" : 0.4,
									""Offset"" : {
													""x"": 0,
													""y"": 50,
												 }
								},
								{
									""EffType"" : ""tracking_dettach"",
									""Target"" : ""self"",
									""StartDelay"" : 0.3,
									""Duration"" : 0.4,
								},
								{
									""EffType"" : ""move"",
									""Target"" : ""self"",
									""StartDelay"" : 0.3,
									""Duration"" : 0.4,
									""offset"" : {
													""x"": 0,
													""y"": 50,
												 },
									""Pos"" : {
													""x"": 100,
													""y"": 0
											  }
								},
								{
									""EffType"" : ""moveAbs"",
									""StartDelay"" : 0.3,
									""Duration"" : 0.4,
									""offset"" : {
													""x"": 0,
													""y"": 50,
												 }
									""Pos"" : {
													""x"": 1280,
													""y"": 0
											  }
								},
								{
									""EffType"" : ""initialize"",
									""StartDelay"" : 0.3,
								},
								{
									""EffType"" : ""shake"",
									""StartDelay"" : 0.3,
									""Duration"" : 1,
									""Amout"" : 15,
									""Horizontal"" : true,
									""Vertical"" : false,
								}
							]
						}";
}

/// <summary>
/// Plain data record for one camera effect. EffType picks the component and branch, StartDelay and
/// Duration are in seconds, and Offset and Pos are dereferenced by the move plans, so those plans
/// need both set.
/// </summary>
public class CameraPlan
{
    public string TargetQuery;
	public CinemaTarget CinemaTarget;
    public string EffType;
    public float StartDelay;
    public float Duration;
    public float Amount;
    public CameraPlanOffset Offset;
    public CameraPlanOffset Pos;
    public bool Vertical;
    public bool Horizontal;

	/// <summary>
	/// Builds a comma-separated summary and skips null TargetQuery, EffType and Offset.
	/// CameraPlanOffset defines no ToString, so the default object text is appended for Offset.
	/// </summary>
	public override string ToString()
	{
		string str = string.Empty;

		if (TargetQuery != null)
		{
            str += "target: "+TargetQuery+", ";
		}

        if (EffType != null)
        {
            str += "effType: "+EffType+", ";
        }

        str += "startDelay: "+StartDelay+", ";
        str += "duration: "+Duration+", ";
        str += "amount: "+Amount+", ";
        
        if (Offset != null)
        {
            str += "target: "+Offset.ToString()+", ";
        }
			

        return str;
	}
}

public class CameraPlanOffset
{
    public float x;
    public float y;
}

/// <summary>
/// IsPlayer selects the player or enemy team; Index selects a member of that team.
/// </summary>
public class CinemaTarget
{
	public bool IsPlayer;
	public int Index;
}

public class CameraMove : BaseCameraWork
{
    private float duration;
    private Vector3 offset;
    private float timeSincePlay = 0;

	private Vector3 startPos;
    private Vector3 targetPos;
    private Vector3 movePerSec;

    /// <summary>
    /// A pivot selects the relative "move" overload and no pivot the absolute "moveAbs" one; each
    /// checks EffType and logs an error on mismatch.
    /// </summary>
    public override void PlayPlan(CameraPlan plan, Transform pivot = null)
    {
        if (pivot != null)
        {
            StartCoroutine(RegisterPlan(plan, pivot));
        }
        else
        {
            StartCoroutine(RegisterPlan(plan));
        }
    }

    public override void InitializeCamera()
	{
	}

    /// <summary>
    /// Target equals the pivot's world position plus Offset plus Pos. A Duration of 0 makes
    /// LateUpdate clear playingPlan on its first frame without moving.
    /// </summary>
    IEnumerator RegisterPlan(CameraPlan plan, Transform pivot)
    {
        yield return StartCoroutine(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.WaitForSeconds(plan.StartDelay));

		if (plan.EffType == "move")
		{
			offset = new Vector3(plan.Offset.x, plan.Offset.y);

			startPos = mainCamera.transform.position;
            targetPos = pivot.transform.position + offset + new Vector3(plan.Pos.x, plan.Pos.y);
			duration = plan.Duration;
			movePerSec = (targetPos - startPos) / duration;
			timeSincePlay = 0f;
		}
		else
		{
			Debug.LogError(string.Format("{0} is not plan for move", plan.EffType));
			yield break;
		}

		playingPlan = true;
    }

    IEnumerator RegisterPlan(CameraPlan plan)
    {
        // This overload waits with Unity's own WaitForSeconds, unlike the battle-time wait in the
        // other overload.
        yield return new WaitForSeconds(plan.StartDelay);

        if (plan.EffType == "moveAbs")
        {
            offset = new Vector3(plan.Offset.x, plan.Offset.y);

            startPos = mainCamera.transform.position;
            // Uses the camera's local z so the target keeps its depth; Offset adds nothing to z.
            targetPos = new Vector3(plan.Pos.x, plan.Pos.y, mainCamera.transform.localPosition.z) + offset;
            duration = plan.Duration;
            movePerSec = (targetPos - startPos) / duration;
            timeSincePlay = 0f;
        }
        else
        {
            Debug.LogError(string.Format("{0} is not plan for move", plan.EffType));
            yield break;
        }

		playingPlan = true;
    }

    /// <summary>
    /// Steps linearly through container.Position, so a running shake keeps jittering around the
    /// moving base.
    /// </summary>
    void LateUpdate()
    {
        if (playingPlan)
        {
            if (duration > 0)
            {
                container.Position = startPos + movePerSec * timeSincePlay;
				timeSincePlay += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
				duration -= MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
            }
            else
            {
				playingPlan = false;
            }
        }
    }
}

public class CameraShake : BaseCameraWork
{
    private float duration;
    private float totalDuration;
    private float timeSincePlay;

	private float amount;
    private bool horizontal;
    private bool vertical;

	public override void PlayPlan(CameraPlan plan, Transform pivot = null)
    {
		StartCoroutine(RegisterPlan(plan));
    }

    /// <summary>
    /// Copies the plan after the battle-time delay; the isShaking flag on the container is what
    /// routes Position writes away from the transform until the shake ends.
    /// </summary>
    public IEnumerator RegisterPlan(CameraPlan plan)
    {
		yield return StartCoroutine(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.WaitForSeconds(plan.StartDelay));

        if (plan.EffType == "shake")
        {
            timeSincePlay = 0f;
            duration = plan.Duration;
            totalDuration = plan.Duration;
            amount = plan.Amount;

            horizontal = plan.Horizontal;
            vertical = plan.Vertical;
        }
        else
        {
            Debug.LogError(string.Format("{0} is not plan for tracking", plan.EffType));
            yield break;
        }

		playingPlan = true;
		container.isShaking = true;
    }

    public override void InitializeCamera()
    {
    }

	public void LateUpdate()
	{
		if (playingPlan)
		{
			if (duration > 0)
			{
				float progress = timeSincePlay / totalDuration;

				// Full strength for the first 75 percent, then a linear fade to zero. Example:
				// progress 0.5 gives 4·0.5−3 = −1, clamped to 0, so magnitude 1; progress 0.875
				// gives 0.5, so magnitude 0.5.
				float magnitude = 1f - Mathf.Clamp(4f * progress - 3f, 0f, 1f);

				float valueX = UnityEngine.Random.value * 2f - 1f;
				float valueY = UnityEngine.Random.value * 2f - 1f;

				if (horizontal)
				{
					valueX *= amount * magnitude;
				}
				else
				{
					valueX = 0;
				}
				if (vertical)
				{
					valueY *= amount * magnitude;
				}
				else
				{
					valueY = 0;
				}



				// The jitter is added to the stored base each frame rather than to the previous
				// jittered spot, so offsets never accumulate.
				container.ShakingPosition = new Vector3(container.Position.x + valueX, container.Position.y + valueY, container.Position.z);
				timeSincePlay += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
				duration -= MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
			}
			else
			{
				// The transform is not reset here; it stays at the last jittered spot until
				// Position is next written.
				playingPlan = false;
				container.isShaking = false;
			}
		}
	}

    /// <summary>
    /// StopAllCoroutines cancels any shake still waiting out its delay. The loop then re-clears the
    /// flags every frame for the given window, which cancels a shake that starts during it. With a
    /// duration of 0 the loop never runs, so neither flag is cleared by this call.
    /// </summary>
    public override IEnumerator StopPlan(float duration)
	{
        StopAllCoroutines();

			float timeSincePlay = 0;
			while (timeSincePlay < duration)
			{
				playingPlan = false;
				container.isShaking = false;
				
				timeSincePlay += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
				yield return null;
			}
	}
}
