using Percorsi.Models;
using System;
using System.Collections.Generic;
using UserPathStateMachineEnum = Percorsi.Models.Common.UserPathStateMachineEnum;

namespace Percorsi
{
    /*
     Questa classe rappresenta il percorso effettuato o da efffettuare del'utente.
     Sono i vari record trovabili sulla tabella dell'utente
     */
    public class UserPath
    {
        public Path Path { get; set; }

        public bool IsUsingQRCode { get; set; }

        /// <summary>
        /// Both times default to DateTime.MinValue rather than null, so an unset time reads as
        /// MinValue.
        /// </summary>
        public DateTime BeginTime { get; set; } = DateTime.MinValue;

        public DateTime EndTime { get; set; } = DateTime.MinValue;

        public UserPathStateMachineEnum Status { get; set; } = UserPathStateMachineEnum.IsNew;

        public bool IsSent { get; set; } = false;

        /// <summary>
        /// Starts empty, so a new path never has a null checkpoint list.
        /// </summary>
        public List<UserCheckpoint> UserCheckpoints { get; set; } = new List<UserCheckpoint>();

        public UserPath()
        {
        }
    }
}
