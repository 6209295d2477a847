/*
 * Holds one side of a battle as per-phase character lists. AddCharacter parents each character,
 * registers it in Phases at once, and finishes its setup in a BattlePool load callback, with
 * LoadingRequests tracking unfinished loads until LoadFinished turns true. SetPhase copies one
 * phase into Members (the list every update, event fan-out and count walks) and Formation (the
 * lineup whose order picks formation slots). The Rearrange coroutines move Formation to slots
 * shifted by 1280 units per phase, trigger the phase change, then wait frame by frame for members
 * and, outside legacy mode, the camera. UpdateTeam re-sorts Members by x on each call, so
 * order-dependent reads such as FrontMemberID follow the last sort.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using SmoothMoves;
using TELRIVIO;
public class BattleTeam : MonoBehaviour
{
    /// <summary>
    /// Horizontal distance between neighbouring phase screens; both the formation offset (bgMove)
    /// and the camera target are multiples of it.
    /// </summary>
    private const float cameraMoveLimit = 1280f;  // 640 * 2
    /// <summary>
    /// Found by tag in OnEnable.
    /// </summary>
    private GameObject MainCamera;

    public BattleTeam()
        : base()
    {
    }

    /// <summary>
    /// When true, positions use fixed screen coordinates with no per-phase offset and the camera is
    /// not scrolled between phases.
    /// </summary>
    public bool legacyMode = false;

    /// <summary>
    /// Counts RearrangeForDisappear runs; the camera target x is cameraMoveLimit times this, e.g.
    /// the second run targets x 2560.
    /// </summary>
    public int moveCount = 0;

    private void OnEnable()
    {
        // Each enable resets the tagged camera's local x to 0 and keeps its y and z.
        this.MainCamera = GameObject.FindGameObjectWithTag("MainCamera");
        Vector3 initialCameraPos = MainCamera.transform.localPosition;
        MainCamera.transform.localPosition = new Vector3(0f, initialCameraPos.y, initialCameraPos.z);
    }

    public bool CastUltimateSkillAutomatically;

    /// <summary>
    /// Mirrors formation x, model facing, shadow x offset and the Members sort direction.
    /// </summary>
    public bool LeftSide
    {
        get;
        set;
    }

    public BattleTeam Against
    {
        get;
        set;
    }

    /// <summary>
    /// Stays -1 until SetPhase runs; it feeds bgMove and IsLastPhase.
    /// </summary>
    private int currentPhase = -1;

    /// <summary>
    /// Normalised slot coordinates per formation index, scaled by offsetX and offsetY in
    /// GetFormationPositionByIndex; an index above 9 throws.
    /// </summary>
    private List<Vector2> FormationKeys = new List<Vector2>() {
        new Vector2(0.35f, 0.18f), // #0
        new Vector2(0.50f, 0.11f), // #1
        new Vector2(0.65f, 0.18f), // #2
        new Vector2(0.80f, 0.11f), // #3
        new Vector2(0.95f, 0.18f), // #4

        new Vector2(0.30f, 0.18f), // #5
        new Vector2(0.45f, 0.11f), // #6
        new Vector2(0.60f, 0.18f), // #7
        new Vector2(0.75f, 0.11f), // #8
        new Vector2(0.90f, 0.18f), // #9
    };

    /// <summary>
    /// Indexed by phase number; grown on demand by AddMemberToPhase.
    /// </summary>
    public List<List<BattleCharacter>> Phases = new List<List<BattleCharacter>>();

    public void AddMemberToPhase(BattleCharacter bc, int phase)
    {
        // Pads with empty lists so the index exists, e.g. phase 2 on an empty list adds three
        // lists.
        while (Phases.Count < phase + 1)
            Phases.Add(new List<BattleCharacter>());

        Phases[phase].Add(bc);
    }

    public bool IsLastPhase()
    {
        // Also true before any phase is set when Phases is empty, since both sides are -1.
        return currentPhase == Phases.Count - 1;
    }

    public int GetCurrPhase()
    {
        return currentPhase;
    }

    public List<BattleCharacter> Members = new List<BattleCharacter>();  // Current phase members
    /// <summary>
    /// Keeps Phases order, unlike Members, so an index here is a stable formation slot for the
    /// positioning methods and GetFormationIndex.
    /// </summary>
    public List<BattleCharacter> Formation = new List<BattleCharacter>();


    /// <summary>
    /// The recorded currentPhase comes from Enemyphase, while the member lists are copied from
    /// Phases[phase].
    /// </summary>
    public void SetPhase(int phase, int Enemyphase, bool enemy = false)
    {

        currentPhase = Enemyphase;

        // A missing phase leaves both lists null; UpdateTeam and InUsingUltimateSkill check for
        // null.
        if (Phases.Count < phase + 1)
        {
            Members = null;
            Formation = null;
            return;
        }

        // A reference comparison, not a content comparison: Formation is rebuilt unless Members is
        // that very list object.
        if (Members != Phases[phase])
        {
            Formation.Clear();
            Formation.AddRange(Phases[phase]);
        }

        // Copies rather than aliases, so the sorting in UpdateTeam never reorders Phases.
        Members.Clear();
        Members.AddRange(Phases[phase]);

        // Hides every character of every phase first, so characters from the previous phase
        // disappear before the living members of this phase are shown again.
        Phases.ForEach((List<BattleCharacter> list) =>
        {
            list.ForEach((BattleCharacter bc) =>
            {
                bc.gameObject.SetActive(false);
            });
        });

        Members.ForEach((BattleCharacter bc) =>
        {
            // Dead and Corpse members stay inactive but remain in Members, so the counts and event
            // fan-out still see them.
            if (!bc.sm.IsStateOf(BattleCharacterSM.State.Dead) && !bc.sm.IsStateOf(BattleCharacterSM.State.Corpse))
            {
                bc.gameObject.SetActive(true);
                bc.cv.ChangeAnimation("Idle", false);
                // The mana rate depends on whether this instance is the BattleManager's EnemyTeam;
                // any other team gets the player rate for the stage.
                if (MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam == this)
                    bc.GetSkillMana(BattleCharacterSM.State.UltimateSkill, Singleton<StageBaseInfo>.GetInstance.GetDefaultEnemyManaRate(MonoSingletonBreakable<BattleManager>.GetInstance.StageId));
                else
                    bc.GetSkillMana(BattleCharacterSM.State.UltimateSkill, Singleton<StageBaseInfo>.GetInstance.GetDefaultPlayerManaRate(MonoSingletonBreakable<BattleManager>.GetInstance.StageId));
            }
        });

        MonoSingletonBreakable<BattleBackground>.GetInstance.SetBackDepth(1000, 1000, 3010);
    }

    protected static Material _shadowMaterial = null;
    /// <summary>
    /// Loaded once on first access and shared by all teams through the static field; a failed load
    /// leaves it null and is retried on the next access.
    /// </summary>
    protected static Material ShadowMaterial
    {
        get
        {
            if (_shadowMaterial == null)
                _shadowMaterial = Resources.Load<Material>("Materials/Shadow");

            return _shadowMaterial;
        }
    }

    /// <summary>
    /// One entry per AddCharacter still waiting for its load callback; duplicates are counted
    /// separately because Remove drops only one match.
    /// </summary>
    private List<BattleCharacterInfo> LoadingRequests = new List<BattleCharacterInfo>();

    /// <summary>
    /// The member joins its phase at the end of this method whether or not the load callback has
    /// run yet, so Phases can hold characters whose Init has not happened.
    /// </summary>
    public void AddCharacter(BattleCharacterSM character, BattleData data, CommonHeroInfo heroInfo, int phase)
    {
        character.transform.SetParent(this.transform);
        LoadingRequests.Add(data.Info);
        character.bc.gameObject.layer = LayerMask.NameToLayer("BattleTrigger");

        MonoSingleton<BattlePool>.GetInstance.LoadForCharacter(data, new BattlePool.CharacterLoadCallBack((GameObject loaded) =>
        {
            loaded.transform.localPosition = new Vector3(0, 2000, 0);
            // The loaded hierarchy goes to the Default layer recursively, while the character's
            // own object was put on BattleTrigger above.
            this.ChangeChildLayer(loaded.transform, "Default");

            BattleCharacterInfo Info = data.Info;
            // The loaded prefab needs a child named "key"; without one, Find returns null and
            // reading its gameObject throws.
            GameObject keyObject = loaded.transform.Find("key").gameObject;
            BoneAnimation keyAnimation = keyObject.GetComponent<BoneAnimation>();

            // Passing false keeps local values, so the model sits exactly at the character's
            // origin.
            loaded.transform.SetParent(character.transform, false);
            loaded.transform.localPosition = Vector3.zero;
            // Right-side models are turned 180 degrees around Y to face the other way.
            if (!this.LeftSide)
                loaded.transform.localRotation = Quaternion.Euler(0f, 180f, 0f);
            else
                loaded.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
            loaded.transform.localScale = Vector3.one * Info.Asset.Size;

            // The shadow is a sibling of the model, so it does not inherit the model's rotation;
            // its x offset is negated for the right side instead, e.g. an offset x of 10 becomes
            // -10.
            GameObject shadowObject = new GameObject();
            shadowObject.name = "Shadow";
            shadowObject.transform.SetParent(loaded.transform.parent, false);
            shadowObject.transform.localPosition = new Vector3((this.LeftSide) ? Info.Asset.ShadowOffset.x : -Info.Asset.ShadowOffset.x, Info.Asset.ShadowOffset.y, Info.Asset.ShadowOffset.z);
            shadowObject.transform.localScale = new Vector3(Info.Asset.Size, Info.Asset.Size, Info.Asset.Size);
            shadowObject.transform.localRotation = Quaternion.identity;

            MeshFilter mf = shadowObject.AddComponent<MeshFilter>();
            mf.mesh = MonoSingleton<BattlePool>.GetInstance.CreateQuad(Info.Asset.ShadowWidth, Info.Asset.ShadowHeight);
            MeshRenderer mr = shadowObject.AddComponent<MeshRenderer>();
            mr.sharedMaterial = ShadowMaterial;
            BattleCharacterShadowController shadowController = character.gameObject.AddComponent<BattleCharacterShadowController>();
            shadowController.Init(character.bc, Info, loaded, shadowObject);

            // A collider already on the prefab's "Root" is reused as is; only when none exists is
            // a trigger box built from Info.BoxSize and Info.BoxOffset with a depth of 0.1.
            Transform root = loaded.transform.FindChildRecursively("Root");

            BoxCollider collider = root.GetComponent<BoxCollider>();
            if (collider == null)
            {
                collider = root.gameObject.AddComponent<BoxCollider>();
                collider.size = new Vector3(Info.BoxSize.x, Info.BoxSize.y, 0.1f);
                collider.center = new Vector3(Info.BoxOffset.x, Info.BoxOffset.y, 0f);
                collider.isTrigger = true;
            }

            collider.enabled = true;

            // A separate fixed-size trigger, 100 by 25, on its own layer and tag, with a kinematic
            // gravity-free Rigidbody so trigger contacts register without physics moving it.
            GameObject boundObject = new GameObject();
            boundObject.name = "Bound";
            boundObject.tag = "BattleCharacterBound";
            boundObject.layer = LayerMask.NameToLayer("BattleCharacterBound");
            Rigidbody boundRigidbody = boundObject.AddComponent<Rigidbody>();
            boundRigidbody.useGravity = false;
            boundRigidbody.isKinematic = true;
            BoxCollider boundCollider = boundObject.AddComponent<BoxCollider>();
            boundCollider.size = new Vector3(100, 25, 0.1f);
            boundCollider.center = Vector3.zero;
            boundCollider.isTrigger = true;

            // Unlike the SetParent calls with false above, this one keeps the new object's world
            // position.
            boundObject.transform.SetParent(character.transform);

            BattleCharacterBound boundGuard = boundObject.AddComponent<BattleCharacterBound>();
            boundGuard.Init(character.bc);

            CharacterFx fx = keyObject.GetComponent<CharacterFx>();

            BattleBulletDesignDefCollection desigNDefCollection = MonoSingleton<BattlePool>.GetInstance.GetDesignDefCollection(Info.Id);

            BattleCharacterSkillCollection skills = new BattleCharacterSkillCollection(character.bc);
            // A null skill list gives an empty collection; each def makes one instance bound to
            // this character and hero info.
            if (data.Skill.Skills != null)
            {
                data.Skill.Skills.ForEach((BattleCharacterSkillDef def) =>
                {
                    skills.Add(def.CreateInst(character.bc, heroInfo));
                });
            }

            character.Init(data, heroInfo, keyAnimation, fx, collider, boundGuard, desigNDefCollection, this, skills);

            // Copies the final model scale (Asset.Size on every axis) to the view.
            character.bc.cv.Scale = loaded.transform.localScale;

            // Marks this load as done for LoadFinished.
            LoadingRequests.Remove(Info);
        }));

        AddMemberToPhase(character.bc, phase);
    }

    /// <summary>
    /// Sets the layer on target and every descendant, depth first.
    /// </summary>
    public void ChangeChildLayer(Transform target, string name)
    {
        target.gameObject.layer = LayerMask.NameToLayer(name);
        foreach (Transform child in target)
        {
            this.ChangeChildLayer(child, name);
        }
    }

    /// <summary>
    /// Legacy slot: x is mirrored for the left side and there is no phase offset, e.g. index 3 on
    /// the left gives (-512, 79.2, 0).
    /// </summary>
    private Vector3 GetFormationPositionByIndex(int idx)
    {
        float offsetX = 640f;
        float offsetY = 720f;
        Vector3 pos = Vector3.zero;

        if (LeftSide) // near
        {
            pos = new Vector3(-offsetX * FormationKeys[idx].x, offsetY * FormationKeys[idx].y, 0);
        }
        else // far
        {
            pos = new Vector3(offsetX * FormationKeys[idx].x, offsetY * FormationKeys[idx].y, 0);
        }

        return pos;
    }

    // 0 : appear, 1 : disappear
    public Vector3 GetFormationPositionByIndex(int idx, int appear)
    {
        float offsetX = 540f;
        float offsetY = 720f;
        float maximumX = -offsetX * FormationKeys[idx].x;

        float maximumRight = offsetX * FormationKeys[idx].x;

        // With appear 1 the slot is on the next phase's screen, where the camera will scroll to.
        float bgMove = (currentPhase + appear) * cameraMoveLimit;
        Vector3 pos = Vector3.zero;

        if (LeftSide) // near
        {
            pos = new Vector3(-offsetX * FormationKeys[idx].x + bgMove, offsetY * FormationKeys[idx].y, 0);
        }
        else // far
        {
            pos = new Vector3(offsetX * FormationKeys[idx].x + bgMove, offsetY * FormationKeys[idx].y, 0);
        }

        return pos;

    }

    /// <summary>
    /// Off-screen entry point beyond x ±940 with 128 more per index, keeping the member's current y
    /// and z, e.g. index 2 on the left in phase 1 gives -940 - 256 + 1280 = 84.
    /// </summary>
    private Vector3 GetPhaseStartPositionByIndex(int idx)
    {
        if (!this.legacyMode)
        {
            float offsetLeft = -940f + (idx * -128);
            float offsetRight = 940 + (idx * 128);

            float bgMove = currentPhase * cameraMoveLimit;
            Vector3 formationPos = Formation[idx].transform.position;

            if (LeftSide)
            {
                return new Vector3(offsetLeft + bgMove, formationPos.y, formationPos.z);
            }
            else
            {
                return new Vector3(offsetRight + bgMove, formationPos.y, formationPos.z);
            }
        }
        else
        {
            Vector3 formationPos = Formation[idx].transform.position;

            if (LeftSide)
            {
                return new Vector3(-940f + (idx * -128), formationPos.y, formationPos.z);
            }
            else
            {
                return new Vector3(940 + (idx * 128), formationPos.y, formationPos.z);
            }
        }
    }

    /// <summary>
    /// Exit point on the opposite side with the index reversed, so the last slot ends closest: with
    /// 5 members on the left, index 0 goes to 1452 and index 4 to 940.
    /// </summary>
    private Vector3 GetPhaseEndPositionByIndex(int idx)
    {
        Vector3 formationPos = Formation[idx].transform.position;

        if (LeftSide)
        {
            return new Vector3(940f + ((Formation.Count - idx - 1) * 128), formationPos.y, formationPos.z);
        }
        else
        {
            return new Vector3(-940 + ((Formation.Count - idx - 1) * -128), formationPos.y, formationPos.z);
        }
    }

    public bool LoadFinished
    {
        get
        {
            return LoadingRequests.Count == 0;
        }
    }

    /// <summary>
    /// Members must be re-sorted each call: the left side puts the largest x first and the right
    /// side the smallest. The sort is unstable, so equal x values may swap.
    /// </summary>
    public void UpdateTeam(bool force)
    {
        if (Members != null)
        {
            Members.Sort((BattleCharacter l, BattleCharacter r) =>
            {
                if (LeftSide)
                    return r.transform.position.x.CompareTo(l.transform.position.x);
                else
                    return l.transform.position.x.CompareTo(r.transform.position.x);
            });
        }

        if (Members != null)
            Members.ForEach((BattleCharacter bc) =>
            {
                // Each character gets its own delta, which is 0 while a time stop is active and it
                // is not a requester.
                bc.UpdateCharacter(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaBCTime(bc), force);
            });
    }

    /// <summary>
    /// Notifies every current member's skills, dead ones included, since no state is checked;
    /// OnDefence and OnBuff below work the same way.
    /// </summary>
    public void OnAttack(BattleCharacter attacker, BattleDamageResult result)
    {
        for (int i = 0; i < this.Members.Count; i++)
        {
            BattleCharacter member = this.Members[i];
            member.Skills.OnAttack(attacker, result);
        }
    }

    public void OnDefence(BattleCharacter defender, BattleDamageResult result)
    {
        for (int i = 0; i < this.Members.Count; i++)
        {
            BattleCharacter member = this.Members[i];
            member.Skills.OnDefence(defender, result);
        }
    }

    public void OnBuff(BattleCharacter defender, BattleCharacterBuffInst buff)
    {
        for (int i = 0; i < this.Members.Count; i++)
        {
            BattleCharacter member = this.Members[i];
            member.Skills.OnBuff(defender, buff);
        }
    }

    public void OnUltimateSkill(BattleCharacter caster)
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.Skills.OnUltimate(caster);
        });
    }

    public void OnDead(BattleCharacter dead)
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.Skills.OnDead(dead);
        });
    }

    public void OnMemberHpChange(BattleCharacter defender)
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.Skills.OnHpChange(defender);
        });
    }

    /// <summary>
    /// Returns the first living member in the order of the last UpdateTeam sort, or 0 when none is
    /// alive.
    /// </summary>
    public int FrontMemberID
    {
        get
        {
            for (int i = 0; i < this.Members.Count; i++)
            {
                if (!this.Members[i].sm.IsStateOf(BattleCharacterSM.State.Dead) && !this.Members[i].sm.IsStateOf(BattleCharacterSM.State.Corpse))
                    return this.Members[i].Id;
            }
            return 0;
        }
    }

    /// <summary>
    /// Only Corpse counts here: a Dead member that is not yet a Corpse makes this false, and an
    /// empty Members gives true.
    /// </summary>
    public bool IsAllDead
    {
        get
        {
            for (int i = 0; i < this.Members.Count; i++)
            {
                if (!this.Members[i].sm.IsStateOf(BattleCharacterSM.State.Corpse))
                    return false;
            }

            return true;
        }
    }

    public bool InUsingUltimateSkill
    {
        get
        {
            if (Members == null)
                return false;

            for (int i = 0; i < this.Members.Count; i++)
            {
                if (this.Members[i].sm.IsStateOf(BattleCharacterSM.State.UltimateSkill))
                    return true;
            }

            return false;
        }
    }

    /// <summary>
    /// Outside legacy mode, members are placed and waited on only in phase 0; later phases go
    /// straight to endAction.
    /// </summary>
    public IEnumerator RearrangeForAppear(Action endAction)
    {
        for (int i = 0; i < this.Formation.Count; i++)
        {
            if (!this.legacyMode && this.currentPhase == 0)
                this.Formation[i].sm.SetFormationPosition(this.GetFormationPositionByIndex(i, 0));
            else if (this.legacyMode)
                this.Formation[i].sm.SetFormationPosition(this.GetFormationPositionByIndex(i));
        }


        // Equivalent to legacyMode or phase 0.
        if (this.legacyMode || (!this.legacyMode && this.currentPhase == 0))
        {
            this.OnBattleNextPhase();

            // Bits latch: once a member is seen outside NextPhase it stays counted even if it
            // re-enters that state. An empty Formation skips the wait.
            BitArray finMember = new BitArray(this.Formation.Count, false);
            int findMemberCount = finMember.OfType<bool>().Count(p => p);
            while (findMemberCount < Formation.Count)
            {
                for (int i = 0; i < this.Formation.Count; i++)
                {
                    if (!this.Formation[i].sm.IsStateOf(BattleCharacterSM.State.NextPhase))
                        finMember[i] = true;
                }
                // Checks once per frame.
                yield return null;

                findMemberCount = finMember.OfType<bool>().Count(p => p);
            }
        }
        if (endAction != null)
        {
            endAction();
        }
    }

    /// <summary>
    /// Sets every slot's target, starts the phase change, then waits until all members have left
    /// NextPhase and the camera has reached the next screen.
    /// </summary>
    public IEnumerator RearrangeForDisappear(Action endAction)
    {
        for (int i = 0; i < Formation.Count; ++i)
        {
            if (!this.legacyMode)
                this.Formation[i].sm.SetFormationPosition(this.GetFormationPositionByIndex(i, 1));
            else
                this.Formation[i].sm.SetFormationPosition(this.GetPhaseEndPositionByIndex(i));
        }

        this.OnBattleNextPhase();

        BitArray finMember = new BitArray(this.Formation.Count, false);
        int findMemberCount = finMember.OfType<bool>().Count(p => p);

        this.moveCount += 1;
        Camera camera = MonoSingletonBreakable<CameraContainer>.GetInstance.mainCamera;
        Vector3 camLimitPos = new Vector3(BattleTeam.cameraMoveLimit * this.moveCount, camera.transform.position.y, 0f);
        bool camMoveFinished = false;

        BattleTimeScaleManager btsm = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance;
        while (findMemberCount < Formation.Count || !camMoveFinished)
        {
            // A step of fixedDeltaTime times 640 per frame, e.g. 12.8 units at a fixedDeltaTime of
            // 0.02; game speed does not affect it.
            float speed = Time.fixedDeltaTime * BattleTeam.cameraMoveLimit * 0.5f;

            for (int i = 0; i < this.Formation.Count; i++)
            {
                // A disabled member counts as finished at once.
                if (!this.Formation[i].enabled || !this.Formation[i].sm.IsStateOf(BattleCharacterSM.State.NextPhase))
                    finMember[i] = true;
            }

            if (!this.legacyMode)
                MonoSingletonBreakable<CameraContainer>.GetInstance.MoveFoward(camLimitPos, speed);
            yield return null;

            findMemberCount = finMember.OfType<bool>().Count(p => p);
            // Reached once one more step would pass the target x; in legacy mode the camera counts
            // as done at once.
            camMoveFinished = this.legacyMode || (!this.legacyMode && camera.transform.localPosition.x + speed >= camLimitPos.x);
        }

        MonoSingletonBreakable<CameraContainer>.GetInstance.ToDefaultZoom();

        if (endAction != null)
        {
            endAction();
        }
    }

    /// <summary>
    /// Waits one second of battle time, which is scaled by GameSpeed, so about half a real second
    /// at 2x.
    /// </summary>
    public IEnumerator RearrangeForBattleEnd()
    {
        this.OnBattleEnd();
        BattleTimeScaleManager btsm = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance;
        yield return StartCoroutine(btsm.WaitForSeconds(1f));
    }

    public void OnBattleReady()
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.OnBattleReady();
        });
    }

    /// <summary>
    /// Runs each formation member's entry coroutine one after another in slot order, and forces a
    /// team update after each finishes.
    /// </summary>
    public IEnumerator OnBattleEnter()
    {
        for (int i = 0; i < Formation.Count; ++i)
        {
            BattleCharacter member = Formation[i];
            yield return StartCoroutine(member.OnBattleEnter());

            this.UpdateTeam(true);
        }
    }

    public void OnBattleStart()
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.OnBattleStart();
        });
    }

    public void OnBattleEnd()
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.OnBattleEnd();
        });
    }

    /// <summary>
    /// Forwards to every member's state machine; the Rearrange coroutines call this after setting
    /// formation targets.
    /// </summary>
    public void OnBattleNextPhase()
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.sm.OnBattleNextPhase();
        });
    }

    public void OnBattlePrepareEndPhase()
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.sm.OnBattlePrepareEndPhase();
        });
    }

    public void OnBattleEndPhase(bool roundRecovery = false)
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            bc.OnBattleEndPhase(roundRecovery);
        });
    }

    /// <summary>
    /// Only the current phase's Members are searched, by reference, so a character from another
    /// phase returns false.
    /// </summary>
    public bool IsTeamMate(BattleCharacter bc)
    {
        return this.Members.Find((BattleCharacter m) => { return m == bc; }) != null;
    }

    /// <summary>
    /// Returns -1 when the character is not in this phase's lineup.
    /// </summary>
    public int GetFormationIndex(BattleCharacter bc)
    {
        return this.Formation.FindIndex((BattleCharacter f) => { return f == bc; });
    }

    /// <summary>
    /// Disabled members are skipped and only Corpse excludes a member, so Dead members still count
    /// as alive.
    /// </summary>
    public int AliveMemberCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < this.Members.Count; ++i)
            {
                if (!this.Members[i].enabled)
                    continue;

                if (!this.Members[i].sm.IsStateOf(BattleCharacterSM.State.Corpse))
                    ++count;
            }
            return count;
        }
    }

    /// <summary>
    /// Disabled members end up counted as dead, e.g. 5 members with 1 disabled and 1 Corpse give 5
    /// - 3 = 2.
    /// </summary>
    public int GetDeadCount
    {
        get
        {
            int count = 0;
            for (int i = 0; i < this.Members.Count; ++i)
            {
                if (!this.Members[i].enabled)
                    continue;

                if (!this.Members[i].sm.IsStateOf(BattleCharacterSM.State.Corpse))
                    ++count;
            }
            return this.Members.Count - count;
        }
    }

    public void RenewBattleData(BattleData data)
    {
        this.Members.ForEach((BattleCharacter bc) =>
        {
            // Every member whose Id matches is updated, not just the first.
            if (bc.Id == data.Info.Id)
            {
                BattleCharacterInfo Info = data.Info;

                BattleBulletDesignDefCollection desigNDefCollection = MonoSingleton<BattlePool>.GetInstance.GetDesignDefCollection(Info.Id);

                BattleCharacterSkillCollection skills = new BattleCharacterSkillCollection(bc);
                if (data.Skill != null && data.Skill.Skills != null)
                {
                    data.Skill.Skills.ForEach((BattleCharacterSkillDef def) =>
                    {
                        skills.Add(def.CreateInst(bc, bc.heroInfo));
                    });
                }

                bc.DesignData = desigNDefCollection;
                bc.sm.States = Info.States;

                bc.cv.Scale = Vector3.one * Info.Asset.Size;
                BattleCharacterShadowController shadowController = bc.GetComponent<BattleCharacterShadowController>();
                // The controller gets the unmirrored offset, while the Shadow transform below gets
                // its x negated for the right side.
                shadowController.initPosition = Info.Asset.ShadowOffset;
                shadowController.initScale = new Vector3(Info.Asset.Size, Info.Asset.Size, Info.Asset.Size);

                Transform shadow = bc.cv.transform.Find("Shadow");
                if (shadow != null)
                {
                    shadow.localPosition = new Vector3((this.LeftSide) ? Info.Asset.ShadowOffset.x : -Info.Asset.ShadowOffset.x, Info.Asset.ShadowOffset.y, Info.Asset.ShadowOffset.z);
                    shadow.localScale = new Vector3(Info.Asset.Size, Info.Asset.Size, Info.Asset.Size);
                }

                Transform root = bc.cv.transform.FindChildRecursively("Root");

                // Only an existing collider is resized; none is created here, unlike in
                // AddCharacter.
                BoxCollider collider = root.GetComponent<BoxCollider>();
                if (collider != null)
                {
                    collider.size = new Vector3(Info.BoxSize.x, Info.BoxSize.y, 0.1f);
                    collider.center = new Vector3(Info.BoxOffset.x, Info.BoxOffset.y, 0f);
                }

                bc.RenewBattleData();
            }
        });
    }
}
