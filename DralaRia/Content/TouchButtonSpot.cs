namespace DralaRia.Content
{
    /// <summary>
    /// A phone tap button, and where the client puts it.
    /// Hit testing stays here so it is tested once; the client draws the circle.
    /// </summary>
    public readonly struct TouchButtonSpot
    {
        public readonly TouchButton Button;

        public readonly float X;

        public readonly float Y;

        public readonly float Radius;

        public TouchButtonSpot(TouchButton button, float x, float y, float radius)
        {
            Button = button;
            X = x;
            Y = y;
            Radius = radius;
        }

        /// <summary>
        /// Tolerant by design: a phone finger covers more than its centre pixel.
        /// </summary>
        public bool Hits(float x, float y)
        {
            // The touch area is 20% wider than the drawn radius.
            const float Slack = 1.2f;
            var reach = Radius * Slack;
            var dx = x - X;
            var dy = y - Y;
            // Squared distances avoid a square root; a point exactly on the edge counts as a hit.
            return dx * dx + dy * dy <= reach * reach;
        }
    }
}
