namespace Percorsi.Models
{
    /// <summary>
    /// Checkpoint of a route: the point and the radius within which a position records it.
    /// IsFired is set once the rider has passed it.
    /// </summary>
    public class Checkpoint
    {
        public int Id { get; set; }

        public int Sequence { get; set; }

        public string Name { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        public double Radius { get; set; }

        public bool IsFired { get; set; }
    }
}
