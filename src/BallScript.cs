/*
 * Moves a tossed ball along scripted paths instead of physics: once served or returned, it glides
 * to a floor point three quarters of the way toward its target, then homes in on the enemy or the
 * player. PaddleScript must call setEnemy and set velocityMultiplier before serveHit or playerHit,
 * since every leg reads them. Reaching an enemy hands control to EnemyScript.explode, which may
 * call returnHit to send the ball back. Reaching the player broadcasts killed_player. The
 * AAAAHSTOP flag, set directly or by a return_hit broadcast, ends a leg toward the player when the
 * player hits back.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BallScript : MonoBehaviour
{
    private Rigidbody rb;
    /// <summary>
    /// Every hit and homing leg reads this enemy's position, so setEnemy must run before any hit.
    /// </summary>
    private GameObject targetEnemy;
    public Material _red;
    public bool hasBeenServed;

    private GameObject _player;

    /// <summary>
    /// Becomes true once the ball, on its way to the player, is between 0.2 and 10 units away;
    /// playerHit does nothing until then.
    /// </summary>
    private bool returnable;
    /// <summary>
    /// Read and cleared by moveTowardsPlayer: when it is set, that loop exits on its next frame so
    /// a new path can take over the ball.
    /// </summary>
    private bool AAAAHSTOP;

    /// <summary>
    /// Scales the speed of every leg; PaddleScript sets it from the paddle height, and EnemyScript
    /// also uses it to compute points.
    /// </summary>
    public float velocityMultiplier;

    private float timeSinceBirth;
    // Start is called before the first frame update
    void Start()
    {
        timeSinceBirth = 0;
        rb = GetComponent<Rigidbody>();
        hasBeenServed = false;

        _player = GameObject.FindGameObjectWithTag("Player");
    }

    void FixedUpdate(){
        // Counts each fixed step as 1/60 s, so after 120 fixed updates it passes the 2 second
        // limit checked in Update.
        timeSinceBirth += 1f / 60f;
    }

    // Update is called once per frame
    void Update()
    {
        // Only an unserved ball is culled: one that drops to 0.2 or lower, or has lived over 2 s,
        // is removed so a new toss can spawn.
        if(!hasBeenServed){
            if(transform.position.y <= 0.2f || timeSinceBirth > 2f) // get out of the way if nobody grabs me
                Destroy(gameObject);
        }
    }

    void OnEnable(){
        Messenger.AddListener("return_hit", makeEnemyHitStop);
    }

    private void makeEnemyHitStop(){
        AAAAHSTOP = true;
    }

    public void setEnemy(GameObject enemy){
        targetEnemy = enemy;
    }

    public void serveHit(Vector3 paddlePosition){
        if(paddlePosition.y > 2.5f){ // have harder version of serve hit that has a faster velocity multiplier
            GetComponent<Renderer>().material = _red;
        }
        // Gravity is turned off and velocity zeroed so only the coroutines' MoveTowards calls move
        // the ball from here on.
        rb.useGravity = false;
        rb.velocity = Vector3.zero;
        Vector3 enemyPosition = targetEnemy.transform.position;
        // The bounce point sits on the floor three quarters of the way from paddle to enemy in x
        // and z; for example, paddle x 0 and enemy x 8 give bounce x 6.
        Vector3 bouncePoint = new Vector3(paddlePosition.x + 0.75f *
            (enemyPosition.x - paddlePosition.x), 0f, 
            paddlePosition.z + 0.75f * (enemyPosition.z - paddlePosition.z));
            
        StartCoroutine(moveTowardsBouncePoint(bouncePoint, velocityMultiplier, true));
    }

    public void playerHit(Vector3 startPosition){
        if(returnable){
            // Stops the current move toward the player before the new leg starts, so two
            // coroutines do not both set the position.
            AAAAHSTOP = true;
            rb.velocity = Vector3.zero;
            Vector3 enemyPosition = targetEnemy.transform.position;
            Vector3 bouncePoint = new Vector3(startPosition.x + 0.75f *
                (enemyPosition.x - startPosition.x), 0f, 
                startPosition.z + 0.75f * (enemyPosition.z - startPosition.z));

            StartCoroutine(moveTowardsBouncePoint(bouncePoint, velocityMultiplier, true));
        }
    }

    public void returnHit(Vector3 startPosition){ 
        rb.velocity = Vector3.zero;
        Vector3 playerPosition = _player.transform.position;
        Vector3 bouncePoint = new Vector3(startPosition.x + 0.75f *
                (playerPosition.x - startPosition.x), 0f, 
                startPosition.z + 0.75f * (playerPosition.z - startPosition.z));
                
        StartCoroutine(moveTowardsBouncePoint(bouncePoint, velocityMultiplier, false));
    }

    /// <summary>
    /// First leg: moves straight at the bounce point at 10 × power units per second until the
    /// height reaches 0, then starts the homing leg for the chosen side.
    /// </summary>
    private IEnumerator moveTowardsBouncePoint(Vector3 bouncePoint, float power, bool towardsEnemy){

        while(transform.position.y > 0f){
            float step = 10f * power * Time.deltaTime;

            transform.position = Vector3.MoveTowards(transform.position, bouncePoint, step);

            yield return new WaitForEndOfFrame();
            
        }

        if (towardsEnemy)
            StartCoroutine(moveTowardsEnemy(power));
        else{
            StartCoroutine(moveTowardsPlayer(power));
        }
    }

    private IEnumerator moveTowardsEnemy(float power){

        while(true){
            // Re-reads the enemy position every frame so a moving enemy is followed; within 0.1
            // units counts as contact.
            float distanceFromEnemy = Vector3.Distance(transform.position, targetEnemy.transform.position);
            if (distanceFromEnemy < 0.1f){
                targetEnemy.GetComponent<EnemyScript>().explode(gameObject);
                break;
            }

            float step = 8f * power * Time.deltaTime;

            transform.position = Vector3.MoveTowards(transform.position, targetEnemy.transform.position, step);
            yield return new WaitForEndOfFrame();
        }

    }

    private IEnumerator moveTowardsPlayer(float power){

        // The target is fixed at the player's position when this leg starts, raised 1 unit, so the
        // ball flies to that spot even if the player moves.
        Vector3 targetPosition = new Vector3(_player.transform.position.x, 
            _player.transform.position.y + 1f, _player.transform.position.z);

        while(true){

            if(AAAAHSTOP){
                AAAAHSTOP = false;
                break;
            }
            float distanceFromPlayer = Vector3.Distance(transform.position, targetPosition);
            if (distanceFromPlayer > 0.2f && distanceFromPlayer < 10f)
                returnable = true;

            if (distanceFromPlayer < 0.2f){
                Messenger.Broadcast("killed_player");
                targetEnemy.GetComponent<EnemyScript>().enemyType = 1; // once a tentacle gets given back to it, it gets reset and will try to kill you again

                Destroy(gameObject);
                break;
            }

            float step = 8f * power * Time.deltaTime;

            transform.position = Vector3.MoveTowards(transform.position, targetPosition, step);
            yield return new WaitForEndOfFrame();

        }

    }

}
