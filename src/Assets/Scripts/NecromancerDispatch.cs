/*
 * Sends an owner's dark balls toward a point across the network. SetDispatch with a time of
 * exactly 0 stores the point and fires the dispatch trigger. DispatchDarkBalls resets the trigger,
 * plays the sound, and has the local player send the stored point to the server. The server may
 * spawn one extra ball and tells all clients, which re-aim each of this owner's active balls at
 * the point.
 */
using UnityEngine;
using UnityEngine.Networking;

public class NecromancerDispatch : NetworkBehaviour
{
    public AudioClip necromancerDispatchSound;
    public GameObject darkBall;

    private AudioSource audioSource;
    private NetworkAnimator networkAnimator;
    /// <summary>
    /// Point set by SetDispatch and read when DispatchDarkBalls sends the command; it starts at the
    /// origin.
    /// </summary>
    private Vector3 dispatchPosition;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        networkAnimator = GetComponent<NetworkAnimator>();
        dispatchPosition = Vector3.zero;
    }

    private void DispatchDarkBalls()
    {
        networkAnimator.animator.ResetTrigger("IsDispatching");
        audioSource.clip = this.necromancerDispatchSound;
        audioSource.Play();

        if (isLocalPlayer)
        {
            CmdDispatchDarkBalls(dispatchPosition);
        }
    }

    /// <summary>
    /// Runs on the server; the spawn decision travels to clients along with the point.
    /// </summary>
    [Command]
    void CmdDispatchDarkBalls(Vector3 dispatchPos)
    {
        RpcDispatchDarkBalls(dispatchPos, CheckCreateNewDispatch(dispatchPos));
    }

    /// <summary>
    /// A ball counts as active when its particle system has particles, this object's name is its
    /// owner, and it is not expired; its position is the world position of its first particle. With
    /// n active balls, a new ball is spawned at the first one's position with a chance of 1 in n,
    /// since Random.Range(0, n) on ints yields 0 to n-1. For example, 4 balls give 25%, and with no
    /// balls nothing is spawned.
    /// </summary>
    bool CheckCreateNewDispatch(Vector3 dispatchPos)
    {
        GameObject[] balls = GameObject.FindGameObjectsWithTag("DarkBall");
        int activeBallNumber = 0;
        Vector3 selectedActiveBallPos = Vector3.zero;
        Vector3 selectedActiveBallLookAt = Vector3.zero;

        for (int i = 0; i < balls.Length; ++i)
        {
            ParticleSystem ballEffect = balls[i].GetComponent<ParticleSystem>();

            if (ballEffect.particleCount == 0) // Destroyed ball
            {
                continue;
            }

            DarkBall ballCtrl = balls[i].GetComponent<DarkBall>();

            if (ballCtrl.GetOwner() != transform.name) // Not owner ball
            {
                continue;
            }

            if (ballCtrl.CheckExpired()) // Expired ball
            {
                continue;
            }

            ParticleSystem.Particle[] particles = new ParticleSystem.Particle[ballEffect.particleCount];
            ballEffect.GetParticles(particles);
            Vector3 currentBallPos = ballEffect.transform.TransformPoint(particles[0].position);
            Vector3 currentBallLookAt = dispatchPos - currentBallPos;
            // Height is dropped so the ball faces the point horizontally.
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

            ballCtrl.SetOwner(transform.name);
            NetworkServer.Spawn(dispatchBall);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Runs on every client. Each active ball owned by this object is moved to its first particle's
    /// position and turned toward the point; when the server spawned a new ball, the first active
    /// ball found is left as it is.
    /// </summary>
    [ClientRpc]
    void RpcDispatchDarkBalls(Vector3 dispatchPos, bool newDispatch)
    {
        bool newDispatchCreated = newDispatch;
        GameObject[] balls = GameObject.FindGameObjectsWithTag("DarkBall");

        for (int i = 0; i < balls.Length; ++i)
        {
            ParticleSystem ballEffect = balls[i].GetComponent<ParticleSystem>();

            if (ballEffect.particleCount == 0) // Destroyed ball
            {
                continue;
            }

            DarkBall ballCtrl = balls[i].GetComponent<DarkBall>();

            if (ballCtrl.GetOwner() != transform.name) // Not owner ball
            {
                continue;
            }

            if (ballCtrl.CheckExpired()) // Expired ball
            {
                continue;
            }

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

            // A playing ball is deactivated first, so the SetActive(true) below reactivates it at
            // the new position and rotation.
            if (ballEffect.isPlaying)
            {
                balls[i].SetActive(false);
            }

            balls[i].transform.position = currentBallPos;
            balls[i].transform.rotation = Quaternion.LookRotation(currentBallLookAt);
            balls[i].SetActive(true);
        }
    }

    private void Animating()
    {
        networkAnimator.SetTrigger("IsDispatching");
    }

    public void SetDispatch(float dispatchTm, Vector3 dispatchPos)
    {
        if (dispatchTm == 0.0f)
        {
            Animating();
            dispatchPosition = dispatchPos;
        }
    }
}
