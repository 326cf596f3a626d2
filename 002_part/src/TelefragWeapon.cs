/*
 * Fires by spawning a projectile upAmount units above the player and passing it projectile data.
 * Initialize must run before firing, because it stores the shared stats, marks them not friendly
 * and loads the prefab by projectile type.
 */
using UnityEngine;

public class TelefragWeapon : MonoBehaviour {

    public string animationOnFire;
    private WeaponStats stats;
    public float upAmount = 300.0f;

    private GameObject projectilePrefab;

    private void Initialize(WeaponStats sharedStats) {
        this.stats = sharedStats;
        this.stats.isFriendly = false;

        projectilePrefab = ResourceManager.Instance.Load("Prefabs/Projectiles/" + stats.projectileType, true) as GameObject;
    }

    private void OnPullTrigger() {
        FireWeapon();
    }

    private void OnReleaseTrigger() {

    }

    private void FireWeapon() {
        //create a projectile (loaded from resources based on weapondata
        //pass it weapon data
        GameObject telefrag = (GameObject)Instantiate(projectilePrefab, PlayerCharacter.Instance.transform.position + Vector3.up * this.upAmount, Quaternion.identity);
        // The data tags the shot as a player weapon, owned by the player, with the current
        // Dravotix id and the weapon id.
        ProjectileData pData = stats.GetProjectileData(DamageEvent.DamageSourceType.PLAYER_WEAPON, PlayerCharacter.Instance.gameObject, DravotixManager.Instance.GetCurrentDravotixData().id, stats.id);
        telefrag.SendMessage("Init", pData, SendMessageOptions.DontRequireReceiver);
    }
}
