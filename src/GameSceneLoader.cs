/*
 * Loads a scene either at once or asynchronously, by build index or by name. ContinueGame reads
 * the saved game's sceneID from the save file and loads that scene the same way.
 */
using UnityEngine.SceneManagement;

/// <summary>
/// Loads the game's scenes: immediately through SceneManager.LoadScene, otherwise through
/// SceneManager.LoadSceneAsync.
/// </summary>
public static class GameSceneLoader {

	public static void LoadScene(int sceneID, bool immediately){
		if(immediately)
			SceneManager.LoadScene(sceneID);
		else
			SceneManager.LoadSceneAsync(sceneID);
	}

	public static void LoadScene(string name, bool immediately){
		if(immediately)
			SceneManager.LoadScene(name);
		else
			SceneManager.LoadSceneAsync(name);
	}

	public static void ContinueGame(bool immediately){
		LoadScene(TQSerialization.GameDatas.LoadGame().sceneID, immediately);
	}
}
