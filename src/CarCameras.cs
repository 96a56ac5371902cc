/*
 * Chase camera that stays distance behind and height above the player, turning only about the
 * vertical axis. startCarCameras must set the target and snap to it before LateUpdate eases toward
 * it.
 */
using UnityEngine;

public class CarCameras : MonoBehaviour {

	public Transform target;
	public float distance = 6.4f;
	public float height = 2.7f;
	public float yawAngle;
	public float rotationDamping = 3f;
	private float currentYaw;

	public void startCarCameras(){
		target = GameManager.instance.Player.transform;
		InstantLookat();
	}

	public void InstantLookat(){
		currentYaw = target.eulerAngles.y + yawAngle;
		Follow();
	}

	void LateUpdate(){
		currentYaw = Mathf.LerpAngle(currentYaw, target.eulerAngles.y + yawAngle, rotationDamping * Time.deltaTime);
		Follow();
	}

	void Follow(){
		transform.eulerAngles = new Vector3(0, currentYaw, 0);
		// Yaw 0 puts the camera at (0, 2.7, -6.4) from the target; yaw 90 puts it at (-6.4, 2.7,
		// 0).
		transform.position = target.position + new Vector3(-Mathf.Sin(currentYaw * Mathf.Deg2Rad) * distance, height, -Mathf.Cos(currentYaw * Mathf.Deg2Rad) * distance);
	}
}
