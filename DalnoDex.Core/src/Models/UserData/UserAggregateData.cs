/*
 * Aggregates one user's session record: identifiers, timing, suspend history and a list of
 * UserData. Responses flattens every UserData's responses into a new list on each read, so adding
 * to the result changes nothing stored.
 */
using System.Collections.Generic;
using System;
using DalnoDex.Core.Models.UserResponse;
namespace DalnoDex.Core.Models.UserData {
    public class UserAggregateData {
        public const string Version = "1.0";
        public List<MainStatementUserResponse> Responses {
            get {
                var res = new List<MainStatementUserResponse>();
                // A null UserDataList makes this getter throw.
                foreach (var e in UserDataList) {
                    res.AddRange(e.Responses);
                }
                return res;
            }
        }
        public string CurrentPart;
        public readonly List<DateTime> SuspendedAtList = new List<DateTime>();
        /// <summary>
        /// Derived, not stored: the count of recorded suspend timestamps.
        /// </summary>
        public int SuspendCount => SuspendedAtList.Count;
        public string MacAddress;
        public string UserId;
        public string LoginId;
        public string Skill;
        public string ReservationId;
        public List<UserData> UserDataList;
        public double? Theta;
        public DateTime CreatedAt;
        public DateTime UpdatedAt;
        public DateTime StartedAt;
        public DateTime FinishedAt;
        public int IsStart;
        public int IsFinish;
    }
}
