namespace DalnoDex.Core.Models.Examination.Statements
{
    public enum VolumeCtrlType
    {
        Disable = 0,    //無効 音量コントロールの表示
        Enable = 1,     //有効 音量コントロールの表示
    }
}
