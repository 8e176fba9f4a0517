/*
 * Sound answer that counts as answered exactly when the Sound flag is true; the two levels are
 * stored data only.
 */
namespace DalnoDex.Core.Models.UserResponse {
    public class SoundUserResponse : UserResponseBase {
        public override bool IsAnswered => Sound;
        public bool Sound { get; set; }
        public double SampledMaxRecordingLevel { get; set; }
        public double RoundedMaxRecordingLevel { get; set; }
    }
}
