/*
 * Lets a necromancer robot send its dark balls toward a target, with the server deciding and the
 * clients following. The attack component first calls CheckCastDispatch, which stores the target
 * and starts a repeating CheckDispatch on the server. When range, cooldown, state and chance all
 * allow it, CheckDispatch stops the agent, sets the Cast behaviour, records where the target
 * stands and fires the dispatch animation. That animation's event, DispatchDarkBalls, plays the
 * sound wherever it runs. On the server it may also spawn one extra ball, then has every client
 * turn this robot's live balls toward the recorded position.
 */
using UnityEngine;
using UnityEngine.Networking;

public class AINecromancerDispatch : NetworkBehaviour
{
    // 派遣暗黑球的音效
    public AudioClip necromancerDispatchSound;
    // 暗黑球的预制体
    public GameObject darkBall;
    // 检查施放技能的间隔
    public float checkSkillInterval;
    // 派遣的最大距离
    public float dispatchMaxDistance;
    // 派遣的冷却时间
    public float dispatchInterval;
    // 施放技能的概率（0~10）
    public int castSkillProbability;

    // 音效组件
    AudioSource audioSource;
    // 网络动画组件
    NetworkAnimator networkAnimator;
    // AI 移动组件
    AIMotion aiMotion;
    // AI 状态效果组件
    AIEffect aiEffect;
    // AI 技能槽组件
    AISkill aiSkill;
    // 暗黑球被派往的位置
    Vector3 dispatchPosition;
    // 技能计时器
    float skillTimer;
    // 攻击目标
    GameObject targetSpot;

