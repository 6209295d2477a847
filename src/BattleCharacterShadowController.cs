/*
 * Keeps a character's shadow sized and placed under it. Each frame the shadow's offset mirrors
 * with the visual's facing, and its scale shrinks linearly as the visual rises away from this
 * object, vanishing at MaxHeight. initScale starts from the asset size and is replaced whenever
 * the visual component raises a scale event. Init must run before Update, which reads the objects
 * Init stores.
 */
using UnityEngine;

public class BattleCharacterShadowController : MonoBehaviour, CharacterFxControlListener
{
    GameObject VisualObj;
    GameObject ShadowObj;
    MeshRenderer MR;

    float MaxHeight;
    public Vector3 initScale;
    public Vector3 initPosition;
    BattleCharacter Character;

    public void Init(BattleCharacter character,
                     BattleCharacterInfo info,
                     GameObject visualObj,
                     GameObject shadowObj)
    {
        MaxHeight = info.Asset.ShadowDisappear;
        VisualObj = visualObj;
        ShadowObj = shadowObj;
        MR = ShadowObj.GetComponent<MeshRenderer>();
        initScale = new Vector3(info.Asset.Size, info.Asset.Size, info.Asset.Size);
        initPosition = info.Asset.ShadowOffset;
        Character = character;
        Character.cv.OnChangeFxScaleEvent += OnChangeScale;
        Character.cv.OnChangeFxSpeedEvent += OnChangeSpeed;
    }

    void OnEnable()
    {
        // Character is null until Init, so enabling before Init subscribes nothing.
        if (Character != null)
        {
            Character.cv.OnChangeFxScaleEvent += OnChangeScale;
            Character.cv.OnChangeFxColorEvent += OnChangeColor;
        }
    }

    void OnDisable()
    {
        if (Character != null)
        {
            Character.cv.OnChangeFxScaleEvent -= OnChangeScale;
            Character.cv.OnChangeFxColorEvent -= OnChangeColor;
        }
    }

    // Update is called once per frame
    void Update()
    {
        // The quaternion's y is 0 for the unrotated visual and nonzero after a 180-degree Y flip,
        // so the x offset is negated when the visual faces -x.
        if (VisualObj.transform.localRotation.y == 0)
        {
            ShadowObj.transform.localPosition = initPosition;
        }
        else
        {
            ShadowObj.transform.localPosition = new Vector3(-initPosition.x, initPosition.y, initPosition.z);
        }

        // 그림자 크기 조절
        float distance = (VisualObj.transform.position - transform.position).magnitude;
        // E.g. MaxHeight 4 and height 1 give ratio 0.25 and 75% scale; at or above MaxHeight the
        // scale stays at zero.
        float ratio = Mathf.Min(distance / MaxHeight, 1.0f);
        ShadowObj.transform.localScale = (1.0f - ratio) * initScale;
    }

    public void OnChangeScale(Vector3 scale)
    {
        // Later frames scale from this value instead of the asset size.
        initScale = scale;
    }

    public void OnChangeSpeed(float speed)
    {
        //nothing to do
    }

    public void OnChangeColor(Color color)
    {
        //nothing to do
    }
}
