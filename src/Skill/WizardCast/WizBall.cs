/*
 * Runs a particle-driven projectile whose collider follows its first particle, while only the
 * server resolves hits. A hit is first offered to a warrior counter; if the counter accepts it,
 * ownership passes to the countering object and every client moves and turns the ball around at
 * the hit point. Otherwise the ball damages a player or AI, subject to gargoyle damage changes and
 * blocking, credits the owner on a kill, or expires a totem, duplicate or guard. Clients then play
 * the hit sound and remove the ball after destroyDelay.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizBall : NetworkBehaviour
{
    public int hitDamage;
    public float collideOffset;
    public float destroyDelay;

    private AudioSource audioSource;
    private ParticleSystem wizBallEffect;
    private SphereCollider sphereCollider;
    private ParticleSystem.Particle[] wizBallParticles;
    private string owner;
    private bool isExpired;
    private bool isCountered;

    public override void PreStartClient()
    {
        audioSource = GetComponent<AudioSource>();
        wizBallEffect = GetComponent<ParticleSystem>();
        sphereCollider = GetComponent<SphereCollider>();
        isExpired = false;
        isCountered = false;
        // The object lives as long as one particle plus destroyDelay, even if it never hits
        // anything.
        Destroy(gameObject, wizBallEffect.startLifetime + destroyDelay);
    }

    void Start()
    {
        wizBallParticles = new ParticleSystem.Particle[1];
    }

    void Update()
    {
        // GetParticles copies at most one particle into the buffer and returns the count; with
        // none alive, the collider stays where it was.
        if (wizBallEffect.GetParticles(wizBallParticles) == 0)
            return;

        sphereCollider.center = wizBallParticles[0].position;
    }

    void OnTriggerEnter(Collider other)
    {
        if (!isServer)
            return;

        if (other.isTrigger)
            return;

        if (wizBallParticles.Length == 0)
            return;

        // After an ordinary hit the ball ignores further contacts, but after a counter it may hit
        // again.
        if (isExpired && !isCountered)
            return;

        // A counter rewrites owner, so a reflected ball cannot hit the object that sent it back.
        if (other.name == owner)
            return;

        if (other.name == "Arrow(Clone)" || other.name == "VenomousArrow(Clone)" || other.name == "Dart(Clone)" || other.name == "Sling(Clone)" || other.name == "WoodArrow(Clone)" || other.name == "IceSpike(Clone)")
            return;

        isExpired = true;
        isCountered = false;
        Vector3 direction = transform.forward * collideOffset;
        // The hit point is the particle's world position pulled back collideOffset along the
        // ball's forward axis; for example, an offset of 0.5 moves it half a unit back toward
        // where the ball came from.
        Vector3 pos = transform.TransformPoint(wizBallParticles[0].position) - direction;
        WarriorCounter counter = other.GetComponent<WarriorCounter>();
        AIWarriorCounter aiCounter = other.GetComponent<AIWarriorCounter>();

        // Setting isCountered re-arms the ball, and later kills credit the counterer through
        // owner.
        if ((counter != null && counter.CheckCounter(pos)) || (aiCounter != null && aiCounter.CheckCounter(pos)))
        {
            isCountered = true;
            owner = other.name;
            RpcCounter(pos, other.name);
        }
        else
        {
            PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
            AIHealth aiHealth = other.GetComponent<AIHealth>();
            WarriorBlock block = other.GetComponent<WarriorBlock>();
            int damage = hitDamage;
            GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>();
            AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>();

            // Gargoyle evolve components may replace hitDamage, and the player version wins if
            // both exist.
            if (gargoyleEvolve != null)
                damage = gargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
            else if (aiGargoyleEvolve != null)
                damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);

            if (playerHealth != null)
            {
                // A block at the hit point cancels the damage, but the ball is still consumed
                // below.
                if (block == null || !block.CheckBlocking(pos))
                {
                    if (playerHealth.TakeDamage(damage))
                        CheckAddKill();
                }
            }
            else if (aiHealth != null)
            {
                if (block == null || !block.CheckBlocking(pos))
                {
                    if (aiHealth.TakeDamage(damage))
                        CheckAddKill();
                }
            }
            else if (other.GetComponent<QuakeTotem>() != null)
                other.GetComponent<QuakeTotem>().SetExpired();

            else if (other.GetComponent<FireTotem>() != null)
                other.GetComponent<FireTotem>().SetExpired();

            else if (other.GetComponent<ShockTotem>() != null)
                other.GetComponent<ShockTotem>().SetExpired();

            else if (other.GetComponent<JokerDuplication>() != null)
                other.GetComponent<JokerDuplication>().SetExpired();

            else if (other.GetComponent<PlantGuard>() != null)
                other.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);

            else if (other.GetComponent<WolfGuard>() != null)
                other.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);

            else if (other.GetComponent<BearGuard>() != null)
                other.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);

            RpcTriggerEnter();
        }
    }

    [ClientRpc]
    void RpcCounter(Vector3 point, string name)
    {
        if (wizBallEffect.isPlaying)
        {
            wizBallEffect.Clear();
            gameObject.SetActive(false);
        }

        transform.position = point;
        // Turning to face the opposite of the current forward reverses the ball's path.
        transform.rotation = Quaternion.LookRotation(-transform.forward);
        sphereCollider.center = Vector3.zero;
        gameObject.SetActive(true);
    }

    [ClientRpc]
    void RpcTriggerEnter()
    {
        audioSource.Play();
        wizBallEffect.Clear();
        Destroy(gameObject, destroyDelay);
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    void CheckAddKill()
    {
        // Kill credit goes to the object found by owner's name, preferring PlayerScore over
        // AIScore; nothing happens if no object has that name.
        if (owner != string.Empty)
        {
            GameObject shooter = GameObject.Find(owner);

            if (shooter == null)
                return;

            PlayerScore playerScore = shooter.GetComponent<PlayerScore>();
            AIScore aiScore = shooter.GetComponent<AIScore>();

            if (playerScore != null)
                playerScore.AddKill();
            else if (aiScore != null)
                aiScore.AddKill();
        }
    }
}
