/*
 * Carries one hit's details: amount, point, kind, whether it kills outright, and the attacker's
 * transform.
 */
using UnityEngine;

public enum DamageType { Fall }

public class DamageInfo {
	public float damage;
	public Vector3 hitPoint;
	public DamageType type;
	public bool instantKill;
	public Transform attacker;

	public DamageInfo(float damage, Vector3 hitPoint, DamageType type, bool instantKill, Transform attacker) {
		this.damage = damage;
		this.hitPoint = hitPoint;
		this.type = type;
		this.instantKill = instantKill;
		this.attacker = attacker;
	}
}
