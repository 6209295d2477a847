/*
 * Runs one spawned character effect from Play to its end. Awake finds the SpriteAnimation and
 * mesheffect children and records each particle system's starting values. Play subscribes to the
 * controller's speed and scale events, rescales particles and starts the life-cycle coroutines.
 * Time is counted in the controller's per-frame delta: the animation is scrubbed by normalized
 * time, and particles run either for Data.Duration or until each system stops. At the end
 * onCharacterFxEnd fires and, with AutoDestroy, the effect goes back to CharacterFxPool; the
 * render methods set sorting order and render queue over the whole hierarchy.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class CharacterFxInst : MonoBehaviour, CharacterFxControlListener, IRenderOrderObject
{
    public Animator Ani;
    public ParticleSystem[] Particles;
    protected Transform Bone;
    public CharacterFxDataItem Data;
    private Transform Parent;

    private CharacterFxController Controller;
    private CharacterFxControlListenOption CLOption;
	private ByteAnimationLoader BAL;
	private bool IgnoreDeltaModifier;
    private Vector3 PrevPosition = Vector3.zero;
    private float Speed = 1.0f;
    public CharacterFxInst.CharacterFxRenderOption ROption;
    // スケール
    private System.Collections.Generic.List<float> particleInitialSizes = new System.Collections.Generic.List<float>();
    private float Scale = 1.0f;
    public bool AutoDestroy;
    private float? TrailTransitionSpeed;

    void Awake() {
        // When both children exist, the mesh effect's Animator found below replaces this one,
        // while BAL stays set.
        Transform spriteAnime = this.gameObject.transform.Find("SpriteAnimation");
		if(spriteAnime != null) {
			Ani = spriteAnime.GetComponent<Animator>();
			this.BAL = spriteAnime.GetComponent<ByteAnimationLoader>();
		}
		Transform meshEffect = this.gameObject.transform.Find("mesheffect");
        if (meshEffect != null) {
			Ani = meshEffect.GetComponent<Animator>();
			Particles = meshEffect.GetComponentsInChildren<ParticleSystem>(true);
			foreach(var ps in Particles) {
				this.particleInitialSizes.Add(ps.startSize);
				this.particleInitialSizes.Add(ps.startSpeed);
				this.particleInitialSizes.Add(ps.gravityModifier);
				ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
				if(psr) {
					this.particleInitialSizes.Add(psr.lengthScale);
					this.particleInitialSizes.Add(psr.velocityScale);
				}
			}

            //GH-7542Fix: パーティクル利用アセットにアウトラインシェーダーが設定されていた時のハングを抑止する
            Renderer[] renditions = meshEffect.GetComponentsInChildren<Renderer>(true);
            foreach (var rendition in renditions)
            {
                // Reading material gives each renderer its own material instance, whose shader is
                // then replaced by what Shader.Find returns for the same name.
                rendition.material.shader = Shader.Find(rendition.material.shader.name);
            }
        }
    }

    /// <summary>
    /// Removes only the handlers that Play added, as recorded in CLOption. Clearing Controller
    /// makes AniLifeCycle end at its next step without firing onCharacterFxEnd.
    /// </summary>
    private void OnDisable()
    {
        if (this.Controller != null)
        {
            if (this.CLOption.ListenSpeed)
            {
                this.Controller.OnChangeFxSpeedEvent -= OnChangeSpeed;
            }
            if (this.CLOption.ListenScale)
            {
                this.Controller.OnChangeFxScaleEvent -= OnChangeScale;
            }
            this.Controller = null;
        }
    }

    private void OnDestroy()
    {
        this.particleInitialSizes = null;
    }
		
	/// <summary>
	/// Call after Awake. If controller is given, option must be given too, since its flags are
	/// read. The controller's current speed and scale are pushed at once, so the effect starts in
	/// step. An effect with an Animator never runs ParticleLifeCycle, even if it has particles;
	/// Undocking always starts.
	/// </summary>
	public void Play(CharacterFxController controller, CharacterFxControlListenOption option, bool ignoreDeltaModifier = false, bool autoDestroy = true)
	{
		this.Controller = controller;
        this.CLOption = option;
        this.AutoDestroy = autoDestroy;
		this.IgnoreDeltaModifier = ignoreDeltaModifier;
		if(this.BAL != null) {
			this.BAL.Play(controller, IgnoreDeltaModifier, AutoDestroy);
		}
        if (this.Controller != null)
        {
            if (this.CLOption.ListenSpeed)
            {
                this.Controller.OnChangeFxSpeedEvent += OnChangeSpeed;
                OnChangeSpeed(this.Controller.Speed);
            }
            if (this.CLOption.ListenScale)
            {
                this.Controller.OnChangeFxScaleEvent += OnChangeScale;
                OnChangeScale(controller.Scale);
            }
        }

        // Scales from the values recorded in Awake, so repeated plays don't compound the scale.
        SetParitcleScale();

        if (this.Ani != null) {
			Ani.enabled = false;

            StartCoroutine(this.AniLifeCycle());
		}
        else if (this.Particles != null) {
			StartCoroutine( this.ParticleLifeCycle() );
		}
        StartCoroutine( this.Undocking() );
	}
	
    /// <summary>
    /// Duration is Data.Duration when nonzero; otherwise the state length, or the longer of that
    /// and the loader's current replacement length. Idle is played at normalized time
    /// elapsed/duration each frame. With duration 2 and deltas of 0.5 it shows t = 0, 0.25, 0.5,
    /// 0.75 and 1.0, then ends once t passes 1.
    /// </summary>
    private System.Collections.IEnumerator AniLifeCycle()
    {
		if (this.Ani == null) {
			yield break;
		}
		// The yields give the Animator a frame after enabling and after restarting Idle, before
		// its state info is read.
		Ani.enabled = true; yield return null;
		Ani.Play("Base Layer.Idle",-1, 0f); yield return null;

		float duration = 0f;

		AnimatorStateInfo info = Ani.GetCurrentAnimatorStateInfo(0);
		if (this.Data == null || this.Data.Duration == 0) {
			if(this.BAL != null) {
				ByteAnimationLoader.SpriteTextureReplacement current = this.BAL.GetCurrent();
				duration = Mathf.Max(info.length, current.Length);
			} else {
				duration = info.length;
			}
        }
        else if (this.Data != null)
        {
            duration = this.Data.Duration;
        }
		float elapsed = 0f;

		float t = elapsed / duration;
		while(t <= 1.0f) {
			Ani.Play("Base Layer.Idle",-1, t );
			if( this.Controller == null ){
				yield break;
			}
			
			elapsed += this.Controller.GetLastDelta( IgnoreDeltaModifier );
			t = elapsed / duration;
			yield return null;
		}

        // 最後の送信
        if (this.onCharacterFxEnd != null)
        {
            this.onCharacterFxEnd(this);
        }

        // Returns the effect to the pool only when a pool instance is registered.
        if (this.AutoDestroy && CharacterFxPool.GetInstance != null) {
			CharacterFxPool.GetInstance.DestroyCharacterFx(this);
		}
	}
	
    /// <summary>
    /// Waits one frame first. With no set duration, it waits for each system in list order; a later
    /// system that stopped earlier is seen as stopped when it is reached.
    /// </summary>
    private System.Collections.IEnumerator ParticleLifeCycle()
    {
        yield return null;
        float duration = 0f;

		// 指定エフェクト時間が存在する場合はデータ経由で管理
		if (this.Data != null && this.Data.Duration != 0) {
			duration = this.Data.Duration;
			float elapsed = 0f;
			while(elapsed < duration) {
				elapsed += this.Controller.GetLastDelta( IgnoreDeltaModifier );
				yield return null;
			}
		} 
		// 指定エフェクト時間が存在しない場合はパーティクルシステムの再生が終わるまで再生
		else {
			foreach(var ps in Particles) {
				while ( ps.isPlaying ) {
					yield return null;
				}
			}
		}

        if (this.onCharacterFxEnd != null)
        {
            this.onCharacterFxEnd(this);
        }

		if (this.AutoDestroy) {
			CharacterFxPool.GetInstance.DestroyCharacterFx(this);
		}
    }

    /// <summary>
    /// Multiplies each recorded value by the x of the nearest parent UIRoot's world scale, or by 1
    /// without one. With a lossy scale of 0.002, a start size of 500 becomes 1.
    /// </summary>
    private void SetParitcleScale()
    {
        UIRoot root = this.transform.GetComponentInParent<UIRoot>();
        float parentScale = 1.0f;
        if (root != null)
        {
            parentScale = root.transform.lossyScale.x;
        }
        // Particles and recorded values exist only when Awake found mesheffect, so the same child
        // is checked again here.
        Transform meshEffect = this.gameObject.transform.Find("mesheffect");
        if (meshEffect != null)
        {
            int index = 0;
            foreach (var ps in Particles)
            {
                ps.startSize = particleInitialSizes[index++] * parentScale;
                ps.startSpeed = particleInitialSizes[index++] * parentScale;
                ps.gravityModifier = particleInitialSizes[index++] * parentScale;
                ParticleSystemRenderer psr = ps.GetComponent<ParticleSystemRenderer>();
                if (psr)
                {
                    psr.lengthScale = particleInitialSizes[index++] * parentScale;
                    psr.velocityScale = particleInitialSizes[index++] * parentScale;
                }
            }
        }
    }

    /// <summary>
    /// Waits UnDockingTime divided by the current Speed in controller deltas, then detaches. With
    /// UnDockingTime 1 and Speed 2, it detaches once accumulated delta exceeds 0.5. Speed is
    /// re-read each frame, so changes adjust the remaining wait.
    /// </summary>
    private System.Collections.IEnumerator Undocking()
    {
        if (this.Data != null && this.Data.UnDockingTime > 0)
        {
            float elapsed = 0f;
            float t = elapsed / (this.Data.UnDockingTime / this.Speed);
            while (t <= 1.0f)
            {
                elapsed += this.Controller.GetLastDelta(IgnoreDeltaModifier);
                t = elapsed / (this.Data.UnDockingTime / this.Speed);
                yield return null;
            }
            this.Reset();
        }
    }

    private void Reset ()
    {
        // SetParent(null) keeps the world position, so the effect stays where it is while the bone
        // moves on.
        this.transform.SetParent(null);
        this.Parent = null;
        this.Bone = null;
    }
		
    public event onCharacterFx onCharacterFxEnd;
	
	/// <summary>
	/// Finds the bone by exact name on the referenced CharacterFx. The effect is parented to that
	/// bone if found, otherwise to the CharacterFx transform. worldPositionStays is false, so its
	/// local values become relative to the new parent.
	/// </summary>
	public void SetParentFx(CharacterFx refObject)
	{
		int index = refObject.GetBoneIndexByName(this.Data.AttachedBoneName);
		this.Parent = refObject.transform;
		if (index > -1){
			Bone = refObject.Anim.mBoneSource[index].boneTransform;
		}
		if (this.Data is CharacterFxDataItem) {
            this.transform.SetParent(this.Bone != null ? this.Bone : this.Parent, false);
		}
	}

	public void OnChangeScale(Vector3 scale)
    {
        this.Scale = scale.x;
    }
	
	/// <summary>
	/// Also sets the Animator's playback speed; Undocking divides its wait by this value.
	/// </summary>
	public void OnChangeSpeed(float speed)
    {
        this.Speed = speed;
        if (this.Ani != null)
        {
            this.Ani.speed = this.Speed;
        }
    }
	
	public void OnChangeColor(Color color) {}
	
	/// <summary>
	/// Sets sortingOrder on every renderer in the hierarchy: 1 for AboveAll, 0 for FollowParent.
	/// </summary>
	public void Init()
	{
		int order = 0;
		if (this.ROption == CharacterFxInst.CharacterFxRenderOption.AboveAll) {
			order = 1;
		}
		SetOrderInLayerRecv(this.gameObject, order);
	}
	
	private void SetOrderInLayerRecv(GameObject go, int order)
	{
		Renderer render = go.GetComponent<Renderer>();
		if (render != null) {
			render.sortingOrder = order;
		}
		foreach(Transform child in go.transform) {
			SetOrderInLayerRecv(child.gameObject, order);
		}
	}
	
	public void SetRenderQueue(int renderQueue)
	{
		SetRenderQueueRecv(this.gameObject, renderQueue); 
	}
	
	/// <summary>
	/// Sprite renderers get the given queue, while mesh and particle renderers get one more: with
	/// 3000, sprites draw at 3000 and the others at 3001. Other renderer types are left unchanged.
	/// </summary>
	private void SetRenderQueueRecv(GameObject go, int order)
	{
		Renderer render = go.GetComponent<Renderer>();
		
		if (render != null) {
			if( render is SpriteRenderer)
            {
                render.material.renderQueue = order;
            }
			else if( render is MeshRenderer)
            {
                render.material.renderQueue = order + 1;
            }
			else if( render is ParticleSystemRenderer)
            {
                render.material.renderQueue = order + 1;
            }
        }
		
		foreach(Transform child in go.transform) {
			SetRenderQueueRecv(child.gameObject, order);
		}
	}
	
	public int GetRenderQueue()
	{
		return GetRenderQueueRecv(this.gameObject);
	}
	
	/// <summary>
	/// Depth-first search that checks an object before its children. Returns the queue of the first
	/// renderer found, or -1 when the hierarchy has none.
	/// </summary>
	private int GetRenderQueueRecv(GameObject go)
	{
		Renderer render = go.GetComponent<Renderer>();
		
		if (render != null) {
			return render.material.renderQueue;
		}
		
		foreach(Transform child in go.transform) {
			int result = GetRenderQueueRecv(child.gameObject);
			if( result != -1 ){
				return result;
			}
		}
		return -1;
	}

	public enum CharacterFxRenderOption
	{
		FollowParent = 0,
		AboveAll = 1,
	}

	public delegate void onCharacterFx(CharacterFxInst inst);
}
