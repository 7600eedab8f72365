/*
 * Starts the game by loading saved settings and waiting two seconds. If settings are not yet
 * initiated and AdjustGammaFirst is set, it shows the gamma menu and waits for initiation, then
 * loads scene index 1.
 */
using UnityEngine;
using System.Collections;

public class GameSettingsInit : MonoBehaviour {

    [SerializeField]
    private MenuManager Menu;
    [SerializeField]
    private bool AdjustGammaFirst;


	void Awake () {
        StartCoroutine(InitializeGame());
	}

    IEnumerator InitializeGame()
    {
        GameSettings.LoadSettings();

        yield return new WaitForSeconds(2);

        if (!GameSettings.initiated && AdjustGammaFirst)
        {
            Menu.ShowGamma();
            // This polls once per frame, so something outside this class must set
            // GameSettings.initiated or the scene never loads.
            while (!GameSettings.initiated)
            {
                yield return new WaitForEndOfFrame();
            }
        }

        Application.LoadLevel(1);
    }
}
