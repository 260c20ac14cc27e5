/*
 * Runs a step-by-step tutorial in which an index into on-screen messages advances as Messenger
 * events report completed tasks. In two steps it advances instead when the player looks at a
 * marker cube and then away. The cube moves through preset positions, and touching it ends the
 * level with a time-based score multiplier.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialScript : MonoBehaviour
{
    /// <summary>
    /// Current step, starting at 0. Each advance shows tutorialTexts at the new index.
    /// </summary>
    private int tutorialOn;
    private string[] tutorialTexts = {   "Use WASD to move, and the Mouse to look around. (This text will change once you've completed a task)", 
                                                            "Good! If you look to your right, you should see some zombies. Left click on one, and look back here.", 
                                                            "That enemy is now targeted. Try serving at it by right clicking, then left clicking as the ball falls.", 
                                                            "If you hit the ball at the top of its arc, you'll score more points! Eliminate the remaining zombies.", 
                                                            "Good work! I've opened up the path behind you. You can press SHIFT to run faster.",
                                                            "Enemies with paddles will hit the ball back at you. Time your swing to return it back!",
                                                            "Nice shot! Remember, stronger serves will kill the enemy faster. But, their returns will be faster too!",
                                                            "Real enemies will chase you when you're in sight. For example, this fine fellow to your right."};
    public Text textUI;
    private int enemiesKilled = 0;
    public GameObject _gate;
    public GameObject _tutorialCube;
    private Renderer _tutorialRenderer;
    private Camera _cam;
    private Vector3[] tutorialPositions = {new Vector3(-5f, 2.5f, 0f), new Vector3(20f, 2.5f, 3f), new Vector3(46f, 2.5f, 0f)};
    /// <summary>
    /// These are in descending order and pair by index with the first three multipliers. The fourth
    /// multiplier is the fallback.
    /// </summary>
    private int[] goalTimes = {80, 60, 40};//Seconds
    float[] multipliers = {1f, 1.2f, 1.5f, 2f};
    private bool sneakysneaky = false;
    private float timeInLevel;


    private void Start() {
        _tutorialRenderer = _tutorialCube.GetComponent<Renderer>();
        _cam = FindObjectOfType<Camera>();
        timeInLevel = 0.0f;
        Cursor.visible = false;
    }
    

    private void FixedUpdate() {
        // Adds 1/60 per physics step, so this reads as seconds only while the fixed timestep is
        // 1/60 s.
        timeInLevel += 1f / 60f;
    }

    private void Update() {
        // Waits for the cube to be seen and then lost from view, with sneakysneaky remembering the
        // sighting between frames. The gate then opens and the cube moves on.
        if(tutorialOn == 4) {
            if(isVisible()) {
                sneakysneaky = true;
            }
            if(sneakysneaky && !isVisible()) {
                _gate.SetActive(false);
                _tutorialCube.transform.position = tutorialPositions[1];
                _tutorialCube.transform.localEulerAngles = new Vector3(0, 90, 0);
                tutorialOn += 1;
                textUI.text = tutorialTexts[tutorialOn];
                sneakysneaky = false;
            }
        }
        if(tutorialOn == 6) {
            if(isVisible()) {
                sneakysneaky = true;
            }
            if (sneakysneaky && !isVisible()){
                _tutorialCube.transform.position = tutorialPositions[2];
                _tutorialCube.transform.localEulerAngles = new Vector3(0, 180, 0);
                tutorialOn += 1;
                textUI.text = tutorialTexts[tutorialOn];
            }
        }
    }

    private void OnEnable() {
        Messenger.AddListener<int>(GameEvent.MOVE, onTutorialComplete);
        Messenger.AddListener<int>(GameEvent.TARGETTED, onTutorialComplete);
        Messenger.AddListener<int>(GameEvent.KILLED_ENEMY, onTutorialComplete);
        Messenger.AddListener(GameEvent.KILLED_PLAYER, playerDied);
    }

    private void OnDisable() {
        // Removing on disable stops the static Messenger table from keeping and calling this
        // instance afterwards.
        Messenger.RemoveListener<int>(GameEvent.MOVE, onTutorialComplete);
        Messenger.RemoveListener<int>(GameEvent.TARGETTED, onTutorialComplete);
        Messenger.RemoveListener<int>(GameEvent.KILLED_ENEMY, onTutorialComplete);   
        Messenger.RemoveListener(GameEvent.KILLED_PLAYER, playerDied);
    }

    private void playerDied() {
        textUI.text = "Normally that would have killed you, but since it's the tutorial we'll let it slide :) Try again!";
    }

    private void onTutorialComplete(int tutorialCompleted) {
        // Any argument of 2 or more counts as a kill, whatever step is showing.
        if(tutorialCompleted >= 2) { enemiesKilled += 1;}
        // Reaching or passing the current step jumps to the one after it. Otherwise kill counts
        // advance the step. For example, at step 3 the fifth event with argument 2 moves the
        // tutorial to step 4.
        if(tutorialCompleted >= tutorialOn) {
            tutorialOn = tutorialCompleted + 1;
            textUI.text = tutorialTexts[tutorialOn];
        } else if (enemiesKilled == 5 && tutorialOn < 5) {
            tutorialOn += 1;
            textUI.text = tutorialTexts[tutorialOn];
        } else if (enemiesKilled == 6) {
            tutorialOn += 1;
            textUI.text = tutorialTexts[tutorialOn];
        }
    }

    private bool isVisible() {
        Vector3 objectPos = _cam.WorldToScreenPoint(_tutorialCube.transform.position);
        // Requires the cube's screen point to lie within the pixel bounds for _cam, and
        // Renderer.isVisible, which is true when any camera renders it.
        return objectPos.x > 0 && objectPos.x < Screen.width && objectPos.y > 0 && objectPos.y < Screen.height && _tutorialRenderer.isVisible;
    }

    private void OnCollisionEnter(Collision collision) {
        if(collision.gameObject.tag == "Player") {
            PlayerPrefs.SetInt("Tutorial_Completed", 1);
            float multiplier = 0f;
            // Takes the first goal time exceeded, checking 80, 60 and 40 seconds in turn. So 70
            // seconds gives 1.2, 90 gives 1, and 40 or less falls through to 2.
            for(int i = 0; i < 3; i++) {
                if(timeInLevel > goalTimes[i]) {
                    multiplier = multipliers[i];
                    break;
                }
            }
            if (multiplier == 0) {multiplier = multipliers[3];}
            // The argument is a float, so only Callback<float> listeners on SCORE_MULTIPLY receive
            // it, and they run before onGameEnd.
            Messenger.Broadcast(GameEvent.SCORE_MULTIPLY, multiplier);
            FindObjectOfType<ScoringScript>().onGameEnd();
        }
    }
}