    // 初始化组件与计时器
    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        aiMotion = GetComponent<AIMotion>();
        aiEffect = GetComponent<AIEffect>();
        aiSkill = GetComponent<AISkill>();
        dispatchPosition = Vector3.zero;
        // Starting the timer at the full cooldown lets the first CheckDispatch pass its cooldown
        // test at once.
        skillTimer = dispatchInterval;
    }

    // 在服务器上累计技能计时
    [ServerCallback]
    void Update()
    {
        // Only the server advances this timer, and CheckDispatch sets it back to zero when a
        // dispatch starts.
        skillTimer += Time.deltaTime;
    }

    // 动画事件：把自己的暗黑球派往目标位置
    void DispatchDarkBalls()
    {
        // Clearing the trigger here stops it from firing the animation a second time after this
        // event.
        networkAnimator.animator.ResetTrigger("IsDispatching");

        audioSource.clip = necromancerDispatchSound;
        audioSource.Play();

        // Every instance playing the animation hears the sound, but only the server decides about
        // new balls and sends the RPC.
        if (!isServer)
            return;

        // The bool tells clients whether a new ball was spawned at the first live ball. When it
        // was, the RPC leaves that first ball on its course.
        RpcDispatchDarkBalls(dispatchPosition, CheckCreateNewDispatch(dispatchPosition));

        // Returns the robot from the Cast behaviour that CheckDispatch set to Attack.
        aiMotion.SetAIBehavior(AIBehavior.Attack);
    }

    // 在自己存活的暗黑球处按 1/n 的概率再生成一个飞向派遣位置的暗黑球
    bool CheckCreateNewDispatch(Vector3 dispatchPos)
    {
        // A ball is live when its particle system has particles, its owner is this robot's object
        // name and it has not expired. The first live ball gives the spawn point and heading. With
        // n live balls, Random.Range(0, n) == 0 holds with chance 1/n, so 3 live balls give a 1/3
        // chance. With no live ball, nothing spawns and the method returns false.
        GameObject[] balls = GameObject.FindGameObjectsWithTag("DarkBall");
        int activeBallNumber = 0;
        Vector3 selectedActiveBallPos = Vector3.zero;
        Vector3 selectedActiveBallLookAt = Vector3.zero;

        for (int i = 0; i < balls.Length; ++i)
        {
            ParticleSystem ballEffect = balls[i].GetComponent<ParticleSystem>();

            if (ballEffect.particleCount == 0)
                continue;

            DarkBall ballCtrl = balls[i].GetComponent<DarkBall>();

            if (ballCtrl.GetOwner() != transform.name)
                continue;

            if (ballCtrl.CheckExpired())
                continue;

            // The array is sized to the current particle count so that GetParticles fills it.
            // Particle 0, turned into world space, stands for where the ball is.
            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ballEffect.particleCount];
            ballEffect.GetParticles(particles);
            Vector3 currentBallPos = ballEffect.transform.TransformPoint(particles[0].position);
            Vector3 currentBallLookAt = dispatchPos - currentBallPos;
            // Flattening the direction keeps the LookRotation level, so balls turn only around the
            // vertical axis.
            currentBallLookAt.y = 0.0f;

            activeBallNumber++;

            if (activeBallNumber == 1)
            {
                selectedActiveBallPos = currentBallPos;
                selectedActiveBallLookAt = currentBallLookAt;
            }
        }

        if (activeBallNumber > 0 && Random.Range(0, activeBallNumber) == 0)
        {
            GameObject dispatchBall = Instantiate(darkBall, selectedActiveBallPos, Quaternion.LookRotation(selectedActiveBallLookAt)) as GameObject;
            DarkBall ballCtrl = dispatchBall.GetComponent<DarkBall>();

            // Naming this robot as owner lets later scans here and in the RPC find the new ball.
            ballCtrl.SetOwner(transform.name);
            NetworkServer.Spawn(dispatchBall);

            return true;
        }

        return false;
    }

    // 在所有客户端把自己存活的暗黑球从当前位置转向派遣位置
    [ClientRpc]
    void RpcDispatchDarkBalls(Vector3 dispatchPos, bool newDispatch)
    {
        // Every client repeats the server's live-ball filter. When a new ball was spawned, the
        // first live ball found is skipped and only the rest are turned.
        bool newDispatchCreated = newDispatch;
        GameObject[] balls = GameObject.FindGameObjectsWithTag("DarkBall");

        for (int i = 0; i < balls.Length; ++i)
        {
            ParticleSystem ballEffect = balls[i].GetComponent<ParticleSystem>();

            if (ballEffect.particleCount == 0)
                continue;

            DarkBall ballCtrl = balls[i].GetComponent<DarkBall>();

            if (ballCtrl.GetOwner() != transform.name)
                continue;

            if (ballCtrl.CheckExpired())
                continue;

            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ballEffect.particleCount];
            ballEffect.GetParticles(particles);
            Vector3 currentBallPos = ballEffect.transform.TransformPoint(particles[0].position);
            Vector3 currentBallLookAt = dispatchPos - currentBallPos;
            currentBallLookAt.y = 0.0f;

            if (newDispatchCreated)
            {
                newDispatchCreated = false;
                continue;
            }

            // Each ball's transform is moved to its particle's current world position and turned
            // toward the dispatch point. A playing ball is switched off first and switched back on
            // after the move.
            if (ballEffect.isPlaying)
                balls[i].SetActive(false);

            balls[i].transform.position = currentBallPos;
            balls[i].transform.rotation = Quaternion.LookRotation(currentBallLookAt);
            balls[i].SetActive(true);
        }
    }

    // 由 AINecromancerAttack 调用，开始定期检查派遣
    public void CheckCastDispatch(GameObject spotGO)
    {
        targetSpot = spotGO;

        // The IsInvoking guard means repeated calls only replace the target and never stack a
        // second repeating check.
        if (!IsInvoking("CheckDispatch"))
            InvokeRepeating("CheckDispatch", checkSkillInterval, checkSkillInterval);
    }

    // 定期检查是否施放派遣
    void CheckDispatch()
    {
        // Death, an occupied skill slot or a return to patrolling stop the repeating check for
        // good. Only a new CheckCastDispatch call starts it again.
        if (aiEffect.CheckDead() || aiSkill.GetSkillSlot() != Constants.SKILL_SLOT_ZERO || aiMotion.GetAIBehavior() == AIBehavior.Patrol)
        {
            if (IsInvoking("CheckDispatch"))
                CancelInvoke("CheckDispatch");

            return;
        }

        // These cases skip only this tick and leave the repeat running. Random.Range(0, 10)
        // returns 0 to 9, so a probability of 3 passes 30% of the time, 0 never passes and 10
        // always passes.
        if (aiMotion.GetAIBehavior() == AIBehavior.Cast ||
            aiMotion.GetAIBehavior() == AIBehavior.Flee ||
            skillTimer < dispatchInterval ||
            aiEffect.CheckTremble() ||
            aiEffect.CheckStun() ||
            Random.Range(0, 10) >= castSkillProbability)
            return;

        Vector3 attackDirection = targetSpot.transform.position - transform.position;

        // Squared lengths are compared to avoid a square root, so a maximum distance of 8 means a
        // squared distance below 64.
        if (attackDirection.sqrMagnitude < dispatchMaxDistance * dispatchMaxDistance)
        {
            skillTimer = 0.0f;
            aiMotion.StopNavMeshAgent();
            aiMotion.SetAIBehavior(AIBehavior.Cast);
            networkAnimator.SetTrigger("IsDispatching");
            // Storing the position now makes the balls head to where the target stood when casting
            // began, not where it is when the animation event fires.
            dispatchPosition = targetSpot.transform.position;
        }
    }
}
