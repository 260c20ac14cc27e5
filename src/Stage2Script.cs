/*
 * Controls one stage: counts keys, opens the gate at two, times the run, and on contact with the
 * player ends the level with a time-based score multiplier. The multiplier is broadcast before
 * ScoringScript.onGameEnd runs, so the score is final before the end screen appears. A player
 * death instead shows youDied and loads the menu after three seconds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class Stage2Script : MonoBehaviour
{
    private int numKeys;
    public GameObject gate;
    private float timeInLevel;
    private int[] goalTimes = {90, 70, 50}; // thresholds for the multipliers
    private float[] multipliers = {1f, 1.2f, 1.5f, 2f};

    public Text returnMenuText;
    public GameObject youDied; 

    private bool returning; // for edge cases where you drop the ball and a tentacle get it before you can kill yourself

    // Start is called before the first frame update
    void Start()
    {
        Cursor.visible = false;
    }

    void FixedUpdate(){
        // Each fixed step counts as 1/60 s.
        timeInLevel += 1f / 60f;
    }

    private void OnEnable(){
        // when you get a key
        Messenger.AddListener("key_got", addKey);

        // return if the player dies
        Messenger.AddListener("killed_player", playerDied);
    }

    private void OnDisable(){
        Messenger.RemoveListener("key_got", addKey);
        Messenger.RemoveListener("killed_player", playerDied);
    }

    private void playerDied(){
        // Several killed_player broadcasts can arrive; only the first starts the countdown.
        if(!returning){
            returning = true;
            StartCoroutine(returnToMenu());
        }
    }


    private void addKey(){
        numKeys++;
        // Exactly two keys open the gate; later keys change nothing.
        if(numKeys == 2){
            gate.SetActive(false);
        }
    }

    private void OnCollisionEnter(Collision collision){
        if(collision.gameObject.tag == "Player"){
            PlayerPrefs.SetInt("Stage2_Completed", 1);
            float multiplier = 0f; 
            // The first threshold the time exceeds picks the multiplier: 75 s skips 90 and matches
            // 70, giving 1.2, while 95 s gives 1.
            for(int i = 0; i < 3; i++){
                if(timeInLevel > goalTimes[i]){
                    multiplier = multipliers[i];
                    break;
                }
            }
            // A time of 50 s or less matches no threshold, so the top multiplier of 2 applies.
            if(multiplier == 0f){
                multiplier = multipliers[3];
            }
            
            Messenger.Broadcast("score_multiply", multiplier);
            FindObjectOfType<ScoringScript>().onGameEnd();
        }
    }

    private IEnumerator returnToMenu(){
        youDied.SetActive(true);
        for(int i = 3; i > 0; i--){
            returnMenuText.text = "Returning to menu in " + i.ToString();
            yield return new WaitForSeconds(1f);
        }

        SceneManager.LoadScene("MenuScene");
    }
}
