/*
 * Drives the world map camera. Dragging pans it within rectangular bounds, a release adds a short
 * glide, and tapping a stage marker zooms toward it when the previous area is cleared. Scripted
 * moves glide it to a stage. A State field gates input so touch handling runs only in Idle, and
 * the movement coroutines set their own states and return to Idle when done. Panning and moves
 * also yaw the camera with its x position, and the last resting position is kept so the view is
 * restored on re-enable.
 */
using UnityEngine;
using System.Collections;
using DarkTonic.MasterAudio;

public class WorldMapCameraController : MonoBehaviour
{
	/// <summary>
	/// Idle is the only state in which TouchScreen reacts, and AutoMove is the only state that a
	/// new press can interrupt.
	/// </summary>
	public enum State
	{
		Idle,
		ZoomIN,
		ZoomOut,
		AutoMove,
		AutoMoveEnd,
		ForceMove,
		BattleMode,
	}

    public GameObject worldObject;
	public GameObject worldmap;
	public Collider worldmapCollider;
	public WorldMapGround worldmapGround;
    public WorldmapStage worldMapStage;

	#region from original WorldMapCameraController
	
	public Collider hitedCollider;
	
	/// <summary>
	/// Pan bounds in world units, applied by BoundCamPos; the horizontal pair is recomputed from
	/// the screen aspect in Awake.
	/// </summary>
	public float vertial_top = 550;
	public float vertial_bottom = -170;
	
	public float horizontal_left = -550;
	public float horizontal_right = 550;

	public UIWidget CloudWidget;

	private WorldStage SelectStageScript;

	private Transform camTrans;

	private HomeTopUI topUIScript = null;

	private EventDelegate openCloud;
	private EventDelegate closeCloud;
	
	Vector3 delta;
	ChattingManager chat;

	private GameObject[] Stages;
    WorldMapCameraController.State state;

	Vector3 prevCameraPos = default(Vector3);
    /// <summary>
    /// An x of -9999 marks that no camera position has been saved yet, so OnEnable leaves the
    /// camera where it is.
    /// </summary>
    Vector3 zoomCameraPos = new Vector3(-9999, 0, 0);

    Vector3 camEulerAngle;
    Quaternion InverseQuat;

    Coroutine autoMoveCoroutine;

    float cameraHeight = 230f;

    public WorldMapCameraController.State CurrentState
    {
        get
        {
            return state;
        }
        set
        {
            state = value;
        }
    }

    /// <summary>
    /// Maps the screen's height/width ratio linearly so that 9:16 (0.5625) gives a half-width of
    /// 550 and 3:4 (0.75) gives 600. With m = 50 / 0.1875 ≈ 266.7 and b = 400, a ratio of 0.5 gives
    /// about 533, and ratios outside that range extrapolate along the same line.
    /// </summary>
    void SetHorizontal()
    {
        float x1 = 9.0f / 16.0f;
        float x2 = 3.0f / 4.0f;

        float y1 = 550;
        float y2 = 600;

        float m = (y2 - y1) / (x2 - x1);
        float current = (float)Screen.height / (float)Screen.width;

        float b = y1 - m * x1;

        float left = m * current + b;

        horizontal_left = -left;
        horizontal_right = left;
    }

    void Awake()
    {
        camTrans = Camera.main.transform;
       
        // The cached angles are reused by RollAtPosistionX, which changes only the y angle.
        camEulerAngle = camTrans.eulerAngles;

		openCloud = new EventDelegate(this,"OpenWorldMap");
		closeCloud = new EventDelegate(this,"closeWorldMap");

        SetHorizontal();

        state = State.Idle;
    }

	void Start()
	{
		SetCameraHeight();
		RollAtPosistionX();
		
		chat = TopViewContainer.GetTopViewUI(UIView.TopViewName.chatting).GetComponent<ChattingManager>();
		chat.GetComponent<UIView>().OpenUI();

        Stages = worldMapStage.getStages();

		// Refreshes the selected stage whenever play records report a change.
		PlayRecords.GetInstance.onLimitRecordChange += ClearRecordChange;
	}

	public void ClearRecordChange()
	{
		if(SelectStageScript != null)
		{
			SelectStageScript.UpdateLastStageState();
		}
	}

