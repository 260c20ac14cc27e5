/*
 * Turns the Swing input into one of three actions: serving an unserved ball at the chosen enemy,
 * returning a ball already in play, or, with no ball or no target, choosing a target by raycast.
 * The target chosen here is passed to BallScript through setEnemy, and EnemyScript clears it when
 * that enemy dies. A serve also ends the camera's tossing view and sets the ball's
 * velocityMultiplier from the height the paddle moves to.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem;

public class PaddleScript : MonoBehaviour
{

    public Camera _cam;

    private CameraScript _cs;

    public Material _red;

    public GameObject targetEnemy; 

    public GameObject _player;

    // Start is called before the first frame update
    void Start()
    {
        _cs = _cam.GetComponent<CameraScript>();
    }

    private void OnSwing(InputValue value){
        StartCoroutine(SwingPaddle());
    }

    public IEnumerator SwingPaddle(){ 
        // A ball with no target falls through to targeting, so the player must aim at an enemy
        // before a swing can serve.
        if(GameObject.FindGameObjectWithTag("Ball") && targetEnemy != null){ // serve hit
            float timeUntilThere = 1f; 

            GameObject ball = GameObject.FindGameObjectWithTag("Ball");
            BallScript _bs = ball.GetComponent<BallScript>();

            if(!_bs.hasBeenServed){ // this means it needs to return a serve
                _bs.hasBeenServed = true;
                _bs.setEnemy(targetEnemy);

                // The paddle goes to x 0.6, z 1, at the height the ball is predicted to have 1/12
                // s from now.
                Vector3 target = new Vector3(0.6f, 
                    yPositionToHit(ball.transform.position.y, timeUntilThere/12, ball.GetComponent<Rigidbody>().velocity.y), 
                    timeUntilThere);
                transform.localPosition = new Vector3(target.x, target.y, 0f); 

                // The paddle snaps to the start height, then advances 0.2 in z per frame for five
                // frames before the final snap to the target.
                for(int i = 0; i < 5; i++){ // animate moving towards the position
                    transform.localPosition = new Vector3(transform.localPosition.x, transform.localPosition.y, transform.localPosition.z + 0.2f);
                    yield return new WaitForEndOfFrame(); 
                }

                _cs.tossing = false;
                transform.localPosition = target;
                // Must be set before serveHit, because the coroutine it starts reads the
                // multiplier once; for example, a target height of 0.886 gives 1.386.
                _bs.velocityMultiplier = target.y + 0.5f; // powerful hits through snapping the wrist at the end
            
                _bs.serveHit(transform.position);

                yield return new WaitForSeconds(timeUntilThere);
                transform.localPosition = new Vector3(0.6f, 0f, 0f);

            } else{ // if it's been hit, return hit
                // Passes the paddle's world position; BallScript ignores the hit until the ball is
                // returnable, while the broadcast still sets its stop flag.
                _bs.playerHit(transform.position);
                Messenger.Broadcast("return_hit");
            }

        } else { 
            RaycastHit hit;

            LayerMask enemyMask = LayerMask.GetMask("Enemy");

            // fire the ray from behind Klorb's head so it can target enemies close to him
            if (Physics.Raycast(new Vector3(_player.transform.position.x, 
                _player.transform.position.y - 0.4f, _player.transform.position.z), transform.TransformDirection(Vector3.forward) 
                , out hit, 30f, enemyMask)){
                
                // All enemies turn green and the hit one turns red, so only the current target is
                // highlighted.
                GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
                foreach(GameObject enemy in enemies){
                    enemy.GetComponent<Renderer>().material.color = Color.green;
                }
                GameObject targetedEnemy = hit.collider.gameObject;
                targetedEnemy.GetComponent<Renderer>().material.color = Color.red;
                targetEnemy = targetedEnemy;

                Messenger.Broadcast("target", 1);
                
            }

            Debug.DrawRay(transform.position, 
                transform.TransformDirection(Vector3.forward) * 1000, Color.white);

        }
    }

    private float yPositionToHit(float startingPosition, float time, float startingVelo){ //just uses kinematic equation to figure out where it needs to be at a given time
        // Constant-acceleration position with g = 9.8, minus 1.08; for example, start 2, velocity
        // 0 and time 1/12 give 2 − 0.034 − 1.08 ≈ 0.886.
        return startingPosition + (startingVelo * time) + (-4.9f * time * time) - 1.08f;
    }

    // Update is called once per frame
    void Update()
    {       
    }
}
