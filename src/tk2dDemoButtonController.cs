using UnityEngine;


/// <summary>
///  Controller used to change the speed of the rotation
/// </summary>
[AddComponentMenu("2D Toolkit/Demo/tk2dDemoButtonController")]
public class tk2dDemoButtonController : MonoBehaviour
{
    /// <summary>
    /// Degrees per second about the world up axis; zero keeps the button still until a spin message
    /// arrives.
    /// </summary>
    float spinSpeed = 0.0f;

	void Update()
	{
		// Rotate the button at the specified rate
        transform.Rotate(Vector3.up, spinSpeed * Time.deltaTime);
	}

    void SpinLeft()
    {
        // Start spinning the button at a rate of 4 degrees / second
        spinSpeed = 4.0f;
    }

    void SpinRight()
    {
        // Start spinning the button at a rate of -4 degrees / second
        spinSpeed = -4.0f;
    }

    void StopSpinning()
    {
        spinSpeed = 0.0f;
    }
}