	/// <summary>
	/// Sets the named layer on target and, recursively, on every descendant.
	/// </summary>
	void ChangeChildLayer(Transform target, string name)
	{
		target.gameObject.layer = LayerMask.NameToLayer(name);
		foreach(Transform child in target)
		{
			ChangeChildLayer(child, name);
		}
	}

    void OnEnable()
    {
        if (zoomCameraPos.x != -9999)
        {
            camTrans.position = zoomCameraPos;
        }
        BGMLoader.GetInstance.PlayBGM("bgm_home_1");

		// Multi-touch stays off while the map is enabled and is turned back on in OnDisable, so a
		// single pointer drives panning.
		Input.multiTouchEnabled = false;
    }
	
	void OnDisable()
	{
		UnityEngine.Input.multiTouchEnabled = true;
	}

	void OnDestory()
	{
		hitedCollider = null;
	}

	void Update ()
	{
		// Map input is ignored while any UI flow entry is open, the chat is pushed up, or a
		// tutorial runs.
		if (!UIFlow.GetInstance.IsEmpty || chat.uiMode == ChattingManager.UIMode.Push || TutorialManager.GetInstance.UnderTutorial) 
        {
			return;		
		}

        if (Input.GetMouseButtonDown(0))
        {
            // A press during an automatic move stops it and sets AutoMoveEnd; the matching release
            // then returns to Idle without being handled as a tap or drag.
            if (state == State.AutoMove)
            {
                if (autoMoveCoroutine != null)
                {
                    StopCoroutine(autoMoveCoroutine);
                }
                state = State.AutoMoveEnd;
                return;
            }
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (state == State.AutoMoveEnd)
            {
                state = State.Idle;
                return;
            }
        }
        
        TouchScreen();
	}

    /// <summary>
    /// A press records the pointer and any marker under it and halts the glide. Holding with no
    /// marker hit pans by the world-space difference between the last and current pointer positions
    /// at cameraHeight depth. A release over the same marker checks the previous area before
    /// zooming, and a non-zero last delta starts the glide.
    /// </summary>
    void TouchScreen()
    {
        if (state != State.Idle || !UIFlow.GetInstance.IsEmpty)
            return;

        if (Input.GetMouseButtonDown(0))
        {
            touchedPos = Input.mousePosition;
            hitedCollider = GetClickObejct(Camera.main);
            
            delta = Vector3.zero;

            StopCoroutine("TouchupMove");
		}
        else if (Input.GetMouseButton(0))
        {
            if (hitedCollider != null)
                return;

            Vector3 prePos = Camera.main.ScreenToWorldPoint(new Vector3(touchedPos.x, touchedPos.y, cameraHeight));
            Vector3 curPos = Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, cameraHeight));
            touchedPos = Input.mousePosition;

            delta = curPos - prePos;
            delta.z = 0;

			// Subtracting delta makes the map follow the finger: a drag to the right moves the
			// camera left.
			camTrans.position -= delta;

            Vector3 boundPos = BoundCamPos(camTrans.position);

            camTrans.position = boundPos;

            zoomCameraPos = camTrans.position;

