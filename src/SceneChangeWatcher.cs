/*
 * Wraps Unity's scene-loading calls behind a singleton, so each load, single or additive, is
 * logged as a warning with the scene name before it starts.
 */
using UnityEngine;

public class SceneChangeWatcher : Singleton<SceneChangeWatcher>
{

	public AsyncOperation LoadLevelAsync(string name)
	{
        Debug.LogWarningFormat("LoadLevelAsync {0}", name);
        return Application.LoadLevelAsync(name);
	}

    public AsyncOperation LoadLevelAdditiveAsync(string name)
    {
        Debug.LogWarningFormat("LoadLevelAdditiveAsync {0}", name);
        return Application.LoadLevelAdditiveAsync(name);
    }

    public void LoadLevel(string name)
    {
        Debug.LogWarningFormat("LoadLevel {0}", name);
        Application.LoadLevel(name);
    }
}
