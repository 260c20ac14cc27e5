/*
 * Shows the saved best score for each stage and switches scenes from the menu buttons.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class MenuScript : MonoBehaviour
{

    public Text tutorialScore;
    public Text stage2Score;

    // Start is called before the first frame update
    void Start()
    {
        // Stage2Script hides the cursor, so it is shown again here.
        Cursor.visible = true;

        // Seeds missing keys with 0 so the first run shows 0 for each stage.
        if(!PlayerPrefs.HasKey("tutorial_score")){
            PlayerPrefs.SetInt("tutorial_score", 0);
        }
        if(!PlayerPrefs.HasKey("stage2_score")){
            PlayerPrefs.SetInt("stage2_score", 0);
        }

        tutorialScore.text = PlayerPrefs.GetInt("tutorial_score").ToString();
        stage2Score.text = PlayerPrefs.GetInt("stage2_score").ToString();


    }

    // Update is called once per frame
    void Update()
    {
        
    }

    public void startTutorial(){
        // Scene names must match scenes included in the build.
        SceneManager.LoadScene("TutorialScene");
    }


    public void startStage2(){
        SceneManager.LoadScene("Stage2Scene");
    }

    public void quitGame(){
        Application.Quit();
    }
}
