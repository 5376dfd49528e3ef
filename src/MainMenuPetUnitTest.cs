/*
 * Loads the MainMenu scene additively over the current one and, once loading finishes, shows a
 * text field for typing a pet ID.
 */
using UnityEngine;

public class MainMenuPetUnitTest : MonoBehaviour
{
    private AsyncOperation m_levelLoadOp = null;
    private bool m_levelLoaded = false;

    private string m_petID = string.Empty;

    private void Awake()
    {
        SingletonComponent<ParameterManager>.Instance.InitManager();
        m_levelLoadOp = Application.LoadLevelAdditiveAsync("MainMenu");
    }

    private void Update()
    {
        // Polls the async load each frame and sets the flag once it is done, after which the
        // checks stop.
        if(m_levelLoaded == false && m_levelLoadOp != null && m_levelLoadOp.isDone)
        {
            m_levelLoaded = true;
        }
    }

    private void OnGUI()
    {
        if(m_levelLoaded == false)
        {
            return;
        }

        GUILayout.BeginHorizontal();
        GUI.color = Color.black;
        GUILayout.Label("Pet ID:", GUILayout.Width(70));
        GUI.color = Color.white;
        // The field returns the edited text on each pass; storing it back is what keeps what was
        // typed.
        m_petID = GUILayout.TextField(m_petID, GUILayout.Width(300));

        GUILayout.EndHorizontal();
    }
}