			RollAtPosistionX();
        }
        else if (Input.GetMouseButtonUp(0))
        {
            if (hitedCollider != null)
            {
                Collider col = GetClickObejct(Camera.main);
                if (col != null)
                {
                    SelectStageScript = col.gameObject.GetComponent<WorldStage>();

                    if (col.Equals(hitedCollider))
                    {
                        // ZoomIndex ends as the last position in Stages whose name equals the
                        // marker's; an unmatched marker leaves 0.
                        int ZoomIndex = 0;
						for(int i =0; i< Stages.Length; i++)
						{
							if(Stages[i].name.Equals(hitedCollider.gameObject.name))
							{
								ZoomIndex = i;
							}
						}
						
						// Index 0 needs no earlier clear (key "0"), while any other index needs
						// the last stage of the area before it cleared, e.g. index 2 checks the
						// last stage of Stages[1].
						string key = "0";
						if(ZoomIndex != 0)
						{
							key = TELRIVIO.StageListInfo.GetInstance.GetLastStageInStageArea(Stages[ZoomIndex-1].name).ToString();
						}
						
						if(PlayRecords.GetInstance.GetStageClearCount(key) > 0 || key.Equals("0"))
						{
							ZoomIN();
						}
					}
				}
			}

            if (delta != Vector3.zero)
            {
                StartCoroutine("TouchupMove");
            }
        }
    }

    Vector3 touchedPos;

    /// <summary>
    /// Glides for about half a second, since time rises by 2 per second and delta is lerped toward
    /// zero by that growing fraction each frame. The camera z is set 230 units on the -z side of
    /// the map point GetMapPoint finds, or to -230 on a miss.
    /// </summary>
    IEnumerator TouchupMove()
    {
        float time = 0;
        while (time < 1)
        {
            time += Time.deltaTime * 2f;
            delta = Vector3.Lerp(delta, Vector3.zero, time);
            
            camTrans.position -= delta;
            Vector3 pos = BoundCamPos(camTrans.position);

            pos.z = GetMapPoint(camTrans.position).z - cameraHeight;

            camTrans.position = pos;

			RollAtPosistionX();
            yield return null;
        }
    }

    /// <summary>
    /// Clamps x and y into the pan rectangle and passes z through unchanged.
    /// </summary>
    Vector3 BoundCamPos(Vector3 pos)
    {
        Vector3 result = pos;

        if (pos.x < horizontal_left)
        {
            result.x = horizontal_left;
        }
        else if (pos.x > horizontal_right)
        {
            result.x = horizontal_right;
        }

        if (pos.y < vertial_bottom)
        {
            result.y = vertial_bottom;
        }
        else if (pos.y > vertial_top)
        {
            result.y = vertial_top;
        }

        return result;
    }

    /// <summary>
    /// Returns the first hit tagged WorldmapObject along the pointer ray, or null. RaycastAll
    /// results are not sorted by distance, so with overlapping markers the choice follows array
    /// order.
    /// </summary>
    public Collider GetClickObejct(Camera cam)
    {
        Ray ray = cam.ScreenPointToRay(Input.mousePosition);
        RaycastHit[] hits = Physics.RaycastAll(ray);
        if (hits.Length > 0)
        {
            for (int i = 0; i < hits.Length; i++)
            {
                RaycastHit hit = hits[i];
                if (hit.collider.CompareTag("WorldmapObject"))
                {
                    return hit.collider;
                }
            }
        }

        return null;
    }

	void SetCameraHeight()
	{
		
	}
	
	/// <summary>
	/// Yaws by one degree per 100 units of local x, e.g. x = 550 gives 5.5 degrees, and keeps the
	/// cached pitch and roll.
	/// </summary>
	void RollAtPosistionX()
	{
		camEulerAngle.y = camTrans.localPosition.x / 100;
		camTrans.transform.localRotation = Quaternion.Euler(camEulerAngle);
	}

    /// <summary>
    /// Casts from position along +z against the map collider for up to 500 units and returns the
    /// hit point, or Vector3.zero on a miss.
    /// </summary>
    Vector3 GetMapPoint(Vector3 position)
    {
        Ray ray = new Ray(position, Vector3.forward);
        RaycastHit hit;
        Vector3 result = Vector3.zero;

        if (worldmapCollider.Raycast(ray, out hit, 500))
        {
            result = hit.point;
        }

        return result;
    }
	
	/// <summary>
	/// Entering ZoomIN stops touch handling; the returned coroutine lets callers wait for the zoom.
	/// </summary>
	public Coroutine ZoomIN()
	{
		MasterAudio.PlaySound3DAndForget("Sound_Button_click", null);
		
		state = State.ZoomIN;
		
		if (topUIScript == null) 
		{
			topUIScript = UIFlow.GetInstance.topUI;
		}

		return StartCoroutine (ZoomInAni ());
	}
	
	void ZoomOUT()
	{
		state = State.ZoomOut;
		
		
		if (topUIScript == null) 
		{
			topUIScript = UIFlow.GetInstance.topUI;
		}

        worldmapGround.UpdateWorldMapGround();
		
		StartCoroutine(ZoomOUTAni());
	}
	
	/// <summary>
	/// Glides to a point offset by (+80, -60) from the tapped marker and bounded, with v rising by
	/// 2 per second up to 3, so speed reaches 450 units per second after 1.5 s. Unscaled time keeps
	/// it independent of timeScale. camPos.z is 0 except while applied at -200, so distance is
	/// measured in x and y only. It ends by saving the position and passing the marker's name to
	/// StageMode.
	/// </summary>
	IEnumerator ZoomInAni()
	{
        Vector3 targetPos = hitedCollider.transform.position;

        prevCameraPos = camTrans.position;

        InverseQuat = camTrans.rotation;

        Vector3 direction = hitedCollider.transform.position - targetPos;

        targetPos.x += 80;
        targetPos.y -= 60;

        targetPos = BoundCamPos(targetPos);
        targetPos.z = 0;

        Vector3 camPos = CameraPosition;

        float maxSpeed = 3.0f;
        float v = 0;

        while (Vector3.Distance(camPos, targetPos) > 1)
        {
            if (v < maxSpeed)
            {
                v += Time.unscaledDeltaTime * 2f;
            }
            else
            {
                v = maxSpeed;
            }

            camPos = Vector3.MoveTowards(camPos, targetPos, 150 * Time.unscaledDeltaTime * v);

			camPos.z = -200;
			CameraPosition = camPos;
			RollAtPosistionX();
			
			camPos.z = 0;
			yield return null;
        }

		zoomCameraPos = camTrans.position;

        UIFlow.GetInstance.StageMode(hitedCollider.name.ToString());
	}
	
	/// <summary>
	/// Shows the world object again, returns to Idle and clears the tapped marker so the next press
	/// starts fresh.
	/// </summary>
	IEnumerator ZoomOUTAni()
	{
        worldObject.SetActive(true);

		float markingAlpha = 0;

		state = State.Idle;
		hitedCollider = null;
		yield return null;
	}

    Vector3 CameraPosition
    {
		get
		{
			return camTrans.position;
		}
		set
		{
			camTrans.position = value;
		}
    }
    
    /// <summary>
    /// Places the camera at once 30 units below the stage position, bounded, at cameraHeight from
    /// the map surface.
    /// </summary>
    public void SetCameraPositionStage(Vector3 stragePos)
    {
        Vector3 targerPos = stragePos;

        targerPos.y -= 30;

        targerPos = BoundCamPos(targerPos);
        targerPos.z = GetMapPoint(targerPos).z - cameraHeight;

        CameraPosition = targerPos;
    }

    /// <summary>
    /// Uses the same (+80, -60) offset as the tap zoom and replaces any running automatic move;
    /// stageEvent runs only if the move reaches its target, not when a press interrupts it.
    /// </summary>
    public void MoveToStagePosition(Vector3 stragePos, System.Action stageEvent = null)
    {
        stragePos.x += 80;
        stragePos.y -= 60;
		state = State.AutoMove;

        if (autoMoveCoroutine != null)
        {
            StopCoroutine(autoMoveCoroutine);
        }
      
        autoMoveCoroutine = StartCoroutine(AutoMove(stragePos, stageEvent));
    }

	/// <summary>
	/// Keeps no coroutine handle and uses ForceMove, which a press cannot interrupt, so touch input
	/// waits until the move ends.
	/// </summary>
	public void ForceMove(Vector3 stragePos)
	{
        state = State.ForceMove;

		StartCoroutine(AutoMove(stragePos, null));
	}
	
	/// <summary>
	/// Moves in the x-y plane with the same acceleration as ZoomInAni, then saves the position,
	/// returns to Idle and calls endMoveEvent if one was given.
	/// </summary>
	IEnumerator AutoMove(Vector3 pos, System.Action endMoveEvent)
	{
        pos = BoundCamPos(pos);
        pos.z = 0;

        Vector3 camPos = CameraPosition;

        float maxSpeed = 3.0f;
        float v = 0;
        
		while (Vector3.Distance(camPos, pos) > 1) 
		{
            if (v < maxSpeed)
            {
                v += Time.unscaledDeltaTime * 2f;
            }
            else
            {
                v = maxSpeed;
            }

			camPos = Vector3.MoveTowards(camPos, pos, 150 * Time.unscaledDeltaTime * v);
			camPos.z = -200;
			CameraPosition = camPos;
			RollAtPosistionX();
			camPos.z = 0;

			
			yield return null;
		}

        zoomCameraPos = CameraPosition;

        state = State.Idle;

        if (endMoveEvent != null)
        {
            endMoveEvent();
        }
	}

	
	public void OpenWorldMap()
	{
	}
	
	public void closeStageMode()
	{
		UIFlow.GetInstance.BackInStageMode();
	}
	#endregion
}
