/*
 * While enabled, shows locale tip texts in a label: tip 0 first, then a random tip every 4 seconds
 * until the object is disabled.
 */
using UnityEngine;
using System.Collections;

public class DownloadTip : MonoBehaviour
{
    #region Constants
    private const int TipCount = 19;
    #endregion
    
    #region Variables
    [SerializeField]
    private UILabel Tip;
    #endregion
    
    #region implements
    private void OnEnable()
    {
        // It is started by name because OnDisable can stop it only by the same name.
        StartCoroutine("RotateDownloadTip");
    }
    private void OnDisable()
    {
        StopCoroutine("RotateDownloadTip");
    }
    /// <summary>
    /// 다운로드시 보여지는 Tip Text 관리
    /// </summary>
    IEnumerator RotateDownloadTip()
    {
        yield return null;
        yield return null;

        Tip.text = TELRIVIO.Locale.GetInstance.GetValue("Common_Download_Tip0");
        yield return new WaitForSeconds(4.0f);
        while (true)
        {
            // The int overload of Random.Range excludes its upper bound, so with TipCount 19 idx
            // is 1 to 18; tip 0 appears only at the start.
            int idx = UnityEngine.Random.Range(1, TipCount);
            Tip.text = TELRIVIO.Locale.GetInstance.GetValue(string.Format("Common_Download_Tip{0}", idx));

            yield return new WaitForSeconds(4.0f);
        }
    }
    #endregion

}
