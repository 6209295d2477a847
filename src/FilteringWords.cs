/*
 * Fetches forbidden-word lists from the server and keeps them as pipe-separated strings. InitData
 * starts LoadData only while filter_kor is still empty, and a failed request calls InitData again,
 * so loading is retried until it succeeds. The success callback joins the KO, EN, JP and OP
 * arrays, builds chatFilter from all four, and builds nickNameFilter from all but JP.
 */
using UnityEngine;
using System.Collections;
using System.Text;
using LitJson;
using TELRIVIO;

public class FilteringWords : MonoSingletonWithCreate<FilteringWords>
{
    public string filter_kor { get; private set; }
    public string filter_eng { get; private set; }
    public string filter_jpn { get; private set; }
    public string filter_op { get; private set; }
    public string chatFilter { get; private set; }
    public string nickNameFilter { get; private set; }

	public void InitData()
    {
        // filter_kor serves as the loaded check; a KO list that comes back empty leaves it empty,
        // so a later call loads again.
        if (string.IsNullOrEmpty(filter_kor))
            StartCoroutine(LoadData());
    }

    private void Awake()
    {
        InitializeSingleton();
    }
    public IEnumerator LoadData()
    {
        NetworkManager net = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        JsonData requestData = new JsonData();


        yield return StartCoroutine(net.WaitForRequest("get_word_filtering_info", requestData, false, delegate (JsonData data)
        {
            
            data = data["filter_info"];

            // Each word is followed by a separator, e.g. a and b give a|b|. Setting Length to 0
            // reuses the builder for the next language.
            StringBuilder str = new StringBuilder();
            JsonData tempData = data["KO"];
            for (int i = 0; i < tempData.Count; ++i)
            {
                str.Append(tempData[i]);
                str.Append("|");
            }
            filter_kor = str.ToString();
            str.Length = 0;
            tempData = data["EN"];
            for (int i = 0; i < tempData.Count; ++i)
            {
                str.Append(tempData[i]);
                str.Append("|");
            }
            filter_eng = str.ToString();
            str.Length = 0;
            tempData = data["JP"];
            for (int i = 0; i < tempData.Count; ++i)
            {
                str.Append(tempData[i]);
                str.Append("|");
            }
            filter_jpn = str.ToString();
            str.Length = 0;
            tempData = data["OP"];
            for (int i = 0; i < tempData.Count; ++i)
            {
                str.Append(tempData[i]);
                str.Append("|");
            }

            filter_op = str.ToString();
            str.Length = 0;

            // Parts are joined in order, and only the OP part has its trailing separators trimmed.
            // For example, a| plus b| plus nothing plus c| gives a|b|c.
            chatFilter = string.Concat(filter_kor, filter_eng, filter_jpn, filter_op.TrimEnd(new char[] { '|' }));
            nickNameFilter = string.Concat(filter_kor, filter_eng, filter_op.TrimEnd(new char[] { '|' })); // 한국, 영어, 오픈성향별 닉네임 필터

        },
        delegate (string failMsg)
        {
            // A failed request restarts the whole load through InitData.
            InitData();
        }));
    }
}
