/*
 * Keeps a running score from score_change broadcasts. When score_multiply arrives, it shows the
 * breakdown and stores a new best under stage plus _score. MenuScript only reads tutorial_score
 * and stage2_score, so stage must be tutorial or stage2 for a best to appear there. onGameEnd then
 * shows the end panel and loads the menu after five seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class ScoringScript : MonoBehaviour
{
    private int score;

    public Text responseText;
    public string stage; 

    public GameObject gameEndUI;
    public Text returnMenuText;
    // Start is called before the first frame update
    void Start()
    {
        score = 0;
    }

    // Update is called once per frame
    void Update()
    {
        
    }

    private void OnEnable(){
        Messenger.AddListener<int>("score_change", changeScore);
        Messenger.AddListener<float>("score_multiply", multiplyScore);
    }

    private void OnDisable(){
        Messenger.RemoveListener<int>("score_change", changeScore);
        Messenger.RemoveListener<float>("score_multiply", multiplyScore);
    }

    private void changeScore(int toAdd){
        score += toAdd;
    }

    private void multiplyScore(float toMultiply){
        // Floored after multiplying: 57 at 1.2x shows 68.
        int final = Mathf.FloorToInt(score * toMultiply);
        responseText.text = "Base Score: " + score.ToString() + "\nMultiplier: " + 
            toMultiply.ToString() + "x\nFinal Score: " + final.ToString();

        // GetInt returns 0 for an unset key, so any positive final is saved on the first clear.
        int previousHighScore = PlayerPrefs.GetInt(stage + "_score");
        if(final > previousHighScore){ // save new highscore
            PlayerPrefs.SetInt(stage + "_score", final);
        }
    }

    public void onGameEnd(){
        gameEndUI.SetActive(true);
        StartCoroutine(returnToMenu());
    }

    private IEnumerator returnToMenu(){
        for(int i = 5; i > 0; i--){
            returnMenuText.text = "Returning to menu in " + i.ToString();
            yield return new WaitForSeconds(1f);
        }

        SceneManager.LoadScene("MenuScene");
    }
}
