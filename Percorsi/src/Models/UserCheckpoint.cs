using System;

namespace Percorsi.Models
{
    /// <summary>
    ///     Modello di scambio del checkpoint
    /// </summary>
    public class UserCheckpoint
    {
        /// <summary>
        ///     Id checkpoint
        /// </summary>
        public int Id { get; set; }

        /// <summary>
        ///     Sequenza percorso
        /// </summary>
        public int Sequence { get; set; }

        /// <summary>
        ///     Nome checkpoint
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        ///     Longitudine rilevamento
        /// </summary>
        public double FiredLongitude { get; set; }

        /// <summary>
        ///     Latitudine rilevamento
        /// </summary>
        public double FiredLatitude { get; set; }

        /// <summary>
        ///     Data rilevamento
        /// </summary>
        public DateTime FiredAt { get; set; }
    }
}
