/*
 * Each time it is enabled, asks AssetDownloaderController which assets changed and downloads the
 * added files one at a time. A ProgressBarUI on the same object shows the label and count. When it
 * finishes it clears the BestHTTP cache, refreshes the locale file and loads the StartGame scene.
 * Each asynchronous step becomes a coroutine wait on a flag that its callback clears. A check that
 * returns only errors restarts the whole routine instead of loading.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;
using BestHTTP.Caching;

public class DownloadAssets : MonoBehaviour
{
    #region implements
    private UIProgressBar ProgressBar;
    private void OnEnable()
    {
        StartCoroutine(Download());
    }
    #endregion

    #region Taskload asset
    /// <summary>
    /// 다운로드 완료 후 지정된 레벨로 이동한다.
    /// </summary>
    static public void LoadLevel()
    {
        // BestHTTP 파일 캐시를 비운다.
        BestHTTP.Caching.HTTPCacheService.BeginClear();

        TELRIVIO.Locale.GetInstance.UpdateLocalFile();

        Singleton<SceneChangeWatcher>.GetInstance.LoadLevelAsync("StartGame");

    }

    /// <summary>
    /// 변경된 파일을 다운로드. 다 받으면 로딩씬으로 넘어감.
    /// </summary>
    /// <returns></returns>
    IEnumerator Download()
    {
        yield return null;
        yield return null;

        ProgressBarUI bar = GetComponent<ProgressBarUI>();

        // The bar becomes the downloader's UI object, and its progress bar stays hidden.
        if (bar)
        {
            AssetDownloaderController.GetInstance.uiObject = bar;
            ProgressBar = bar.ProgressBar;
            ProgressBar.gameObject.SetActive(false);

            bar.SetLabelText(TELRIVIO.Locale.GetInstance.GetValue("Common_Patch_Check_Download"));
        }

        // 에셋 확인
        LinkedList<string> mAdded = null;
        LinkedList<string> mErrors = null;
        bool checking = true;

        // Stores both result lists and clears checking so the wait loop below can end.
        AssetDownloaderController.OnFinishDelegate onCheckFinish = (list, errors) =>
        {
            mAdded = list;
            mErrors = errors;
            checking = false;
        };

        AssetDownloaderController.Check(onCheckFinish, false);

        while (checking)
            yield return null;

        // error가 하나도 없이 추가되는 리스트가 없을 경우
        if ((mAdded.Count == 0) && (mErrors.Count == 0))
        {

        }
        // 추가된 리스트가 있을 경우
        else if (mAdded.Count > 0)
        {
            AssetDownloaderController.GetInstance.uiObject.SetLabelText(TELRIVIO.Locale.GetInstance.GetValue("Common_Patch_Downloading"));

            LinkedList<string> mDownloaded = new LinkedList<string>();
            bool downloading = true;
            int downloadCount = 0;
            AssetDownloaderController.OnProgressDelegate onProgress = (progress) =>
            {
            };

            // Runs once per requested file. On success it records the first downloaded name and
            // shows the count, e.g. 2 of 5. On error it only logs. Either way it clears
            // downloading so the next file can start; failed files are not retried here.
            AssetDownloaderController.OnFinishDelegate onDownloadFinish = (downloaded, err) =>
            {
                GC.Collect();
                GC.WaitForPendingFinalizers();

                if (err.Count == 0)
                {
                    // 다운로드 성공
                    mDownloaded.AddLast(downloaded.First.Value);
                    ++downloadCount;
                    bar.SetDownloadBarText(downloadCount, mAdded.Count);
                }
                else
                {
                    Debug.Log("Error while downloading: [" + string.Join(" $$ ", err.ToArray()) + "]");
                }

                downloading = false;
            };

            // Files go strictly one after another; the next request starts only after the previous
            // callback.
            foreach (string file in mAdded)
            {
                downloading = true;
                AssetDownloaderController.Download(file, onDownloadFinish, onProgress);

                while (downloading)
                    yield return null;
            }
        }
        // 추가된 리스트 없이 에러만 있을 경우 다시 확인
        else
        {
            AssetDownloaderController.GetInstance.uiObject.SetLabelText(TELRIVIO.Locale.GetInstance.GetValue("Common_Patch_Downloading"));
            // A fresh coroutine repeats the check and this one ends before LoadLevel, so this
            // repeats as long as checks return only errors.
            StartCoroutine(Download());
            yield break;
        }
        // Reached when there was nothing to add and no error, or after every added file was tried.
        LoadLevel();
    }
    #endregion

}
