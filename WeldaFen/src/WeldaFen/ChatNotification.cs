/*
 * Records a timed chat notification of some type that names the affected user and the actor. The
 * longer constructor chains to the shorter one and then sets their ids.
 */
using System;

namespace WeldaFen {
	public class ChatNotification : ChatEvent {

        public readonly ChatNotificationType Type;
        public readonly string UserName;
        public readonly string UserId;
        public readonly string Actor;
        public readonly string ActorId;

        public ChatNotification(DateTime time, ChatNotificationType type, string user, string userId, string actor, string actorId) : this(time, type, user, actor) {
            UserId = userId;
            ActorId = actorId;
        }
       
        /// <summary>
        /// UserId and ActorId stay null when this constructor is used directly.
        /// </summary>
        public ChatNotification(DateTime time, ChatNotificationType type, string user, string actor) : base(time) {
            Type = type;
            UserName = user;
            Actor = actor;
        }

    }

}
