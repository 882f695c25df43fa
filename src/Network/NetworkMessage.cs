using LeopotamGroup.Serialization;

namespace LeopotamGroup.Network {
    /// <summary>
    /// One message between the client and the game server: a request, its answer or a push.
    /// </summary>
    public sealed class NetworkMessage {
        /// <summary>
        /// Request number; an answer carries the number of its request.
        /// </summary>
        [JsonName ("i")]
        public int? ID;

        /// <summary>
        /// Sender of the message.
        /// </summary>
        [JsonName ("s")]
        public string Sender;

        /// <summary>
        /// Command of a request, or the kind of a push.
        /// </summary>
        [JsonName ("t")]
        public string Target;

        /// <summary>
        /// Arguments of a request or data of an answer.
        /// </summary>
        [JsonName ("p")]
        public string Payload;

        /// <summary>
        /// Localization key of the error, null on success.
        /// </summary>
        [JsonName ("e")]
        public string Error;

        /// <summary>
        /// Is message an error answer.
        /// </summary>
        [JsonIgnore]
        public bool IsError {
            get { return !string.IsNullOrEmpty (Error); }
        }
    }
}
