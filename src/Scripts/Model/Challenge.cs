/*
 * Collects the message names for the challenge flow between players: broadcasting an open
 * challenge and cancelling it, sending, cancelling, accepting, rejecting and readying a direct
 * request, assigning a room, reporting available or busy state, and request notifications. Each
 * name that ends in Answer belongs to the message of the same name without that ending.
 */
using Common;
using ServiceMessages;
using Lanes;

namespace Model
{
	class Challenge {
		public const string BROADCAST = "ChallengeBroadcast";
		public const string BROADCAST_ANSWER = "ChallengeBroadcastAnswer";
		public const string BROADCAST_CANCEL = "ChallengeBroadcastCancel";
		public const string BROADCAST_CANCEL_ANSWER = "ChallengeBroadcastCancelAnswer";
		public const string REQUEST = "ChallengeRequest";
		public const string REQUEST_ANSWER = "ChallengeRequestAnswer";
		public const string REQUEST_CANCEL = "ChallengeRequestCancel";
		public const string REQUEST_ACCEPTED = "ChallengeRequestAccepted";
		public const string REQUEST_REJECTED = "ChallengeRequestRejected";
		public const string REQUEST_READY = "ChallengeRequestReady";

		public const string ASSIGN_ROOM = "ChallengeAssignRoom";
		public const string BROADCAST_AVAILABLE = "ChallengeBroadcastAvailable";
		public const string BROADCAST_BUSY = "ChallengeBroadcastBusy";
		public const string AVAILABLE="ChallengeAvailable";
		public const string BUSY="ChallengeBusy";
		public const string REQUEST_NOTIFICATION="ChallengeRequestNotification";
		public const string REQUEST_NOTIFICATION_ANSWER="ChallengeRequestNotificationAnswer";


	}
}
