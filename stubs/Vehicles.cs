// Stand-ins for the car assets: Realistic Car Controller's CarControllerV2, and UnityCar's classes that GameManager only declares.
using UnityEngine;

public class CarControllerV2 : MonoBehaviour
{
	public float maxSpeed;
	public float EngineTorque;
	public float motorInput;
	public bool andHandBrake;

	public float Speed { get { return GetComponent<Rigidbody>().velocity.magnitude * 3.6f; } }

	public bool AllWheelsOnGround()
	{
		foreach (Transform wheel in transform.FindChild("WheelColliders"))
			if (!wheel.GetComponent<WheelCollider>().isGrounded) return false;
		return true;
	}
}

public class Drivetrain : MonoBehaviour { }

public class CarDynamics : MonoBehaviour { }

public class AxisCarController : MonoBehaviour { }
