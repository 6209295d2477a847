using UnityEngine;


public class RotateByVelocity : MonoBehaviour
{
    Vector3 prev;

    Transform tr;

    Quaternion initRot;

    // 날아가는중인가
    bool flying = false;

    void Awake()
    {
        tr = transform;
        initRot = tr.localRotation;
    }

    void Start()
    {

    }

    void FireBullet()
    {
        flying = true;

        // 현재위치 기억시키기 (이전위치)
        prev = tr.position;
    }

    void Update()
    {
        // Nothing runs until FireBullet sets prev, so the first frame has a real previous
        // position.
        if(!flying) {
            return;
        }
        // 방향 구하기

        Vector3 dir = (tr.position - prev).normalized;

        // 이미지가 좌->우 볼때는 로컬 스케일 양수
        // 이미지가 우->좌 볼때는 로컬 스케일 음수

        if (dir.x < 0)
        {
            // The sign of scale x flips the sprite to face its travel. When dir.x is 0 the current
            // facing is kept.
            if (tr.localScale.x > 0)
                tr.localScale = new Vector3(-tr.localScale.x, tr.localScale.y, tr.localScale.z);
        }

        if (dir.x > 0)
        {
            if (tr.localScale.x < 0)
                tr.localScale = new Vector3(-tr.localScale.x, tr.localScale.y, tr.localScale.z);
        }


        // 방향과 up 벡터 사이의 각도를 구한다.

        Quaternion rot = Quaternion.FromToRotation(Vector3.up, dir);

        // This sets the world rotation so local up points along the flight path, replacing any
        // other rotation each frame.
        tr.rotation = rot;

        // 이전위치 바꿔주기
        prev = tr.position;
    }

    void OnDisable()
    {
        // 비활성화 될때 초기 회전값으로 
        tr.localRotation = initRot;
        // A re-enabled object starts from its Awake rotation and stays still until FireBullet is
        // called again.
        flying = false;
    }
}
