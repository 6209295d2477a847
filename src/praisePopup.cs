/*
 * Shows today's received and remaining praise counts, lists who gave praise, and claims the praise
 * reward. Init adds one label row per giver name and keys it in ListMemoryPool, so repeated Init
 * calls do not duplicate rows. A successful claim empties the grid and the pool and adds the
 * server-given stamina to the player.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class praisePopup : MonoBehaviour 
{
    public UILabel m_TodayRecivePraise;
    public UILabel m_TodayRemindPraise;
    public UIGrid m_ScrollGrid;
    public GameObject m_ListItem;

    /// <summary>
    /// Maps each giver name to its row, acting as the set of names already shown; the claim handler
    /// clears rows by this pool's count, so pool and grid must stay in step.
    /// </summary>
    private Dictionary<string, GameObject> ListMemoryPool = new Dictionary<string, GameObject>();


    /// <summary>
    /// Both counts are read as ints; if praised_list is null, only the count labels are updated.
    /// </summary>
    public void Init( JsonData data )
    {
        string RecivePraise = string.Format("{0}: {1}", "오늘 받은 찬양", (int)data["praised_count"]);
        m_TodayRecivePraise.text = RecivePraise;

        string RemindPraise = string.Format("{0}: {1}", "오늘 남은 찬양", (int)data["praise_count_remain"]);
        m_TodayRemindPraise.text = RemindPraise;

        JsonData praisedist = data["praised_list"];

        if(praisedist == null)
        {
            return ;
        }

        for( int i = 0 ; i < praisedist.Count ; ++i )
        {
            string aname = praisedist[i]["aname"].ToString();

            // A repeated name is skipped, so a list of A, B, A produces two rows.
            if(ListMemoryPool.ContainsKey(aname) == true)
            {
                continue;
            }

            GameObject obj = Instantiate( m_ListItem , Vector3.zero, Quaternion.identity ) as GameObject;
            obj.SetActive(true);
            UILabel label = obj.GetComponent<UILabel>();
            label.text = string.Format("{0}{1}",aname,"에게 찬양 받았습니다.");
            m_ScrollGrid.AddChild(obj.transform);
            // The scale is reset after AddChild reparents the row under the grid.
            obj.transform.localScale = Vector3.one;
            ListMemoryPool.Add(aname, obj);
            m_ScrollGrid.repositionNow = true;
        }
    }

    public void RecivePraise()
    {
        NetworkManager Network = MonoSingletonWithCreate<NetworkManager>.GetInstance;

        JsonData jdata = new JsonData();
        Network.RequestProtocol2("receive_praised_reward", jdata, RecivePraiseOK, FailedRecivePraise , true , true);
    }

    void RecivePraiseOK( JsonData data )
    {
        // Runs once per pooled row and works on the grid's first child on each pass.
        for( int i = 0 ; i < ListMemoryPool.Count ; ++i )
        {
            m_ScrollGrid.RemoveChild(m_ScrollGrid.GetChild(0));
            DestroyImmediate(m_ScrollGrid.GetChild(0).gameObject);
        }

        ListMemoryPool.Clear();

        // The reward is applied by adding received_stamina_amount to the player's current stamina.
        MonoSingletonWithCreate<PlayerContext>.GetInstance.Stamina += (int)data["received_stamina_amount"];
    }

    void FailedRecivePraise( string msg )
    {

    }

    public void ClosePopup()
    {
        gameObject.SetActive(false);        
    }
}
