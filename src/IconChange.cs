/*
 * Runs a five-slot carousel for choosing the player's main hero from the acquired heroes, arranged
 * as a ring. Formation and Scales give each slot's position and scale. Cards is kept sorted by x
 * so that a card's index equals its slot. position is the hero index shown in the leftmost slot,
 * which makes slot 2 the centre. A move slides every card one slot, moves the card that falls off
 * one end to the other end, shifts position and refreshes the cards. SelectIcon sends the centre
 * hero to the server, whose reply updates the player state and closes the view.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using DarkTonic.MasterAudio;
using TapjoyUnity;

public class IconChange : MonoBehaviour
{
    [SerializeField]
    List<IconCard> Cards;
    /// <summary>
    /// Set while a slide runs, so further MoveLeft or MoveRight calls are ignored until it ends.
    /// </summary>
    bool moving = false;
    List<Vector3> Formation = new List<Vector3> {
        new Vector3(-700f,-62f,0f),new Vector3(-400f,-12f,0f)
        ,new Vector3(0f,40f,0f),new Vector3(400f,-12f,0f),new Vector3(700f,-62f,0f)
    };
    List<Vector3> Scales = new List<Vector3> {
        new Vector3(.6f,.6f,.6f),new Vector3(.8f,.8f,.8f),new Vector3(1f,1f,1f),new Vector3(.8f,.8f,.8f),new Vector3(.6f,.6f,.6f)
    };

    int position;

    void Awake()
    {
        var view = GetComponent<UIView>();
        // These handlers are assigned with =, so they replace anything already set on the view.
        // The page view is also logged once right away.
        view.onOpenUI = SendGA;
        view.onReViewUI = SendGA;

        SendGA();
    }

    void SendGA()
    {
        GoogleAnalyticsLog.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.account_changeicon);
    }

    void OnEnable()
    {
        moving = false;

        // Snaps the first five cards to their slots, so Cards needs at least as many entries as
        // Formation.
        for(int i=0; i<Formation.Count; i++)
        {
            Cards[i].transform.localPosition = Formation[i];
            Cards[i].transform.localScale = Scales[i];
        }

        Cards = Cards.OrderBy(c => c.transform.localPosition.x).ToList();

        // Two is subtracted so that the current hero lands in the centre slot. With hero index 0
        // among 5 heroes, -2 wraps to 3, and slot 2 then shows (3+2)%5 = 0.
        position = TELRIVIO.HeroManager.GetInstance.GetHeroIndex(PlayerContext.GetInstance.PresedentCharacter) - 2;
        if(position < 0)
            position = TELRIVIO.HeroManager.GetInstance.acquiredHeroCount + position;
        position = position % TELRIVIO.HeroManager.GetInstance.acquiredHeroCount;

        SetCardInfo();
    }

    public void MoveLeft()
    {
        if(!moving)
            StartCoroutine(MoveLeftCoroutine());
    }

    IEnumerator MoveLeftCoroutine()
    {
        moving = true;

        // All moves but the last run in parallel. Waiting on the last one (slot 4 to slot 3) lets
        // the coroutine continue once a move's duration has passed.
        for(int i=0; i<Cards.Count; i++)
        {
            if(i != Cards.Count-1)
                StartCoroutine(Move(Cards[i],i,i-1));
            else
                yield return StartCoroutine(Move(Cards[i],i,i-1));
        }

        // The leftmost card had no slot to move into, so it is placed in the rightmost slot before
        // re-sorting.
        var card = Cards[0];
        card.transform.localPosition = Formation[4];
        card.transform.localScale = Scales[4];

        Cards = Cards.OrderBy(c => c.transform.localPosition.x).ToList();

        // Shifts the window right by one hero and wraps to 0 after the last hero.
        position += 1;
        if(position > TELRIVIO.HeroManager.GetInstance.acquiredHeroCount-1)
            position = 0;

        SetCardInfo();

        moving = false;
    }

    public void MoveRight()
    {
        if(!moving)
            StartCoroutine(MoveRightCoroutine());
    }

    IEnumerator MoveRightCoroutine()
    {
        moving = true;

        for(int i=0; i<Cards.Count; i++)
        {
            if(i != Cards.Count-1)
                StartCoroutine(Move(Cards[i],i,i+1));
            else
                yield return StartCoroutine(Move(Cards[i],i,i+1));
        }

        // This mirrors a left move: the rightmost card jumps to slot 0, and position steps back,
        // wrapping to the last hero.
        var card = Cards[Cards.Count-1];
        card.transform.localPosition = Formation[0];
        card.transform.localScale = Scales[0];

        Cards = Cards.OrderBy(c => c.transform.localPosition.x).ToList();

        position -= 1;
        if(position < 0)
            position = TELRIVIO.HeroManager.GetInstance.acquiredHeroCount-1;

        SetCardInfo();

        moving = false;
    }

    IEnumerator Move(IconCard card, int pre, int post)
    {
        // A card leaving the row does not animate. It waits the length of the move curve instead,
        // so a caller waiting on it sees the same duration as a real move.
        if(post < 0 || post > Formation.Count-1)
        {
            yield return new WaitForSeconds(card.moveAni.curve.keys[card.moveAni.curve.keys.Length-1].time);
            yield break;
        }

        card.moveAni.StopAnimation();
        card.scaleAni.StopAnimation();

        // The endpoints come from the slot tables. The wait is on the scale animation, so its
        // length sets how long the move is awaited.
        card.moveAni.minPos = Formation[pre];
        card.moveAni.maxPos = Formation[post];
        card.scaleAni.minScale = Scales[pre];
        card.scaleAni.maxScale = Scales[post];

        card.moveAni.StartAnimation();

        yield return StartCoroutine(card.scaleAni.Animation());
    }

    void SetCardInfo()
    {
        for(int i=0; i<Cards.Count; i++)
        {
            // Modulo wraps the ring. With 5 heroes and position 3, slots 0 to 4 show heroes 3, 4,
            // 0, 1 and 2.
            Cards[i].SetCard(TELRIVIO.HeroManager.GetInstance.acquiredHeroes[(position + i)%TELRIVIO.HeroManager.GetInstance.acquiredHeroCount]);
        }
    }

    public void SelectIcon()
    {
        // Slot 2 is the centre, so the chosen hero is at position + 2, wrapped.
        var hero = TELRIVIO.HeroManager.GetInstance.acquiredHeroes[(position+2) % TELRIVIO.HeroManager.GetInstance.acquiredHeroCount];

        RequestChangeCharacter(hero.heroId);
    }

    void RequestChangeCharacter( int heroId)
    {
        var nm = NetworkManager.GetInstance;
        var request = new JsonData();
        request["cbase"] = heroId;
        nm.RequestProtocol2("change_user_character", request, ResponseChangeCharacter, OnFail,true,true);
    }

    void ResponseChangeCharacter(JsonData data)
    {
        // The server's cbase becomes the new main hero. The top bar and the account popup are then
        // refreshed before this view closes.
        PlayerContext.GetInstance.PresedentCharacter = (int)data.GetField("cbase");
        UIFlow.GetInstance.topUI.OnPresedentHeroChange();
        PopupContainer.GetPopupUI(UIView.OverlayViewName.account_info).GetComponent<AccountInfoUI>().OnPresedentHeroChange();
        GetComponent<UIView>().CloseUI();
    }

    void OnFail(string msg)
    {
        Debug.LogError(msg);
    }
}
