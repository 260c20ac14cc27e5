/*
 * Runs the game headless through Host and checks it in two ways: by the text it writes to the
 * console, and by live objects that Engine.objects finds by name. The constructor sends Console
 * output into one StringWriter and calls Host.Start. Play then hands each command line to Host.Do
 * and returns everything logged so far, which includes scene markers in brackets, "+ name" and "-
 * name" lines, and tutorial messages. Console.SetOut affects the whole process, and Host, Engine,
 * Messenger and PlayerPrefs are all reached statically, so the assembly attribute makes the tests
 * run one at a time.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game at the menu, as the start command does, and types commands into it.
public class GameTests
{
    /// <summary>
    /// The log is never cleared, even when a test calls Host.Start again. Later checks therefore
    /// split on "[Stage2Scene]" to look only at the text after a scene marker.
    /// </summary>
    readonly StringWriter output = new StringWriter();

    public GameTests()
    {
        // Output is redirected before Host.Start, so the menu's startup text is captured. The
        // first test relies on this when it calls Play() with no commands.
        Console.SetOut(output);
        Host.Start();
    }

    string Play(params string[] lines)
    {
        foreach (var line in lines) Host.Do(line);
        // This returns the whole log since construction, so a Contains check can also match text
        // from earlier commands.
        return output.ToString();
    }

    /// <summary>
    /// Returns null when no object has the name, which is what Gone tests for. If two objects share
    /// a name, the first one in Engine.objects wins.
    /// </summary>
    static GameObject Find(string name) => Engine.objects.FirstOrDefault(o => o.name == name);
    static Vector3 At(string name) => Find(name).transform.position;

    // Turns the player to face the object: the mouse turns half a degree a unit.
    void Aim(string name)
    {
        var player = Find("Player").transform;
        var to = At(name) - player.position;
        // Atan2(x, z) gives the heading from +z toward +x in degrees. For example, a target
        // straight along +x gives 90.
        float yaw = MathF.Atan2(to.x, to.z) * 180f / MathF.PI;
        // LerpAngle with t = 1 reduces the difference to the shortest signed turn. For example, a
        // target yaw of 90 and a player yaw of 300 give -210, which becomes 150, so the command is
        // "turn 300". Invariant formatting keeps a dot as the decimal separator whatever the
        // culture.
        Play(FormattableString.Invariant($"turn {2f * Mathf.LerpAngle(0f, yaw - player.localEulerAngles.y, 1f)}"));
    }

    void Until(Func<bool> done, int frames = 900)
    {
        // The condition is checked before every single-frame wait, so the loop stops on the first
        // frame it holds. With frames = 0 it only asserts.
        for (int i = 0; i < frames && !done(); i++) Play("wait 1");
        // When the frame budget runs out, the assertion fails the test.
        Assert.True(done());
    }

    bool Gone(string name) => Find(name) == null;
    /// <summary>
    /// Measures from a point one unit above the player's origin, not from the origin itself.
    /// </summary>
    float BallToPlayer() => Vector3.Distance(At("Ball(Clone)"), At("Player") + new Vector3(0f, 1f, 0f));

    // From the start of stage 2: forward, right to the second key, then left to the first.
    static readonly string[] Keys = { "move 0 1", "wait 59", "move 1 0", "wait 59", "move -1 0", "wait 119", "move 0 0" };

    [Fact]
    public void MenuShowsBestScoresAndItsButtonsOpenTheLevelsOrQuit()
    {
        Assert.Contains("Tutorial best: 0\nStage 2 best: 0\n", Play());
        Assert.Contains("[TutorialScene]", Play("click tutorial"));
        // Calling Host.Start returns to the menu without clearing the captured log.
        Host.Start();
        Assert.Contains("[Stage2Scene]", Play("click stage2"));
        Host.Start();
        Play("click quit");
        Assert.True(Application.quitting);
    }

    [Fact]
    public void MoveWalksShiftRunsMouseTurnsAndTheReticuleIsDrawn()
    {
        Play("click tutorial", "move 0 1", "wait 59");
        // The player starts facing -x, so 59 frames of walking forward move it to x = -5.
        Assert.Equal(-5f, At("Player").x, 2);
        Assert.Contains("Tutorial: Good! If you look to your right", output.ToString());
        Play("run on", "wait 59", "move 0 0", "turn 60");
        // Running for the same number of frames covers 10 units rather than 5, taking x from -5 to
        // -15. Turning 60 units at half a degree each adds 30 to the starting yaw of 270, giving
        // 300.
        Assert.Equal(-15f, At("Player").x, 2);
        Assert.Equal(300f, Find("Player").transform.localEulerAngles.y, 2);
        Assert.Contains("reticule at (945, 525)", Play("show"));
    }

    [Fact]
    public void TossThrowsOneBallTheCameraFollowsAndThePlayerWaitsASecond()
    {
        // The second toss adds no ball. During these 50 frames the move command leaves the player
        // at x = 0.
        Assert.Contains("+ Ball(Clone)\n", Play("click tutorial", "toss", "toss", "move 0 1", "wait 50"));
        Assert.Single(GameObject.FindGameObjectsWithTag("Ball"));
        Assert.Equal(0f, At("Player").x, 2);
        // A pitch between 270 and 350 means the head is tilted up toward the ball.
        Assert.InRange(Find("Head").transform.localEulerAngles.x, 270f, 350f);
        Play("wait 15");
        // After 15 more frames the held move finally takes effect.
        Assert.True(At("Player").x < -0.1f);
        Until(() => Gone("Ball(Clone)"), 20);
        Assert.Contains("- Ball(Clone)\n", output.ToString());
    }

    [Fact]
    public void SwingWithNoBallTargetsTheEnemyStraightAhead()
    {
        // Turning 180 units is 90 degrees, which faces the enemies.
        var shown = Play("click tutorial", "turn 180", "swing", "show");
        Assert.Contains("Tutorial: That enemy is now targeted.", shown);
        Assert.Contains("Zombie 3 (red) on screen", shown);
        Assert.Contains("Zombie 2 (green) on screen", shown);
        Assert.Contains("Zombie 4 (green) on screen", shown);
        Assert.Same(Find("Zombie 3"), Find("Paddle").GetComponent<PaddleScript>().targetEnemy);
    }

    [Fact]
    public void AHighServeTurnsTheBallRedAndSendsItByTheFloorToTheTarget()
    {
        // Waiting 25 frames after the toss before swinging gives a serve late in the toss. The
        // next test waits 3 frames for an early one.
        Play("click tutorial", "turn 180", "swing", "toss", "wait 25", "swing", "wait 5");
        var ball = Find("Ball(Clone)");
        var script = ball.GetComponent<BallScript>();
        Assert.True(script.hasBeenServed);
        // The multiplier equals the paddle's local height plus 0.5.
        Assert.Equal(Find("Paddle").transform.localPosition.y + 0.5f, script.velocityMultiplier, 4);
        Assert.Equal("red", ball.GetComponent<Renderer>().material.name);
        float lowest = 9f;
        Until(() => { if (Find("Ball(Clone)") != null) lowest = Math.Min(lowest, At("Ball(Clone)").y); return Gone("Zombie 3"); }, 120);
        // The lowest height the ball reaches is 0, so it travels along the floor.
        Assert.Equal(0f, lowest, 2);
        // The zombie is removed before the ball, in this order in the log.
        Assert.Contains("- Zombie 3\n- Ball(Clone)\n", output.ToString());
    }

    [Fact]
    public void AZombieHitDiesForTenTimesTheMultiplierInPoints()
    {
        int points = 0;
        Messenger.AddListener<int>("score_change", p => points += p);
        Play("click tutorial", "turn 180", "swing", "toss", "wait 3", "swing", "wait 5");
        var ball = Find("Ball(Clone)");
        float multiplier = ball.GetComponent<BallScript>().velocityMultiplier;
        // After the early serve the material name is still null, so the ball did not turn red.
        Assert.Null(ball.GetComponent<Renderer>().material.name);
        Until(() => Gone("Zombie 3"), 120);
        // The score is the floor of ten times the multiplier. For example, a multiplier of 1.37
        // scores 13.
        Assert.Equal(Mathf.FloorToInt(multiplier * 10), points);
        Assert.Contains("Tutorial: If you hit the ball at the top of its arc", output.ToString());
    }

    // Targets what the player faces, tosses and serves at it.
    void Serve() => Play("swing", "toss", "wait 12", "swing");

    // Serves at the tutorial's enemy with a paddle, until it hits the ball back.
    void ServeUntilReturned()
    {
        Serve();
        // Zombie 6's enemyType reading 0 is what this wait treats as the ball having been
        // returned.
        Until(() => Find("Zombie 6").GetComponent<EnemyScript>().enemyType == 0, 300);
    }

    void SwingBackWhenClose()
    {
        Until(() => BallToPlayer() < 4f, 300);
        Play("swing");
        Until(() => Gone("Zombie 6"), 300);
    }

    // The tutorial's gate is opened by hand here, so that the enemy with a paddle can come out.
    void ServeAtTheEnemyWithAPaddle()
    {
        Play("click tutorial");
        Find("Gate").SetActive(false);
        // Turning 360 units is 180 degrees, which faces back toward the enemy with a paddle.
        Play("turn 360");
        ServeUntilReturned();
    }

    [Fact]
    public void AReturnedBallSwungAtCloseGoesBackAndKillsTheEnemy()
    {
        ServeAtTheEnemyWithAPaddle();
        SwingBackWhenClose();
        Assert.Contains("- Zombie 6", output.ToString());
    }

    [Fact]
    public void ASwingBeforeTheReturnedBallIsWithinTenUnitsIsIgnored()
    {
        ServeAtTheEnemyWithAPaddle();
        // Straight after the return, the ball is still more than 10 units from the player.
        Assert.True(BallToPlayer() > 10f);
        Play("swing", "wait 120");
        Assert.NotNull(Find("Zombie 6"));
        // The ball ends far from Zombie 6, so the early swing did not send it back.
        Assert.True(Vector3.Distance(At("Ball(Clone)"), At("Zombie 6")) > 5f);
    }

    [Fact]
    public void GettingHitIsForgivenInTheTutorialAndEndsStageTwo()
    {
        ServeAtTheEnemyWithAPaddle();
        Until(() => Gone("Ball(Clone)"), 300);
        Assert.Contains("Tutorial: Normally that would have killed you", output.ToString());
        // Once the ball is gone, Zombie 6's enemyType reads 1 again.
        Assert.Equal(1, Find("Zombie 6").GetComponent<EnemyScript>().enemyType);

        Host.Start();
        Play("click stage2", "move 1 0");
        Until(() => Find("You died").activeSelf, 300);
        Assert.Contains("You died: you died\nReturn: Returning to menu in 3\n", output.ToString());
        // Index 1 is the text after the first "[Stage2Scene]", so only this run is checked. The
        // menu appears between 178 and 180 frames after the death text.
        Assert.DoesNotContain("[MenuScene]", Play("wait 178").Split("[Stage2Scene]")[1]);
        Assert.Contains("[MenuScene]", Play("wait 2").Split("[Stage2Scene]")[1]);
    }

    [Fact]
    public void EnemiesChaseWhatTheySeeAndTheRusherOnlyWhenOffScreen()
    {
        Play("click stage2", "wait 60");
        // After 60 frames both enemies are still at these exact positions.
        Assert.Equal(new Vector3(6f, 1f, 32f), At("Zombie 2"));
        Assert.Equal(new Vector3(4f, 1f, -22f), At("Zombie 4"));

        // Facing back, the player steps out from behind the wall: the rusher is on screen.
        Play("turn 360", "move -1 0", "wait 110", "move 0 0");
        var rusher = At("Zombie 3");
        var chaser = At("Zombie 4");
        Play("wait 30");
        Assert.Equal(rusher, At("Zombie 3"));
        // While on screen the rusher stays where it is, and the chaser covers exactly 1 unit in 30
        // frames.
        Assert.Equal(1f, Vector3.Distance(chaser, At("Zombie 4")), 2);

        // Back behind the wall, the chaser heads for where it last saw the player.
        Play("move 1 0", "wait 90", "move 0 0");
        chaser = At("Zombie 4");
        Play("wait 10");
        // The chaser moves toward +x even though the player is at a smaller x.
        Assert.True(At("Zombie 4").x > chaser.x && At("Player").x < chaser.x);

        Host.Start();
        Play("click stage2", "move 1 0", "wait 100", "move 0 0", "wait 6");
        // With the player out of its view, the rusher has moved more than 3 units away from this
        // point.
        Assert.True(Vector3.Distance(new Vector3(0f, 1f, -20f), At("Zombie 3")) > 3f);
    }

    [Fact]
    public void TheSecondKeyOpensTheGate()
    {
        // Take(4) plays only the forward and right legs, and Prepend puts the scene click first.
        var played = Play(Keys.Take(4).Prepend("click stage2").ToArray());
        Assert.Contains("- Key 2\n", played);
        Assert.DoesNotContain("- Gate", played);
        // The last three commands go left to the first key, and only then does the gate go.
        Assert.Contains("- Key 1\n- Gate\n", Play(Keys.Skip(4).ToArray()));
    }

    [Fact]
    public void FinishingStageTwoScoresStoresTheBestAndReturnsToTheMenu()
    {
        Play("click stage2");
        Play(Keys);
        Aim("Zombie 2");
        Serve();
        Until(() => Gone("Zombie 2"), 120);
        Aim("Goal");
        var end = Play("run on", "move 0 1", "wait 150");
        // A base of 21 with a 2x multiplier gives 42, which becomes the new best.
        Assert.Contains("Score: Base Score: 21\nMultiplier: 2x\nFinal Score: 42\nReturn: Returning to menu in 5\n", end);
        Until(() => Find("Menu") != null, 300);
        Assert.Contains("Return: Returning to menu in 1\n[MenuScene]\nTutorial best: 0\nStage 2 best: 42\n", output.ToString());
    }

    [Fact]
    public void ASlowRunGetsNoBonusAndDoesNotBeatTheBest()
    {
        // The stored best of 50 must survive. The 5400-frame wait makes the run slow.
        PlayerPrefs.SetInt("stage2_score", 50);
        Play("click stage2", "wait 5400");
        Play(Keys);
        Aim("Goal");
        var end = Play("run on", "move 0 1", "wait 150");
        Assert.Contains("Score: Base Score: 0\nMultiplier: 1x\nFinal Score: 0\n", end);
        Until(() => Find("Menu") != null, 300);
        // A final score of 0 does not replace the stored 50.
        Assert.Contains("Stage 2 best: 50\n", output.ToString().Split("[Stage2Scene]")[1]);
    }

    [Fact]
    public void TheRusherExplodesClearingEnemiesWithinEightAndDoublingForEach()
    {
        int points = 0;
        Messenger.AddListener<int>("score_change", p => points += p);
        Play("click stage2", "turn 360", "move -1 0", "wait 110", "move 0 0");
        Aim("Zombie 3");
        Serve();
        Play("wait 5");
        float multiplier = Find("Ball(Clone)").GetComponent<BallScript>().velocityMultiplier;
        Until(() => Find("Explosion(Clone)") != null, 120);
        // Zombie 4 is within 8 units of the rusher when the explosion appears.
        Assert.True(Vector3.Distance(At("Zombie 3"), At("Zombie 4")) <= 8f);
        Until(() => Gone("Explosion(Clone)"), 70);
        Assert.True(Gone("Zombie 3") && Gone("Zombie 4"));
        // Both enemies die, and the expected total is four times one hit's score, which is one
        // doubling for each enemy caught.
        Assert.Equal(Mathf.FloorToInt(multiplier * 10) * 4, points);
    }

    [Fact]
    public void TheTutorialTextFollowsTheTasksAndTheCubeOpensTheWay()
    {
        Play("click tutorial", "move 0 1", "move 0 0");
        for (int i = 1; i <= 5; i++)
        {
            Aim("Zombie " + i);
            Serve();
            // Until calls the lambda before the loop changes i, so each wait checks the current
            // zombie.
            Until(() => Gone("Zombie " + i), 120);
        }
        Assert.Contains("Tutorial: Good work! I've opened up the path behind you.", output.ToString());
        Assert.True(Find("Gate").activeSelf);
        Aim("Tutorial Cube");
        Aim("Zombie 6");
        // Aiming at the cube and then at Zombie 6 leaves the gate inactive.
        Assert.False(Find("Gate").activeSelf);
        Assert.Contains("Tutorial: Enemies with paddles will hit the ball back at you.", output.ToString());
        Assert.Equal(new Vector3(20f, 2.5f, 3f), At("Tutorial Cube"));

        ServeUntilReturned();
        SwingBackWhenClose();
        Assert.Contains("Tutorial: Nice shot!", output.ToString());
        Aim("Tutorial Cube");
        Play("turn 360");
        Assert.Contains("Tutorial: Real enemies will chase you when you're in sight.", output.ToString());
        Assert.Equal(new Vector3(46f, 2.5f, 0f), At("Tutorial Cube"));

        Aim("Goal");
        Play("run on", "move 0 1");
        Until(() => Find("Menu") != null, 900);
        // The back-reference \1 makes the tutorial's best equal to the final score logged earlier.
        Assert.Matches(@"Multiplier: 2x\nFinal Score: (\d+)\n(.|\n)*\[MenuScene\]\nTutorial best: \1\n", output.ToString());
    }

    [Fact]
    public void ListenersAreTypedByNameAndTheMessengerOutlivesScenesUntilDisabled()
    {
        int got = 0;
        Callback<int> add = n => got += n;
        Messenger.AddListener("e", add);
        Messenger.AddListener<float>("e", f => got += 100);
        // Only the int listener receives an int broadcast. Broadcasting a name that has no
        // listeners does nothing here.
        Messenger.Broadcast("e", 2);
        Messenger.Broadcast("nobody", 2);
        Assert.Equal(2, got);
        Messenger.RemoveListener("e", add);
        Messenger.Broadcast("e", 2);
        Messenger.Broadcast("e", 1f);
        // After the int listener is removed, the int broadcast adds nothing and the float
        // broadcast adds 100, taking the total from 2 to 102.
        Assert.Equal(102, got);

        Play("click tutorial");
        var keeper = Find("Messenger");
        Assert.NotNull(keeper);
        // Once the "Messenger" object is disabled, the float listener no longer fires and the
        // total stays at 102.
        keeper.SetActive(false);
        Messenger.Broadcast("e", 1f);
        Assert.Equal(102, got);
    }
}
