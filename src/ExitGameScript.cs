/*
 * Quits the application when ExitGame is called, for example from a button.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class ExitGameScript : MonoBehaviour
{
   public void ExitGame() {
        Application.Quit();
   }
}
