/*
 * Runs a spell made of several ward objects that follow their caster while spinning. SetWizWard
 * sends an RPC that records how many wards are active, lights them and looks up the caster by
 * name. Each frame, Update eases the object toward the caster and eases each active ward into a
 * formation chosen by that count. Child triggers report contacts to SetTriggerEnter, which on the
 * server spends the ward once, applies its effect and tells every client to switch that ward off.
 * The object destroys itself after lifeTime seconds.
 */
using UnityEngine;
using UnityEngine.Networking;

public class WizWard : NetworkBehaviour
{
    /// <summary>
    /// Ward objects indexed by slot; the order sent by each WizWardTrigger uses the same index.
    /// </summary>
    public GameObject[] wizWards;
    /// <summary>
    /// Formation targets: AB serves one or two active wards, C three, D four and E five; each needs
    /// at least as many entries as the count it serves.
    /// </summary>
    public Transform[] basicPointsAB;
    public Transform[] basicPointsC;
    public Transform[] basicPointsD;
    public Transform[] basicPointsE;
    public float lifeTime;
    public float rotateSpeed;
    public float smoothRateA;
    public float smoothRateB;
    public int hitDamage;

    private Transform ownerTransform;
    /// <summary>
    /// Caster name, compared with the hit object's name so a ward ignores its caster, and later
    /// used to find the caster for kill credit.
    /// </summary>
    private string owner;
    private int number;
    private bool[] isExpireds;
    private Vector3 velocity;
    /// <summary>
    /// SmoothDamp keeps its running velocity per ward here, so each ward must reuse its own slot
    /// across frames.
    /// </summary>
    private Vector3[] velocities;

    public override void PreStartClient()
    {
        isExpireds = new bool[wizWards.Length];
        velocities = new Vector3[wizWards.Length];

        for (int i = 0; i < isExpireds.Length; i++)
        {
            isExpireds[i] = false;
        }

        Destroy(gameObject, lifeTime);
    }

    private void Update()
    {
        if (ownerTransform != null)
        {
            // Smooth time is smoothRateA scaled by frame time; ownerTransform stays null if the
            // caster was never found, and then the object does not follow.
            transform.position = Vector3.SmoothDamp(transform.position, ownerTransform.position,
                ref velocity, smoothRateA * Time.deltaTime);
        }

        transform.Rotate(transform.up * rotateSpeed * Time.deltaTime); 

        // Only the first number wards move; a count above five matches no branch and leaves them
        // in place.
        for (int i = 0; i < number; i++)
        {
            if (number < 3)
            {
                wizWards[i].transform.position = Vector3.SmoothDamp(wizWards[i].transform.position,
                    basicPointsAB[i].position, ref velocities[i], smoothRateB * Time.deltaTime);
            }
            else if (number == 3)
            {
                wizWards[i].transform.position = Vector3.SmoothDamp(wizWards[i].transform.position,
                    basicPointsC[i].position, ref velocities[i], smoothRateB * Time.deltaTime);
            }
            else if (number == 4)
            {
                wizWards[i].transform.position = Vector3.SmoothDamp(wizWards[i].transform.position,
                    basicPointsD[i].position, ref velocities[i], smoothRateB * Time.deltaTime);
            }
            else if (number == 5)
            {
                wizWards[i].transform.position = Vector3.SmoothDamp(wizWards[i].transform.position,
                    basicPointsE[i].position, ref velocities[i], smoothRateB * Time.deltaTime);
            }
        }
    }

