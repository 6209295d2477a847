/// <summary>
/// Initializes GameContext on construction. StartOpening shows a loading UI, initializes IABManager
/// and loads the "opening" scene.
/// </summary>
public class StartGame
{
	public StartGame()
	{
		MonoSingletonWithCreate<GameContext>.GetInstance.Init();
	}

	public void StartOpening()
	{
		MonoSingleton<PopupGenerator>.GetInstance.ShowUiLoading(100);
		this.LoadOpeningScene();
	}

	private void LoadOpeningScene()
	{
		MonoSingleton<IABManager>.GetInstance.Initialize();
		Singleton<SceneChangeWatcher>.GetInstance.LoadLevelAsync("opening");
	}
}
