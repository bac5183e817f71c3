/*
 * Handles the cloak skill through a synced isCloaking flag that only the server sets. The hook
 * swaps renderers to fade materials, plays the sound, and on the owning client starts the timers.
 * Each frame Cloaking lerps the body, eye and weapon materials toward fade-out while cloaked and
 * toward fade-in otherwise. The owner and other clients use different material sets. The owner
 * loses the cloak after cloakDuration or when another player comes within cloakCheckRadius. The
 * initial materials return after cloakResetMaterialDelay.
 */
using UnityEngine.Networking;
using UnityEngine;
using UnityEngine.UI;

public class AssassinCloak : NetworkBehaviour {
    public AudioClip assassinCloakSound;
    public Material materialFadein;
    public Material materialFadeout;
    public Material materialOtherFadein;
    public Material materialOtherFadeout;
    public Material weaponMaterialFadein;
    public Material weaponMaterialFadeout;
    public Material weaponMaterialOtherFadein;
    public Material weaponMaterialOtherFadeout;
    public SkinnedMeshRenderer bodyMeshRenderer;
    public MeshRenderer eyeMeshRenderer;
    public MeshRenderer weaponMeshRenderer;
    public float cloakDuration;
    public float cloakCheckDelay;
    public float cloakCheckInterval;
    public float cloakCheckRadius;
    public float cloakLerpTime;
    public float cloakResetMaterialDelay;
    private AudioSource audioSource;
    private Material bodyInitialMaterial;
    private Material weaponInitialMaterial;
    private PlayerSkill playerSkill;
    /// <summary>
    /// The hook runs on clients when the server changes the value. Because a UNET hook replaces the
    /// automatic assignment, OnHookCloak stores the value itself.
    /// </summary>
    [SyncVar(hook = "OnHookCloak")]
    private bool isCloaking;

    public override void PreStartClient() {
        audioSource = GetComponent<AudioSource>();
        // Reading .material gives this renderer its own material instance. The cached instances
        // are put back by ResetCloakMaterial.
        bodyInitialMaterial = bodyMeshRenderer.material;
        weaponInitialMaterial = weaponMeshRenderer.material;
        playerSkill = GetComponent<PlayerSkill>();
    }

    void Update() {
        Cloaking();
    }

    private void Cloaking() {
        Material targetBodyMat = null;
        Material targetWeaponMat = null;
        if(isCloaking) {
            if(isLocalPlayer) {
                targetBodyMat = materialFadeout;
                targetWeaponMat = weaponMaterialFadeout;
            }
            else {
                targetBodyMat = materialOtherFadeout;
                targetWeaponMat = weaponMaterialOtherFadeout;
            }
        }
        else {
            if(isLocalPlayer) {
                targetBodyMat = materialFadein;
                targetWeaponMat = weaponMaterialFadein;
            }
            else {
                targetBodyMat = materialOtherFadein;
                targetWeaponMat = weaponMaterialOtherFadein;
            }
        }
        // Material.Lerp blends each renderer's own instance a fraction of the way toward the
        // target every frame. For example, cloakLerpTime 2 at 60 fps closes about 3% of the
        // remaining gap per frame. The eyes use the body target.
        bodyMeshRenderer.material.Lerp(bodyMeshRenderer.material, targetBodyMat, cloakLerpTime * Time.deltaTime);
        eyeMeshRenderer.material.Lerp(eyeMeshRenderer.material, targetBodyMat, cloakLerpTime * Time.deltaTime);
        weaponMeshRenderer.material.Lerp(weaponMeshRenderer.material, targetWeaponMat, cloakLerpTime * Time.deltaTime);
    }

    public void SetCloak(float cloakTm) {
        // Called every frame with the skill timer. The controller sets the timer to exactly 0 only
        // on the frame the skill fires, so cloak is requested once per use.
        if(cloakTm == 0) CmdSetCloak(true);
    }

    [Command]
    private void CmdSetCloak(bool isCloak) {
        isCloaking = isCloak;
    }

    void OnHookCloak(bool isCloak) {
        isCloaking = isCloak;
        if(isCloak) {
            if(isLocalPlayer) {
                // When the cloak starts, the renderers snap to the fade-in materials, and Cloaking
                // then lerps them toward fade-out.
                bodyMeshRenderer.material = materialFadein;
                eyeMeshRenderer.material = materialFadein;
                weaponMeshRenderer.material = weaponMaterialFadein;
            }
            else {
                bodyMeshRenderer.material = materialOtherFadein;
                eyeMeshRenderer.material = materialOtherFadein;
                weaponMeshRenderer.material = weaponMaterialOtherFadein;
                playerSkill.HideArcane(true);
            }
            audioSource.clip = assassinCloakSound;
            audioSource.Play();
        }
        else {
            // Restarting the delay gives the fade-in lerp time to run before the initial materials
            // are restored.
            if(IsInvoking("ResetCloakMaterial"))
                CancelInvoke("ResetCloakMaterial");
            Invoke("ResetCloakMaterial", cloakResetMaterialDelay);
        }
        if(isLocalPlayer) {
            if(isCloak) {
                if(IsInvoking("LoseCloak"))
                    CancelInvoke("LoseCloak");
                // These timers run only on the owner. LoseCloak ends the cloak after
                // cloakDuration. The IsInvoking guard keeps the proximity check from being
                // scheduled twice.
                Invoke("LoseCloak", cloakDuration);
                if(!IsInvoking("CheckNearTarget"))
                    InvokeRepeating("CheckNearTarget", cloakCheckDelay, cloakCheckInterval);
            }
        }
    }

    private void CheckNearTarget() {
        // The repeating check stops itself on its first run after the cloak has ended.
        if(!isCloaking) {
            if(IsInvoking("CheckNearTarget")) 
                CancelInvoke("CheckNearTarget");
            return;
        }
        Collider[] results = Physics.OverlapSphere(transform.position, cloakCheckRadius);
        for(int i=0; i<results.Length; i++) {
            if(results[i].gameObject != gameObject && results[i].CompareTag("Player")) {
                // The pending duration timer is cancelled so it does not send a second uncloak
                // command.
                if(IsInvoking("LoseCloak")) 
                    CancelInvoke("LoseCloak");
                LoseCloak();
            }
        }
    }

    private void LoseCloak() {
        if(isCloaking) {
            CmdSetCloak(false);
        }
    }

    /// <summary>
    /// Sets the SyncVar directly for server-side callers. Clients then run the hook as for any
    /// other uncloak.
    /// </summary>
    public void LoseCloakServer() {
        if(isCloaking) {
            isCloaking = false;
        }
    }

    private void ResetCloakMaterial() {
        bodyMeshRenderer.material = bodyInitialMaterial;
        eyeMeshRenderer.material = bodyInitialMaterial;
        weaponMeshRenderer.material = weaponInitialMaterial;
        if(!isLocalPlayer) {
            playerSkill.HideArcane(false);
        }
    }

    /// <summary>
    /// On other clients, applies the arcane hiding again while the cloak is active.
    /// </summary>
    public void CheckCloakHideArcane() {
        if(!isLocalPlayer && isCloaking) {
            playerSkill.HideArcane(true);
        }
    }

    public bool CheckCloaking() {
        return isCloaking;
    }
}
