using UnityEngine;
using System.Collections.Generic;

namespace Welnerix
{
	/// <summary>
	/// One weapon type of an item (WelnerixObjCommon.weaponsTypes). The item's weapon methods
	/// (OnEnableGun, HandleShooting, HandleReloading…) read these settings and keep the firing
	/// state here. Without an AmmoSymbol the weapon reloads from totalClips; with one, from the
	/// owner's supply of that symbol.
	/// </summary>
	public class WelnerixWeapon : MonoBehaviour
	{
		public string weaponTypeName = string.Empty;
		public string Keywords = string.Empty;
		public Sprite picture;

		public WelnerixObjCommon.FireType fireType;
		public WelnerixObjCommon.FireMode fireMode;
		/// <summary>
		/// Shots per second.
		/// </summary>
		public float fireRate = 10f;
		/// <summary>
		/// Shots per burst. Every mode needs it above 0 to fire.
		/// </summary>
		public int burstRate = 3;
		public float fireRange = 100f;
		public LayerMask hitLayer = -1;
		public float pushPower = 3f;

		public Transform weaponTransformReference;
		/// <summary>
		/// Set, the weapon throws this (a Grenade) instead of casting a ray.
		/// </summary>
		public GameObject projectilePrefab;
		public float projectileSpeed = 20f;
		public bool useGravity;

		public int clipSize = 30;
		public int totalClips;
		public int currentRounds;
		public bool unlimited = true;
		public bool autoReload;
		/// <summary>
		/// Seconds a reload takes.
		/// </summary>
		public float reloadTime = 1f;
		/// <summary>
		/// Supply symbol the rounds are taken from; empty means clips.
		/// </summary>
		public string AmmoSymbol = string.Empty;

		public GunParticles shotingEmitter;
		public List<ParticleEmitter> capsuleEmitter = new List<ParticleEmitter>(0);
		public Light shotLight;
		public GameObject woodParticle;
		public GameObject metalParticle;
		public GameObject concreteParticle;
		public GameObject sandParticle;
		public GameObject waterParticle;
		public GameObject bulletMark;

		public AudioClip shootSound;
		public AudioClip reloadSound;
		public AudioClip outOfAmmoSound;

		// Firing state, kept by the item's weapon methods.
		public float shootDelay;
		public float lastShootTime;
		public int cBurst;
		public float reloadTimer;
		public float timerToCreateDecal;
		public Transform shottingParticles;
	}
}
