/*
 * Playback settings shared by audio and movie statements. The play button and volume control
 * default to Enable, while wait, loop, loop count and seekable start at their zero values.
 */
using DalnoDex.Core.Annotations;

namespace DalnoDex.Core.Models.Examination.Statements
{
    /// <summary>
    /// （音声・動画）コンテンツのオプション
    /// </summary>
    public class MediaStatementOption
    {
        public double Wait { get; set; }
        public MediaLoopType Loop { get; set; }
        public int LoopCount { get; set; }
        public MediaPlaybtnType Playbtn { get; set; } = MediaPlaybtnType.Enable;
        public VolumeCtrlType VolumeCtrl { get; set; } = VolumeCtrlType.Enable;
        [CanBeNull]
        public string Extension { get; set; }
        public int Seekable { get; set; }
    }
}
