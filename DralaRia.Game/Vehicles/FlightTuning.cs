namespace DralaRia.Game.Vehicles;

/// <summary>
/// How an aircraft flies. Every flyerable thing is the same physics with a different feel.
/// </summary>
public sealed class FlightTuning
{
    /// <summary>
    /// The time for rpm to go from 0 to 1. HelicopterPhysics moves rpm by dt divided by this, so it
    /// must not be zero.
    /// </summary>
    public float SpoolUpSeconds = 3f;
    public float SpoolDownSeconds = 6f;
    public float ClimbSpeed = 6f;
    public float DescendSpeed = 4.5f;
    public float CruiseSpeed = 14f;
    public float FastSpeed = 24f;
    public float Acceleration = 8f;
    public float TurnSpeed = 80f;
    /// <summary>
    /// The ceiling, measured as height above the ground below it, not as world Y.
    /// </summary>
    public float MaxHeight = 70f;

    /// <summary>The engine's looping sound.</summary>
    public string LoopSound = "vehicle.heli.rotor";

    /// <summary>The winding-up note when you switch it on.</summary>
    public string StartSound = "vehicle.heli.start";
}