    public void SetTriggerEnter(Collider other, Vector3 wardPosition, int order)
    {
        if (!isServer)
        {
            return;
        }

        if (other.isTrigger)
        {
            return;
        }

        if (isExpireds[order])
        {
            return;
        }

        if (other.name == owner)
        {
            return;
        }

        if (!other.CompareTag("Player") && !other.CompareTag("Monster"))
        {
            return;
        }

        // The ward is marked spent before any effect is applied, so it hits at most once even if
        // its collider fires again before the RPC disables it.
        isExpireds[order] = true;

        PlayerHealth playerHealth = other.GetComponent<PlayerHealth>();
        AIHealth aiHealth = other.GetComponent<AIHealth>();
        WarriorBlock block = other.GetComponent<WarriorBlock>();
        int damage = hitDamage;
        GargoyleEvolve gargoyleEvolve = other.GetComponent<GargoyleEvolve>();
        AIGargoyleEvolve aiGargoyleEvolve = other.GetComponent<AIGargoyleEvolve>();

        if (gargoyleEvolve != null)
        {
            damage = gargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
        }
        else if (aiGargoyleEvolve != null)
        {
            damage = aiGargoyleEvolve.CheckGetEvolveDamage(false, hitDamage);
        }

        // Player health is tried first, then AI health; only targets with neither are checked for
        // totems, duplicates and guards, in that order, and only the first match is expired.
        if (playerHealth != null)
        {
            // Damage is skipped when the target's WarriorBlock reports blocking against the ward's
            // position; a true result from TakeDamage counts as a kill for the caster.
            if (block == null || !block.CheckBlocking(wardPosition))
            {
                if (playerHealth.TakeDamage(damage))
                {
                    CheckAddKill();
                }
            }
        }
        else if (aiHealth != null)
        {
            if (block == null || !block.CheckBlocking(wardPosition))
            {
                if (aiHealth.TakeDamage(damage))
                {
                    CheckAddKill();
                }
            }
        }
        else if (other.GetComponent<QuakeTotem>() != null)
        {
            other.GetComponent<QuakeTotem>().SetExpired();
        }
        else if (other.GetComponent<FireTotem>() != null)
        {
            other.GetComponent<FireTotem>().SetExpired();
        }
        else if (other.GetComponent<ShockTotem>() != null)
        {
            other.GetComponent<ShockTotem>().SetExpired();
        }
        else if (other.GetComponent<JokerDuplication>() != null)
        {
            other.GetComponent<JokerDuplication>().SetExpired();
        }
        else if (other.GetComponent<PlantGuard>() != null)
        {
            other.GetComponent<PlantGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (other.GetComponent<WolfGuard>() != null)
        {
            other.GetComponent<WolfGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }
        else if (other.GetComponent<BearGuard>() != null)
        {
            other.GetComponent<BearGuard>().SetExpired((int)EnumSet.SummonChange.CHANGE);
        }

        // Runs for every accepted hit, including a tagged target that has none of these
        // components, so the ward is switched off either way.
        RpcTriggerEnter(order);
    }

    [ClientRpc]
    private void RpcTriggerEnter(int order)
    {
        wizWards[order].GetComponent<AudioSource>().Play();
        wizWards[order].GetComponent<ParticleSystem>().Stop();
        wizWards[order].GetComponent<ParticleSystem>().Clear();
        wizWards[order].GetComponent<SphereCollider>().enabled = false;
    }

    public void SetOwner(string name)
    {
        owner = name;
    }

    public void SetWizWard(int num, string name)
    {
        RpcSetWizWard(num, name);
    }

    [ClientRpc]
    private void RpcSetWizWard(int num, string name)
    {
        number = num;

        for (int i = 0; i < num; i++)
        {
            wizWards[i].GetComponent<ParticleSystem>().Play();
            wizWards[i].GetComponent<SphereCollider>().enabled = true;
        }

        // The caster is found by GameObject name; if nothing matches, ownerTransform keeps its
        // previous value.
        GameObject ownerObject = GameObject.Find(name);

        if (ownerObject != null)
        {
            ownerTransform = ownerObject.transform;
        }
    }

    private void CheckAddKill()
    {
        if (owner != string.Empty)
        {
            // Kill credit goes to the caster's PlayerScore if present, otherwise to its AIScore;
            // nothing happens when the caster object no longer exists.
            GameObject ownerObject = GameObject.Find(owner);
            if (ownerObject != null)
            {
                PlayerScore ownerScore = ownerObject.GetComponent<PlayerScore>();
                AIScore ownerAIScore = ownerObject.GetComponent<AIScore>();
                if (ownerScore != null)
                {
                    ownerScore.AddKill();
                }
                else if (ownerAIScore != null)
                {
                    ownerAIScore.AddKill();
                }
            }
        }
    }
}
