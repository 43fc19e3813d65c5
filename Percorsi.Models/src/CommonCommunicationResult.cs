/*
 * Holds an outcome as an error flag and two message texts.
 */
namespace Percorsi.Models
{
    public class CommonCommunicationResult
    {
        public bool IsError { get; set; }
        public string Message { get; set; }
        public string ErrorMessage { get; set; }

        /// <summary>
        /// Defaults to failure, so a result left unset reads as an error.
        /// </summary>
        public CommonCommunicationResult()
        {
            IsError = true;
            Message = "Non inizializzato";
            ErrorMessage = "Non inizializzato";
        }
    }
}
