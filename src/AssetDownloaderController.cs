/*
 * Patches downloaded content in three stages. Check compares each category's version list on the
 * host with the files in persistentDataPath, then shows a popup with the total download size.
 * Download(list) fetches files and saves each with a .compressed suffix, reporting those relative
 * paths. Decompress takes such paths, resolves them under persistentDataPath and unpacks each
 * beside its archive. Check hashes files on pool threads and waits by polling shared counters from
 * a coroutine; decompression jobs are serialized by a lock, and a static counter drives the
 * progress bar.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Threading;
using System.Security.Cryptography;
using System.IO;
using System.Linq;
using TELRIVIO;
using BestHTTP;
using System.Text.RegularExpressions;
using SevenZip;
using UnityEngine;
using Application = UnityEngine.Application;

public class AssetDownloaderController : MonoSingleton<AssetDownloaderController> {

	/// <summary>
	/// list carries the successes, meaning files still to fetch or paths already saved, and errors
	/// carries the failures.
	/// </summary>
	public delegate void OnFinishDelegate(LinkedList<string> list, LinkedList<string> errors);
	public delegate void OnProgressDelegate(LinkedList<string> list);

    /// <summary>
    /// Set by Check and invoked either straight away when nothing needs fetching or later from
    /// OnClickOK.
    /// </summary>
    public static OnFinishDelegate OnFinish = null;

    public ProgressBarUI uiObject;

    /// <summary>
    /// Written by DecompressCoroutine and read back while pool jobs run; m_currentCount is only
    /// raised through Interlocked.
    /// </summary>
    static long m_totalCount = 0;
    static long m_currentCount = 0;

    /// <summary>
    /// Each name is both a folder on the host and a subfolder of persistentDataPath; Check waits
    /// for two responses per name.
    /// </summary>
    static readonly string[] _categories = new string[]{"Data", "BG", "Characters", "UI", "Sounds", "Icons", "Battle"};

    /// <summary>
    /// Replaces any earlier OnFinish and runs _Check as a coroutine on the singleton instance.
    /// </summary>
    public static void Check(OnFinishDelegate onFinish, bool retrying = false)
    {
        OnFinish = onFinish;
        MonoSingleton<AssetDownloaderController>.GetInstance.StartCoroutine(MonoSingleton<AssetDownloaderController>.GetInstance._Check());
    }

    /// <summary>
    /// Reached through the popup button's EventDelegate with the lists _Check bound to it. Clearing
    /// onClick first means a later Check adds its handler to an empty list, so handlers do not
    /// stack up.
    /// </summary>
    void OnClickOK(LinkedList<string> added, LinkedList<string> errors)
    {       
        GameObject button = GameObject.Find("UI Root/DownloadingProcUI/Popup/Btn/Sprite");
        button.GetComponent<UIButton>().onClick.Clear();

        GameObject popupUI = GameObject.Find("UI Root/DownloadingProcUI/Popup");
        popupUI.SetActive(false);

        if (OnFinish != null)
            OnFinish(added, errors);

        MonoSingleton<AssetDownloaderController>.GetInstance.uiObject.StartCinema();
    }

    /// <summary>
    /// Sends two requests per category, then yields each frame until every response handler has
    /// counted itself and every queued hash job has finished. Only then does it decide whether to
    /// prompt.
    /// </summary>
    IEnumerator _Check()
    {
        string hostAddress = Singleton<Boracay>.GetInstance.HostAddress;

        LinkedList<string> added = new LinkedList<string>();
        LinkedList<string> errors = new LinkedList<string>();

        // processed and processed_stat count finished version and size responses. queued counts
        // hash jobs handed to the pool, and completed counts jobs that have finished.
        int processed = 0, processed_stat = 0, queued = 0, completed = 0, completed_stat = 0;
        object _lock = new object();

        // Category, then file name, then size in bytes from version_compressed; read afterwards to
        // total the download.
        var fileSizes = new Dictionary<string, Dictionary<string, int>>();

        foreach (string cat in _categories) 
        {
            fileSizes.Add(cat, new Dictionary<string, int>());
        }

        foreach (string cat in _categories)
        { 
            // try download version file
            string path = string.Format("{0}/{1}/version.telrivio", hostAddress, cat);
            HTTPRequest _req = new HTTPRequest(new Uri(path), (re, res) => {
                // host error
                if(res == null || res.Data.Length <= 0 || !res.IsSuccess) {
                    Debug.Log("Failed to download : " + re.Uri);
                    errors.AddLast(string.Format("Failed to download: {0}", re.Uri));
                    processed++;
                    return;
                }

                // get version info, if sucess, we assume this host is available for patching.
                string newInfo = res.DataAsText;

                // delete all compressed file every time check patch

                string[] files = Directory.GetFiles(Application.persistentDataPath, "*.compressed", SearchOption.AllDirectories);

                // Every leftover .compressed file anywhere under persistentDataPath is removed
                // each time a version list arrives.
                foreach (var f in files)
                    File.Delete(f);

                // The category is taken back out of the request URI, e.g.
                // "{host}/UI/version.telrivio" gives "UI".
                Regex regex = new Regex(string.Format("^{0}/(.*)/version.telrivio", hostAddress));
                Match match = regex.Match(re.Uri.AbsoluteUri);
                string category = match.Result("$1");
                // Local .telrivio files whose lowercased names no longer appear in the new list
                // are deleted.
                var removedList = GetRemovedFileList(category, newInfo);
                foreach (var r in removedList)
                {
                    string rpath = string.Format("{0}/{1}/{2}", Application.persistentDataPath, category, r);
                    File.Delete(rpath);
                }

                using(StringReader reader = new StringReader(newInfo)) {
                    string line = reader.ReadLine();
                    while(line != null && line.Length > 0) {
                        // queued is raised before the job is handed over, so the wait loop cannot
                        // see queued equal to completed while that job is still pending.
                        queued++;
                        ThreadPool.QueueUserWorkItem(stateInfo=> {
                            // The state array holds the split line, persistentDataPath and the
                            // category, read back here by position.
                            string[] items = (stateInfo as object[])[0] as string[];
                            string file = items[0];
                            string basedir = (stateInfo as object[])[1] as string;
                            string check_category = (stateInfo as object[])[2] as string;
                            // The third field of a version line is the expected MD5 in hex.
                            string localMd5 = items[2];
                            string checkFile = string.Format("{0}/{1}/{2}", basedir, check_category, file);
                            // Entries that resolve outside the category folder, e.g. "../x", are
                            // counted as done but never added.
                            if(!IsPathUnderDirectory(string.Format("{0}/{1}", basedir, check_category), checkFile)) {
                                Debug.LogFormat("skip invalid entry {0}/{1}", check_category, file);
                                Interlocked.Increment(ref completed);
                                return;
                            }
                            string localMd5Compressed = GetMd5SumFromFile(checkFile);
                            // A missing or unreadable file yields null and is always added. The
                            // comparison is ordinal, so the listed hash must be lowercase hex to
                            // match.
                            if(localMd5Compressed == null || localMd5Compressed != localMd5) {
                                // All jobs append to the same added list, so appends are locked.
                                lock (_lock) {
                                    added.AddLast(string.Format("{0}/{1}", check_category, file));
                                    Debug.LogFormat("add to download list {0}/{1}", check_category, file);
                                }
                            }
                            // Counted on both the skip and the normal path, so queued and
                            // completed meet.
                            Interlocked.Increment(ref completed);
                        }, new object[]{ line.Split('|'), Application.persistentDataPath, category } );
                        line = reader.ReadLine();
                    }
                }

                processed++;

            });
            _req.Send();

            // try download version file
            string path_stat = string.Format("{0}/{1}/version_compressed.telrivio", hostAddress, cat);
            // The compressed list supplies download sizes rather than hashes.
            HTTPRequest _req_stat = new HTTPRequest(new Uri(path_stat), (req, res) => {
                // host error
                if(res == null || res.Data.Length <= 0 || !res.IsSuccess) {
                    Debug.Log("Failed to download : " + req.Uri);
                    errors.AddLast(string.Format("Failed to download: {0}", req.Uri));
                    processed_stat++;
                    return;
                }

                Regex regex = new Regex(string.Format("^{0}/(.*)/version_compressed.telrivio", hostAddress));
                Match match = regex.Match(req.Uri.AbsoluteUri);
                string category = match.Result("$1");
   
                Dictionary<string, int> dic;
                fileSizes.TryGetValue(category, out dic);

                // A malformed line, e.g. a non-numeric size, ends reading for this category in the
                // catch; sizes read before it are kept.
                try
                {
                    using (StringReader reader = new StringReader(res.DataAsText))
                    {
                        string line = reader.ReadLine();
                        while (line != null && line.Length > 0)
                        {
                            string[] items = line.Split('|');
                            var fileName = items[0];
                            // Lines take the form "name|size|hash", e.g. "a.telrivio|2048|..."
                            // records 2048 bytes for a.telrivio.
                            int size = int.Parse(items[1]);
                            string hash = items[2];

                            // For a name listed twice, the first size is kept and the repeat is
                            // only logged.
                            if (!dic.ContainsKey(fileName))
                            {
                                dic.Add(fileName, size);
                            }
                            else
                            {
                                Debug.LogFormat("{0} is already exists in ditionary {1}", fileName, category);
                            }

                            line = reader.ReadLine();
                        }
                    }
                }
                catch
                {
                    Debug.LogErrorFormat("Error read category {0}", category);
                }

                processed_stat++;
            });
            _req_stat.Send();
        }        
        // Both responses from every category must arrive first, because hash jobs are queued only
        // from version responses.
        while(processed < _categories.Length || processed_stat < _categories.Length)
            yield return null;
        while(queued > completed)
            yield return null;

        GameObject ui = GameObject.Find("UI Root/DownloadingProcUI/Popup");

        // When nothing is stale, the popup is hidden and OnFinish receives the empty list and any
        // host errors at once.
        if (added.Count <= 0)
        {
            ui.SetActive(false);
            OnFinish(added, errors);
        }
        else
        {
            float totalDownloadBytes = 0;
            foreach (var file in added)
            {
                // Splits at the first slash, e.g. "UI/a/b.telrivio" gives category "UI" and
                // filePath "a/b.telrivio".
                string category = file.Substring(0, file.IndexOf('/'));
                string filePath = file.Substring(file.IndexOf('/')+1, file.Length - (category.Length + 1));

                Dictionary<string, int> dic;
                int size;
                // Files with no size entry add nothing to the total.
                if (fileSizes.TryGetValue(category, out dic))
                {
                    if (dic.TryGetValue(filePath, out size))
                    {
                        totalDownloadBytes += size;
                    }
                }
            }
            Debug.LogFormat("Total download bytes {0:N}", totalDownloadBytes);

            string amount = string.Empty;
            // Above 1 MiB the total is shown in mb, e.g. 3,145,728 bytes gives "3.00mb". Exactly
            // 1,048,576 bytes is not above, so it shows "1024.00kb".
            if (totalDownloadBytes > 1024 * 1024)
            {
                float mega = totalDownloadBytes / (1024 * 1024);
                amount = string.Format("{0:F2}mb", mega);
            }
            else
            {
                float kilo = totalDownloadBytes / 1024;
                amount = string.Format("{0:F2}kb", kilo);
            }

            UILabel label = ui.transform.Find("Label").GetComponent<UILabel>();
            // The localized text is a format string whose {0} receives the amount.
            label.text = string.Format(Singleton<Locale>.GetInstance.GetValue("Common_Download_Amount"), amount);

            ui.SetActive(true);

            GameObject button = GameObject.Find("UI Root/DownloadingProcUI/Popup/Btn/Sprite");

            // button on Click callback  = [this.OnClickOK(added, errors)] 
            EventDelegate del = new EventDelegate(this, "OnClickOK");
            // Parameters are filled by index, so OnClickOK receives added first and errors second.
            EventDelegate.Parameter ap1 = new EventDelegate.Parameter();
            ap1.value = added;
            del.parameters[0] = ap1;
            EventDelegate.Parameter ap2 = new EventDelegate.Parameter();
            ap2.value = errors;
            del.parameters[1] = ap2;
            button.GetComponent<UIButton>().onClick.Add(del);
        }

    }
    
    /// <summary>
    /// Sends one request per entry at once. Each handler saves the body under the same relative
    /// path plus .compressed. The handler that brings successes plus failures up to list.Count
    /// calls onFinish. With an empty list no request is sent and onFinish is not called.
    /// </summary>
    public static void Download(LinkedList<string> list, OnFinishDelegate onFinish, OnProgressDelegate onProgress)
    {
        LinkedList<string> downloaded = new LinkedList<string>();
        LinkedList<string> errors = new LinkedList<string>();
        string hostAddress = Singleton<Boracay>.GetInstance.HostAddress;
        foreach(var file in list) {
            string path = string.Format("{0}/{1}", hostAddress, file);

            HTTPRequest req = new HTTPRequest(new Uri(path), (re, res) => {
                    // check error
                    if(res == null || res.Data.Length <= 0 || !res.IsSuccess) {
                        // A failed request records the entry as given, without the .compressed
                        // suffix.
                        errors.AddLast(file);
                        if(onProgress != null)
                            onProgress(downloaded);
                    }
                    else {
                        Regex regex = new Regex(string.Format("^{0}/(.*)", hostAddress));
                        Match match = regex.Match(re.Uri.AbsoluteUri);
                        // The local path is the URI minus the host, e.g. "{host}/UI/a.telrivio"
                        // gives "UI/a.telrivio.compressed".
                        string localPath = match.Result("$1") + ".compressed";

                        // Current Thread.
                        try {

                            string localFile = string.Format("{0}/{1}", Application.persistentDataPath, localPath);
                            // A path that resolves outside persistentDataPath goes to the catch
                            // and is recorded as an error.
                            if(!IsPathUnderDirectory(Application.persistentDataPath, localFile))
                                throw new IOException("Invalid download path: " + localPath);
                            // Creates any missing folders so WriteAllBytes has a parent directory
                            // to write into.
                            PrepareDirectory(Path.GetDirectoryName(localFile));
                            
                            File.WriteAllBytes(localFile, res.Data);
                            downloaded.AddLast(localPath);
                            
                            if(onProgress != null)
                                onProgress(downloaded);
                        }
                        catch {
                            errors.AddLast(localPath);
                            
                            if(onProgress != null) 
					            onProgress(downloaded);							                    
                        }    
                    }

                    if(list.Count <= downloaded.Count + errors.Count && onFinish != null) {
                        onFinish(downloaded, errors);
                    }
            });
            
            req.Send();
        }
    }

    /// <summary>
    /// Fetches one file and saves it under its exact relative path with no suffix, driving the
    /// progress bar through OnDownloadProgress.
    /// </summary>
    public static void Download(string file, OnFinishDelegate onFinish, OnProgressDelegate onProgress)
    {
        LinkedList<string> downloaded = new LinkedList<string>();
        LinkedList<string> errors = new LinkedList<string>();

        string hostAddress = Singleton<Boracay>.GetInstance.HostAddress;
        string path = string.Format("{0}/{1}", hostAddress, file);

        HTTPRequest req = new HTTPRequest(new Uri(path), (re, res) =>
        {
            // check error
            if (res == null || res.Data.Length <= 0 || !res.IsSuccess)
            {
                errors.AddLast(file);
                if (onProgress != null)
                    onProgress(downloaded);
            }
            else
            {
                Regex regex = new Regex(string.Format("^{0}/(.*)", hostAddress));
                Match match = regex.Match(re.Uri.AbsoluteUri);
                string localPath = match.Result("$1"); 

                // Current Thread.
                try
                {
                    string localFile = string.Format("{0}/{1}", Application.persistentDataPath, localPath);
                    if (!IsPathUnderDirectory(Application.persistentDataPath, localFile))
                        throw new IOException("Invalid download path: " + localPath);
                    PrepareDirectory(Path.GetDirectoryName(localFile));

                    File.WriteAllBytes(localFile, res.Data);
                    downloaded.AddLast(localPath);

                    if (onProgress != null)
                        onProgress(downloaded);
                }
                catch
                {
                    errors.AddLast(localPath);

                    if (onProgress != null)
                        onProgress(downloaded);
                }
            }

            // Holds after the single response, so onFinish runs once, with one entry in one of the
            // two lists.
            if (1 <= downloaded.Count + errors.Count && onFinish != null)
            {
                onFinish(downloaded, errors);
            }
        });

        req.OnProgress = OnDownloadProgress;

        req.Send(); 
    }

    private static void OnDownloadProgress(HTTPRequest request, int downloaded, int length)
    {
        // Fraction of the body received, e.g. 512 of 2048 bytes gives 0.25.
        float rate = (float)downloaded / (float)length;

        MonoSingleton<AssetDownloaderController>.GetInstance.uiObject.SetDownloadBarValue(rate);
    } 

    /// <summary>
    /// Sets the applying label first, then runs the unpacking as a coroutine on the singleton.
    /// </summary>
    public static void Decompress(LinkedList<string> list, System.Action onFinish)
    {
        MonoSingleton<AssetDownloaderController>.GetInstance.uiObject.SetLabelText(Singleton<Locale>.GetInstance.GetValue("Common_Patch_Applying"));
        MonoSingleton<AssetDownloaderController>.GetInstance.StartCoroutine(
            MonoSingleton<AssetDownloaderController>.GetInstance.DecompressCoroutine(list, onFinish));
    }

    /// <summary>
    /// Queues one job per path and polls m_currentCount each frame, passing remaining and total
    /// counts to the bar until every job has counted itself.
    /// </summary>
    IEnumerator DecompressCoroutine(LinkedList<string> list, System.Action onFinish)
    {
        m_totalCount = list.Count;
        m_currentCount = 0;
        int workThreads, portThreads = 0;

        ThreadPool.GetMaxThreads(out workThreads, out portThreads);
        // Asks the pool for a single worker during unpacking; the earlier limits are put back
        // before onFinish runs.
        ThreadPool.SetMaxThreads(1, portThreads);

        foreach (string filePath in list)
        {
            string compressedPath = string.Format("{0}/{1}", Application.persistentDataPath, filePath);

            ThreadPool.QueueUserWorkItem(DecompressThreadRoutine, compressedPath);
        }

        long currentCount;
        while (true)
        {
            currentCount = Interlocked.Read(ref m_currentCount);
            MonoSingleton<AssetDownloaderController>.GetInstance.uiObject.SetDownloadBarValue((float)(m_totalCount - currentCount), m_totalCount); 
            // With an empty list the total is 0, so the loop ends on the first pass and onFinish
            // runs at once.
            if (currentCount >= m_totalCount) 
                break;
            
            yield return null;
        }

        ThreadPool.SetMaxThreads(workThreads, portThreads);
        onFinish();

        System.GC.Collect();
    }

    /// <summary>
    /// Reads, unpacks, writes the plain file, then deletes the archive, each step retried.
    /// </summary>
    static void DecompressThreadRoutine(object stateInfo)
    {
        const int WAIT_COUNT = 50;
        const int RETRY_INTERVAL_MILLISEC = 100;		// 100ms
        string compressedPath = stateInfo as string;
        // Removes ".compressed" wherever it occurs, e.g. ".../UI/a.telrivio.compressed" becomes
        // ".../UI/a.telrivio".
        string decompressedPath = compressedPath.Replace(".compressed", string.Empty);
        byte[] compressedBytes = null;
        byte[] decompressedBytes = null;
        bool written = false;

        // Locking the singleton lets only one job unpack at a time, whatever the pool size.
        lock (MonoSingleton<AssetDownloaderController>.GetInstance)
        {
            RetryRoutine(
                ()=>{
                    // Waits up to 50 × 100 ms = 5 s for the archive to appear. A file still
                    // missing then makes the read throw, and RetryRoutine tries again.
                    int retry = WAIT_COUNT;
                    while (File.Exists(compressedPath) == false && retry-- > 0)
                    {
                        Thread.Sleep(RETRY_INTERVAL_MILLISEC);
                    }
                    compressedBytes = File.ReadAllBytes(compressedPath);
                });
            RetryRoutine(
                ( )=>{
                    decompressedBytes = SevenZipHelper.Decompress(compressedBytes);
                });
            RetryRoutine(
                ()=>{
                    // If unpacking failed on every attempt, nothing is written and the archive is
                    // kept.
                    if (decompressedBytes == null)
                        return;
                    File.WriteAllBytes(decompressedPath, decompressedBytes);
                    written = true;
                });
            RetryRoutine(
                ()=>{
                    // The archive is deleted only once its unpacked copy has been written.
                    if (!written)
                        return;
                    int retry = WAIT_COUNT;
                    while (File.Exists(compressedPath) == false && retry-- > 0)
                    {
                        Thread.Sleep(RETRY_INTERVAL_MILLISEC);
                    }
                    File.Delete(compressedPath);
                });
        }

        // Counted even when steps failed, so the coroutine's wait can still reach the total.
        Interlocked.Increment(ref m_currentCount);

        compressedBytes = null;
        decompressedBytes = null;
    }

    /// <summary>
    /// Makes up to 10 attempts, sleeping 1 s after each failure. After the tenth failure it only
    /// logs an error and the caller carries on, so one step can take about 10 s.
    /// </summary>
    static void RetryRoutine(Action action)
    {
        const int RETRY_INTERVAL_MILLISEC = 1000;		// 1000ms

        for (int i=0; i < 10; i++)
        {
            try
            {
                action();
                return;
            }
            catch (Exception ex)
            {
                Debug.LogError("========= " + ex);
                Thread.Sleep(RETRY_INTERVAL_MILLISEC);
            }
        }

        Debug.LogError("========= totally failed " + action.ToString());
    }

    /// <summary>
    /// Starts from the local .telrivio names in the category and removes each lowercased first
    /// field of the version list. What remains is on disk but no longer listed.
    /// </summary>
    static List<string> GetRemovedFileList(string category, string newInfo)
    {
        List<string> localFiles = GetLocalFileList(category);

        using(StringReader reader = new StringReader(newInfo)) 
        {
            string line = reader.ReadLine();
            while (line != null && line.Length > 0) 
            {
                string[] items = line.Split('|');
                localFiles.Remove(items[0].ToLower());
                line = reader.ReadLine();
            }
        }

        return localFiles;
    }

    /// <summary>
    /// Builds lowercase hex with two digits per byte, e.g. byte 0x0a gives "0a". Any I/O error,
    /// including a missing file, returns null.
    /// </summary>
    static string GetMd5SumFromFile(string path)
    {
        try {
            byte[] hash;
            using(var md5 = MD5.Create())
            using(var stream = File.OpenRead(path)) {
                hash = md5.ComputeHash(stream);
            }
            
            string md5Sum = String.Empty;
            for (int i = 0; i < hash.Length; i++ )
                md5Sum += System.Convert.ToString(hash[i], 16).PadLeft(2, '0');
            
            return md5Sum.PadLeft(32, '0');
        }
        catch {
            return null;
        }
    }

    private static bool IsPathUnderDirectory(string baseDir, string path) {
        // Both paths are made absolute, resolving "../" segments, and the root gets exactly one
        // trailing separator. So "/d/UI" does not accept "/d/UIX/a". The ordinal comparison is
        // case-sensitive.
        string root = Path.GetFullPath(baseDir).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
        return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
    }

    static void PrepareDirectory(string path) {
        // Creates missing ancestors first by recursion, then the folder itself.
        string parentDir = Directory.GetParent(path).FullName;
        if(!Directory.Exists(parentDir))
            PrepareDirectory(parentDir);
        if(!Directory.Exists(path))
            Directory.CreateDirectory(path);
    }

    /// <summary>
    /// Names are relative to the category folder, with forward slashes and in lowercase, to match
    /// version list entries. A missing folder gives an empty list.
    /// </summary>
    static List<string> GetLocalFileList(string category) {
        List<string> list = new List<string>();
        string dir = string.Format("{0}/{1}", Application.persistentDataPath, category);
        if(Directory.Exists(dir)) {
			string[] files = Directory.GetFiles(dir, "*.telrivio", System.IO.SearchOption.AllDirectories);
            foreach(string file in files) {
                // e.g. "{dir}\sub\A.telrivio" becomes "sub/a.telrivio".
                string localFile = file.Substring(dir.Length + 1);
                localFile = localFile.Replace('\\', '/');
                list.Add(localFile.ToLower());
            }
        }
        return list;
    }

	private void Awake () 
	{
		// The callback passed here calls ApplyNeverSleepMode(0) on OptionController.
		InitializeSingleton (()=>{
			MonoSingleton<OptionController>.GetInstance.ApplyNeverSleepMode(0);
		});
	}

	/// <summary>
	/// Run from the component's context menu; loads the "loading" scene through SceneChangeWatcher.
	/// </summary>
	[ContextMenu("RestartAppTest")]
	public void RestartAppTest()
	{
		Singleton<SceneChangeWatcher>.GetInstance.LoadLevel("loading");
	}
}
