/*
 * Switches scenes through static state. LoadSceneWithLoader stores a target scene name and an
 * argument Hashtable, then opens the "Loader" scene, which can read them back through
 * GetSceneNameToLoad and GetSceneArguments. LoadGame, LoadMainMenu and LoadMap are presets that
 * build their arguments with Hash. Every load records the requested name first and raises
 * EventManager.SceneChanged only when that name changes.
 */
using UnityEngine;
using System.Collections;

public static class SceneManager {

    #region private variables

    /// <summary>
    /// Kept until the next LoadSceneWithLoader call. Direct LoadScene calls leave it untouched.
    /// </summary>
    private static string sceneNameToLoad = null;
    private static Hashtable sceneArguments;

    private static string _currentSceneName;

    #endregion

    #region properties

    /// <summary>
    /// Set before the engine load is issued, so it names the requested scene, which may not have
    /// finished loading.
    /// </summary>
    public static string currentSceneName {

        get {
            return _currentSceneName;
        }
    }

    #endregion

    #region public methods

    public static void LoadSceneWithLoader(string sceneName, Hashtable arguments) {

        SceneManager.sceneNameToLoad = sceneName;
        SceneManager.sceneArguments = arguments;
        SceneManager.LoadScene ("Loader");
    }

    public static void LoadGame(int level, int bossBoosterLevel = -1) {
        // bossBoosterLevel defaults to -1 when the caller gives none.
        SceneManager.LoadSceneWithLoader ("Game", SceneManager.Hash ("level", level, "boss_booster", bossBoosterLevel));
    }

    public static void LoadMainMenu() {
        SceneManager.LoadSceneWithLoader ("Menu", SceneManager.Hash ("show", "main_menu"));
    }

    public static void LoadMap(int levelToShow, bool openNewLevel) {
        SceneManager.LoadSceneWithLoader ("Menu", SceneManager.Hash ("show", "map", "level_to_show", levelToShow, "open_new_level", openNewLevel));
    }

    public static void LoadScene(string sceneName) {

        // Updating the name first means SceneChanged fires before the new scene is loaded.
        SceneManager.ChangeCurrentSceneName (sceneName);

        Application.LoadLevel(sceneName);
    }

    public static void LoadSceneAsync(string sceneName) {

        SceneManager.ChangeCurrentSceneName (sceneName);

        Application.LoadLevelAsync (sceneName);
    }

    public static Hashtable GetSceneArguments() {
        return sceneArguments;
    }

    public static string GetSceneNameToLoad() {
        return sceneNameToLoad;
    }

    /// <summary>
    /// Arguments alternate key and value. For example, Hash("show", "map", "level_to_show", 4)
    /// gives {show: map, level_to_show: 4}. An odd count logs an error and returns null. A repeated
    /// key makes Hashtable.Add throw.
    /// </summary>
    public static Hashtable Hash(params object[] args) {

        Hashtable hashtable = new Hashtable (args.Length / 2);
        if (args.Length % 2 != 0) {

            Debug.LogError("Scene Manager Error: Hash requires an even number of arguments!");
            return null;
             
        }else {

            for (int i = 0; i < args.Length - 1; i+= 2)
                hashtable.Add (args[i], args[i+1]);

        }

        return hashtable;

    }

    #endregion

    #region private methods

    private static void ChangeCurrentSceneName(string sceneName) {

        // Requesting the same scene again does not raise SceneChanged a second time.
        if (SceneManager._currentSceneName == sceneName) {
            return;
        }

        SceneManager._currentSceneName = sceneName;
        EventManager.SceneChanged(sceneName);
    }

    #endregion
}
