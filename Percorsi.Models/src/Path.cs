/*
 * Plain data for one path: its measurements, name, texts, validity year, checkpoint and photo
 * lists, type, state and a checkpoint count for sending. Nothing here computes or checks values.
 */
using System.Collections.Generic;
using Percorsi.Models.Common;

namespace Percorsi.Models
{
    public class Path
    {
        public int IdPath { get; set; }

        public string Name { get; set; }

        public double Length { get; set; }

        public double MaximumSlope { get; set; }

        public double AverageSlope { get; set; }

        public double Elevation { get; set; }

        public string CittaPartenza { get; set; }

        public string CittaArrivo { get; set; }

        public int YearOfValidity { get; set; }

        /// <summary>
        /// Null until assigned, since no list is created here.
        /// </summary>
        public List<Checkpoint> Checkpoints { get; set; }

        public List<Photo> Photos { get; set; }

        public Photo ElevationMap { get; set; }
        
        public Photo Mappa { get; set; }

        public string RapportoConsigliato { get; set; }

        public PathTypeEnum PathType { get; set; }
        
        /// <summary>
        /// Left unset, this reads as IsNew, the member with value 0.
        /// </summary>
        public UserPathStateMachineEnum OriginalState { get; set; }

        public int MinimumCheckPointsToAllowSending { get; set; }
    }
}
