namespace DralaRia.Core.Motion
{
    /// <summary>Damped springs for the body's wobble.</summary>
    public static class Spring
    {
        /// <summary>
        /// One semi-implicit Euler step of a damped spring pulling value towards target: the
        /// velocity is updated first and the value moves with the new velocity, which keeps
        /// stiff springs stable at frame-sized steps.
        /// </summary>
        public static void Step(ref float value, ref float velocity, float target, float stiffness, float damping, float dt)
        {
            velocity += ((target - value) * stiffness - velocity * damping) * dt;
            value += velocity * dt;
        }

        /// <summary>False for NaN and both infinities.</summary>
        public static bool IsFinite(float value) => !float.IsNaN(value) && !float.IsInfinity(value);
    }
}
