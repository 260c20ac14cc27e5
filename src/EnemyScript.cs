/*
 * Runs each enemy: every frame it turns to face the player, moves according to enemyType, pins its
 * height to 1 and broadcasts killed_player on contact. Facing the player first matters because
 * canSeePlayer casts its wall ray along the enemy's forward axis. When a ball arrives, BallScript
 * calls explode. That either destroys the enemy and awards points, sends the ball back and
 * downgrades the enemy to type 0, or, for type 3, grows an explosion that clears nearby enemies
 * for doubling points. Clearing PaddleScript.targetEnemy on death makes the next swing pick a new
 * target.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// Types: 0 = swing at Klorb when close, 1 = serve from somewhere off-screen, 2 = no serve but approaches Klorb, 3 = no serve but can see Klorb and approaches him beyond sight range
public class EnemyScript : MonoBehaviour
{
    public int enemyType; 

    private PaddleScript _paddleScript;
    private GameObject _player; 
    private Camera _cam;
    private Renderer _enemyRenderer;

    public GameObject _explosionPrefab;

    private bool seenPlayer;
    private Vector3 lastPointSeen;

    private void Start() {
        _paddleScript = FindAnyObjectByType<PaddleScript>();
        _player = GameObject.FindGameObjectWithTag("Player");
        _cam = FindObjectOfType<Camera>();
        _enemyRenderer = GetComponent<Renderer>(); 
    }

    private void Update() {
        // Fires every frame while the player is within 1.2 units, so listeners receive repeated
        // broadcasts; Stage2Script's returning flag keeps only the first.
        if (Vector3.Distance(transform.position, _player.transform.position) < 1.2f){
            print("hi");
            Messenger.Broadcast("killed_player");
        }

        transform.LookAt(_player.transform.position);
        Vector3 playerPosition = new Vector3(_player.transform.position.x,
            1f, _player.transform.position.z);

        // Types 1 and 2 walk toward the player at 2 units per second while they can see him, and
        // otherwise head for the last point seen once he has been seen.
        if(enemyType == 2 || enemyType == 1){
            if(canSeePlayer()){
                transform.position = Vector3.MoveTowards(transform.position, 
                    playerPosition, 2 * Time.deltaTime); //enemyspeed 
                lastPointSeen = playerPosition;
                seenPlayer = true;
            } else if (seenPlayer){
                transform.position = Vector3.MoveTowards(transform.position, 
                    lastPointSeen, 2 * Time.deltaTime); //enemyspeed 
            }
        }

        if(enemyType == 3){ // approaches the player at incredible speed if it can see but you can't see it
            if(canSeePlayer()){
                lastPointSeen = playerPosition;
                seenPlayer = true;
            }
            // Type 3 rushes at 10 units per second only while it sees the player and is off
            // screen; while on screen and in sight it stands still.
            if(canSeePlayer() && !isVisible()){
                transform.position = Vector3.MoveTowards(transform.position, 
                    playerPosition, 10 * Time.deltaTime); //enemyspeed 
            } else if (!canSeePlayer() && seenPlayer){
                transform.position = Vector3.MoveTowards(transform.position, 
                    lastPointSeen, 10 * Time.deltaTime); //enemyspeed 
            }

        }

        // Height is forced to 1 after every move, matching the y used for the chase targets.
        transform.position = new Vector3(transform.position.x, 1f, transform.position.z); 
    }

    private bool canSeePlayer(){
        float distance = Vector3.Distance(transform.position, _player.transform.position);

        RaycastHit hit;

        LayerMask mask = LayerMask.GetMask("Walls");
 
        // Does the ray hit a wall before reaching the player
        if (Physics.Raycast(transform.position, transform.TransformDirection(Vector3.forward), out hit, distance, mask))
        {
            return false;    
         }

        // With no wall in the way, sight still needs the player within 30 units.
        return distance < 30f; // can sense the player beyond sight range
    }

    public void explode(GameObject ball){

        // Destroy(ball) takes effect at the end of the frame, so despawnExplosion can still read
        // the ball's multiplier in its first step, which runs before its first yield.
        if (enemyType == 3){ // this enemy type explodes and takes nearby enemies with it
            Messenger.Broadcast("killed_enemy", 2);
            GameObject explosion = spawnExplosion(transform.position);
            _paddleScript.targetEnemy = null;
            Destroy(ball);
            StartCoroutine(despawnExplosion(explosion, ball));
        } else if (enemyType == 0 || enemyType == 2){
            Messenger.Broadcast("killed_enemy", 2);
            // Points are the ball's multiplier times 10, floored; a multiplier of 1.74 gives 17.
            Messenger.Broadcast("score_change", 
                Mathf.FloorToInt(ball.GetComponent<BallScript>().velocityMultiplier * 10));
            _paddleScript.targetEnemy = null;
            Destroy(ball);
            Destroy(gameObject);

        } else if (enemyType == 1){ // give back their arm if it's a stage 1 enemy
            // The ball heads back to the player and the enemy becomes type 0, so the next ball
            // that reaches it destroys it.
            returnHit(ball);
            enemyType = 0;
        }
    }

    private GameObject spawnExplosion(Vector3 position){
        return Instantiate(_explosionPrefab, position, Quaternion.identity);
    }

    private IEnumerator despawnExplosion(GameObject explosion, GameObject ball){
        int baseScoreChange = Mathf.FloorToInt(ball.GetComponent<BallScript>().velocityMultiplier * 10);
        int scaler = 1;


        // Grows the explosion by 0.1 on each axis per frame for 60 frames, adding 6 to its scale
        // before the blast is applied.
        for(int i = 0; i < 60; i++){
            explosion.transform.localScale = explosion.transform.localScale + 
                new Vector3(0.1f, 0.1f, 0.1f);
            yield return new WaitForEndOfFrame();
        }

        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        foreach (GameObject enemy in enemies){
            // Every enemy within 8 units is destroyed and doubles the multiplier; with a base of
            // 15 and three enemies in range, the award is 15 × 8 = 120.
            if(Vector3.Distance(transform.position, enemy.transform.position) <= 8f){
                scaler *= 2;
                Destroy(enemy);
            } 
        }

        Messenger.Broadcast("score_change", baseScoreChange * scaler);
        Destroy(explosion);
        Destroy(gameObject);

    }

    private void returnHit(GameObject ball){
        ball.GetComponent<BallScript>().returnHit(transform.position);
    }

    // this is kinda sketchy stuff, but stage 2 enemies only appear in certain situations so it's okay dw bra
    private bool isVisible(){
        Vector3 objectPos = _cam.WorldToScreenPoint(transform.position); 

        // Counts as visible only if the projected point is strictly inside the screen rectangle
        // and the renderer also reports itself visible.
        return objectPos.x > 0f && objectPos.x < Screen.width &&
             objectPos.y > 0f &&  objectPos.y < Screen.height && 
                _enemyRenderer.isVisible;

    }
}
