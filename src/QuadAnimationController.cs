using UnityEngine;

/// <summary>
/// Copies the player's steering and throttle into the quad and driver animators every frame.
/// </summary>
public class QuadAnimationController : MonoBehaviour
{

    private CarController carController;
    private Drivetrain drivetrain;
    public Animator quadAnimator;
    public Animator driverAnimator;

    // Use this for initialization
    void Start()
    {

        carController = GetComponent<CarController>();
        drivetrain = GetComponent<Drivetrain>();
    }

    void Update()
    {
        quadAnimator.SetFloat("steerInput", PlayerInput.Instance.Steer);
        // When the drivetrain is in gear 0, the throttle is sent as -1 whatever the input is.
        quadAnimator.SetFloat("throttleInput", drivetrain.gear == 0 ? -1f : PlayerInput.Instance.Throttle);

        driverAnimator.SetFloat("steerInput", PlayerInput.Instance.Steer);
        driverAnimator.SetFloat("throttleInput", drivetrain.gear == 0 ? -1f : PlayerInput.Instance.Throttle);
    }
}
